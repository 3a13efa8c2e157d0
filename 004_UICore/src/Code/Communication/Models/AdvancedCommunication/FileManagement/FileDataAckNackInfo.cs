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
    }
}
