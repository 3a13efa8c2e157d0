/*
 * Parses advanced-protocol response blocks. AdvancedResponse splits the buffer held by
 * ResponseBase into a 4-byte protocol id, a 4-byte request id, a 2-byte response id, a 2-byte
 * payload length, the payload and a trailing 2-byte CRC. It decodes the numeric fields with
 * EndianBitConverter each time they are read. IsValid recomputes Crc16 over the block and compares
 * the result with the stored CRC. AckResponse and RecordsCountResponse run the base constructor
 * first and then read counts out of Payload.
 */
using System.Linq;
using SerialPortWrapper;
using SerialPortWrapper.Response;
using UI.Core.Helpers.Enums;
using AdvancedCommand = UI.Core.Helpers.Enums.AdvancedCommand;

namespace UI.Core.Communication.Responses.AdvancedResponses
{
    /// <summary>
    /// General advanced protocol block format
    /// </summary>
    public class AdvancedResponse : ResponseBase
    {
        #region private fields

        private readonly byte[] _protocolIdBytes = new byte[4];
        private readonly byte[] _requestIdBytes = new byte[4];
        private readonly byte[] _responseIdBytes = new byte[2];
        private readonly byte[] _payloadLengthBytes = new byte[2];
        private readonly byte[] _crcBytes = new byte[2];

        #endregion

        public AdvancedResponse(byte[] bytes)
            : base(bytes)
        {
            // copy from block buffer to private fields
            System.Buffer.BlockCopy(Bytes, 0, _protocolIdBytes, 0, 4);
            System.Buffer.BlockCopy(Bytes, 4, _requestIdBytes, 0, 4);
            System.Buffer.BlockCopy(Bytes, 8, _responseIdBytes, 0, 2);
            System.Buffer.BlockCopy(Bytes, 10, _payloadLengthBytes, 0, 2);
            // The payload size comes from the header, so the length bytes must be copied before
            // this line; a length of 3 copies bytes 12 to 14. If the buffer holds fewer than 12 +
            // PayloadLength bytes, BlockCopy throws ArgumentException.
            Payload = new byte[PayloadLength];
            System.Buffer.BlockCopy(Bytes, 12, Payload, 0, PayloadLength);
            // The CRC is taken from the last two bytes of the buffer, which sit right after the
            // payload only when the buffer is exactly 14 + PayloadLength bytes long.
            System.Buffer.BlockCopy(Bytes, Bytes.Length - 2, _crcBytes, 0, 2);
        }

        public AdvancedCommand.ProtocolId ProtocolId
        {
            get { return (AdvancedCommand.ProtocolId)EndianBitConverter.ToUInt32(_protocolIdBytes, 0); }
        }

        public byte[] RequestId
        {
            get { return _requestIdBytes; }
        }

        public AdvancedCommand.ResponseId ResponseId
        {
            get { return (AdvancedCommand.ResponseId)EndianBitConverter.ToUInt16(_responseIdBytes, 0); }
        }

        public ushort PayloadLength
        {
            get { return EndianBitConverter.ToUInt16(_payloadLengthBytes, 0); }
        }

        public byte[] Payload
        {
            get; private set;
        }

        public ushort Crc
        {
            get { return EndianBitConverter.ToUInt16(_crcBytes, 0); }
        }

        public bool IsValid
        {
            get
            {
                // The protocol id bytes are left out of the checksum; only the request id,
                // response id, length and payload are covered, in that order.
                var data =  _requestIdBytes.Concat(_responseIdBytes).Concat(_payloadLengthBytes).Concat(Payload).ToArray();
                var computedCrc = Crc16.ComputeChecksum(data);
                return Crc == computedCrc;
            }
        }

        public bool HaveData
        {
            get { return PayloadLength > 0 && Payload.Length > 0; }
        }

        public AdvancedCommand.ResponseId ResponseResult
        {
            get { return ResponseId; }
        }

        public byte[] ResponseData
        {
            get { return Payload; }
        }
    }

    public class AckResponse : AdvancedResponse
    {
        private readonly int _responseCount;
        public AckResponse(byte[] bytes)
            : base(bytes)
        {
            // The width of the count follows the payload length: 1 byte is read directly, and 2 or
            // 4 bytes are decoded as unsigned. Any other length, including 0, gives a count of 0.
            switch (PayloadLength)
            {
                case 1:
                    _responseCount = Payload[0];
                    break;
                case 2:
                    _responseCount = EndianBitConverter.ToUInt16(Payload, 0);
                    break;

                case 4:
                    _responseCount = (int)EndianBitConverter.ToUInt32(Payload, 0);
                    break;

                default:
                    _responseCount = 0;
                    break;
            }
        }

        public int ResponseCount
        {
            get { return _responseCount; }
        }
    }

    public class RecordsCountResponse : AdvancedResponse
    {
        private readonly short _badRecords;
        private readonly short _validRecords;

        public RecordsCountResponse(byte[] data)
            : base(data)
        {
            // Expects at least four payload bytes: the bad count at offset 0 and the valid count
            // at offset 2, both signed.
            _badRecords = EndianBitConverter.ToInt16(Payload, 0);
            _validRecords = EndianBitConverter.ToInt16(Payload, 2);
        }

        public short BadRecords
        {
            get { return _badRecords; }
        }

        public short ValidRecords
        {
            get { return _validRecords; }
        }

        /// <summary>
        /// Records kept in the device's flash: valid and bad ones
        /// </summary>
        public long FlashCount
        {
            // The two shorts are summed as an int before widening to long, so 3 bad and 120 valid
            // records give 123.
            get { return _badRecords + _validRecords; }
        }
    }
}
