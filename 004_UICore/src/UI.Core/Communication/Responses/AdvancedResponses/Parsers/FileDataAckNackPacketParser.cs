/*
 * Turns a file-data acknowledgement response into a FileDataAckNackInfo. The payload starts with
 * one packet-type byte, followed by a 4-byte packet number decoded with the factory's int
 * converter. Nothing is checked beyond the response being present and valid.
 */
using System;
using Jalterex.Functional;
using UI.Core.Communication.Models.FileManagement;

namespace UI.Core.Communication.Responses.AdvancedResponses.Parsers
{
    public class FileDataAckNackPacketParser : IResponseParser<Result<FileDataAckNackInfo>>
    {
        private readonly AdvancedResponse _advancedResponse;

        public FileDataAckNackPacketParser(AdvancedResponse advancedResponse)
        {
            _advancedResponse = advancedResponse;
        }

        public Result<FileDataAckNackInfo> GetValue()
        {
            if (_advancedResponse == null)
            {
                return Result.Fail<FileDataAckNackInfo>("File data ACK/NACK packet response is null");
            }

            if (!_advancedResponse.IsValid)
            {
                return Result.Fail<FileDataAckNackInfo>("File data ACK/NACK packet response is not valid");
            }

            int currentByteIndex = 0;
            var intConverter = ByteToValueConverterFactory.Default.Get<int>();

            // The packet type is passed on as a raw byte; this parser does not interpret it.
            var packetType = _advancedResponse.Payload[currentByteIndex];
            currentByteIndex++;

            var packetNumberBytes = new byte[4];

            Buffer.BlockCopy(_advancedResponse.Payload, currentByteIndex, packetNumberBytes, 0, 4);
            var packetNumber = (int) intConverter.Convert(packetNumberBytes);

            return Result.Ok<FileDataAckNackInfo>(new FileDataAckNackInfo(packetType, packetNumber));
        }
    }
}
