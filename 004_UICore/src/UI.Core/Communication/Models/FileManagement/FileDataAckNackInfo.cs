/*
 * Holds the reply to a file data packet in one of two forms: a raw return code with a packet
 * number to resend, or ack and nack enum values. Each constructor sets only its own pair and
 * leaves the other at its defaults.
 */
using UI.Core.Helpers.Enums;

namespace UI.Core.Communication.Models.FileManagement
{
    public class FileDataAckNackInfo
    {
        public byte ReturnCode { get; private set; }
        public int PacketNumberToResend { get; private set; }

        public FileDataAckNackInfo(byte returnCode, int packetNumberToResend)
        {
            PacketNumberToResend = packetNumberToResend;
            ReturnCode = returnCode;
        }

        public FileDataAckNackInfo()
        {
        }

        public FileDataAckNackInfo(FileAckEnum ack, FileNackEnum nack)
        {
            Ack = ack;
            Nack = nack;
        }

        public FileAckEnum Ack { get; private set; }
        public FileNackEnum Nack { get; private set; }
        public bool RetryPerformed { get; set; }
    }
}
