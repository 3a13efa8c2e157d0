/*
 * Tracks an upload split into fixed-size packets. It keeps one FileUploadPacket per expected
 * packet to record that packet's ack, nack and retry state, along with the number of packets sent
 * before an ack and the current packet index.
 */
using System.Collections.Generic;
using System.Linq;
using UI.Core.Helpers.Enums;

namespace UI.Core.Communication.Models.FileManagement
{
    public class FileUploadInfo
    {
        public const ushort DefaultPayloadChunkSize = 250;

        public FileUploadInfo(uint expectedDataPackets, ushort payloadChunkSize, byte numberOfPacketsBeforeAck)
        {
            NumberOfPacketsBeforeAck = numberOfPacketsBeforeAck;
            PayloadChunkSize = payloadChunkSize;
            ExpectedDataPackets = expectedDataPackets;
            // Packets are created up front, so list index 0 is the first packet. A count above
            // int.MaxValue turns negative in the cast, and Enumerable.Range then throws.
            Packets = Enumerable.Range(0, (int)expectedDataPackets).Select(_ => new FileUploadPacket()).ToList();
        }

        /// <summary>
        /// Rounds up to whole chunks. A 600-byte file gives (600 + 249) / 250 = 3 packets, and a
        /// 0-byte file gives 0 packets.
        /// </summary>
        public FileUploadInfo(string filePath, uint fileSize, byte numberOfPacketsBeforeAck)
            : this((fileSize + DefaultPayloadChunkSize - 1) / DefaultPayloadChunkSize, DefaultPayloadChunkSize, numberOfPacketsBeforeAck)
        {
            FilePath = filePath;
        }
        public uint ExpectedDataPackets { get; private set; }
        public ushort PayloadChunkSize { get; private set; }
        public byte NumberOfPacketsBeforeAck { get; private set; }
        public string FilePath { get; private set; }
        public int CurrentPacket { get; set; }
        public List<FileUploadPacket> Packets { get; private set; }
    }

    public class FileUploadPacket
    {
        public FileAckEnum AckStatus { get; set; }
        public FileNackEnum NackStatus { get; set; }
        public bool RetryPerformed { get; set; }
    }
}
