using System;
using System.Threading;
using SerialPortWrapper;
using SerialPortWrapper.Interfaces;
using CommandId = UI.Core.Helpers.Enums.AdvancedCommand.CommandId;
using FrameProtocolId = UI.Core.Helpers.Enums.AdvancedCommand.ProtocolId;
using ResponseId = UI.Core.Helpers.Enums.AdvancedCommand.ResponseId;

namespace UI.Core.Communication.Commands.AdvancedCommands
{
    /// <summary>
    /// A request of the advanced (binary) protocol. The device documentation does not give the request bytes, so the format is chosen here, once:
    ///   ProtocolId "FMBX" u32 | RequestId 4 | CommandId u16 | PayloadLength u16 | Payload | CRC16
    /// big-endian; the CRC16 (Crc16: CRC-16/ARC) covers RequestId..Payload, as in the reply frame (AdvancedResponse.cs):
    ///   ProtocolId "FMBX" u32 | RequestId 4 | ResponseId u16 | PayloadLength u16 | Payload | CRC16.
    /// RequestId is a number the host counts up, one per request; every frame the device sends for a request echoes it.
    /// The device answers a request with ExpectedResponseId (CommandId + 1, except FileDataPacket → FileDataAckNack,
    /// FileFolderDataAckNack → FileFolderDataResponse, RemoveReadRecords → Ack), with an Ack (ResponseId 1) whose payload
    /// (u8, u16 or u32) counts the frames that follow, or with ErrorResponse. Requests without a reply: FileDataPacket between
    /// ACK points and a packet sent again on the device's request. FileFolderDataAckNack with a one-byte status (0 ok, 3 error)
    /// is answered with an Ack (u8 0).
    /// </summary>
    public class AdvancedCommand : ICommand
    {
        /// <summary>
        /// 4 bytes ProtocolId, 4 bytes RequestId, 2 bytes CommandId and 2 bytes PayloadLength; the
        /// 2-byte CRC after the payload is not included.
        /// </summary>
        public const int HeaderLength = 12;

        /// <summary>
        /// Shared by all commands. Interlocked keeps ids unique across threads, the first request
        /// gets 1, and after int.MaxValue the counter wraps to int.MinValue.
        /// </summary>
        private static int _lastRequestId;

        public AdvancedCommand(CommandId commandId, byte[] payload = null)
        {
            CommandId = commandId;
            // A null payload becomes empty, so Bytes and ToString never see null and PayloadLength
            // is 0.
            Payload = payload ?? new byte[0];
            ProtocolId = EndianBitConverter.GetBytes((uint)FrameProtocolId.FMBX);
            // The id is fixed at construction, so sending the same object again repeats its
            // RequestId.
            RequestId = EndianBitConverter.GetBytes(Interlocked.Increment(ref _lastRequestId));
            ExpectedResponseId = GetExpectedResponseId(commandId);
        }

        public CommandId CommandId { get; }

        public byte[] Payload { get; }

        public byte[] ProtocolId { get; }

        public byte[] RequestId { get; }

        public ResponseId ExpectedResponseId { get; set; }

        /// <summary>
        /// Read timeout in ms for this command; 0 = the connection manager's timeout
        /// </summary>
        public int TimeoutOverride { get; set; }

        public byte[] Bytes
        {
            get
            {
                // A 3-byte payload gives 12 + 3 + 2 = 17 bytes.
                var bytes = new byte[HeaderLength + Payload.Length + 2];
                Buffer.BlockCopy(ProtocolId, 0, bytes, 0, 4);
                Buffer.BlockCopy(RequestId, 0, bytes, 4, 4);
                Buffer.BlockCopy(EndianBitConverter.GetBytes((ushort)CommandId), 0, bytes, 8, 2);
                // The cast keeps only the low 16 bits of the length, so payloads must stay within
                // 65535 bytes.
                Buffer.BlockCopy(EndianBitConverter.GetBytes((ushort)Payload.Length), 0, bytes, 10, 2);
                Buffer.BlockCopy(Payload, 0, bytes, HeaderLength, Payload.Length);
                // Skips ProtocolId (4) and the CRC slot (2). For 17 bytes the CRC covers the 11
                // bytes at offsets 4..14.
                var crcData = new byte[bytes.Length - 6];
                Buffer.BlockCopy(bytes, 4, crcData, 0, crcData.Length);
                Buffer.BlockCopy(EndianBitConverter.GetBytes(Crc16.ComputeChecksum(crcData)), 0, bytes, bytes.Length - 2, 2);
                return bytes;
            }
        }

        private static ResponseId GetExpectedResponseId(CommandId commandId)
        {
            switch (commandId)
            {
                case CommandId.FileDataPacket:
                    return ResponseId.FileDataAckNack;
                case CommandId.FileFolderDataAckNack:
                    return ResponseId.FileFolderDataResponse;
                case CommandId.RemoveReadRecords:
                    return ResponseId.Ack;
                default:
                    // Every other command is answered by the ResponseId one above it.
                    return (ResponseId)((ushort)commandId + 1);
            }
        }

        public override string ToString()
        {
            return $"{CommandId} [{BitConverter.ToString(RequestId)}] {BitConverter.ToString(Payload)}";
        }
    }
}
