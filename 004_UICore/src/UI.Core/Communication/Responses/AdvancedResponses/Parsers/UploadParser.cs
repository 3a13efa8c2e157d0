/*
 * Checks the device's acknowledgement to a file upload request and returns how many frames may be
 * sent before the next ACK. The header must hold answer type 1 (id 1) and return code 0 (id 2),
 * followed by the frames-before-ACK parameter (id 3). That parameter's one-byte value at index 11
 * is the result. A nonzero return code fails with a readable message from
 * GetReturnCodeValueIfError.
 */
using System;
using Jalterex.Functional;

namespace UI.Core.Communication.Responses.AdvancedResponses.Parsers
{
    internal class UploadParser : IResponseParser<Result<byte>>
    {
        private readonly AdvancedResponse _advancedResponse;

        public UploadParser(AdvancedResponse advancedResponse)
        {
            _advancedResponse = advancedResponse;
        }

        public Result<byte> GetValue()
        {
            if (_advancedResponse == null)
            {
                return Result.Fail<byte>(GetErrorMessage("Uploading response is null"));
            }

            if (!_advancedResponse.IsValid)
            {
                return Result.Fail<byte>(GetErrorMessage("Invalid uploading response"));
            }

            var shortConverter = ByteToValueConverterFactory.Default.Get<short>();

            int byteIndex = 0;

            var answerTypeIdBytes = new byte[2];
            Buffer.BlockCopy(_advancedResponse.Payload, 0, answerTypeIdBytes, 0, 2);
            var answerTypeId = (short) shortConverter.Convert(answerTypeIdBytes);
            if (answerTypeId != 1)
            {
                return Result.Fail<byte>(
                    GetErrorMessage($"Incorrect parameter received. Expected 'answer type', received (Id): {answerTypeId}"));
            }

            // Skips the 2-byte id and the byte after it; every parameter here uses this id,
            // skipped byte, value layout.
            byteIndex += 3;

            var answerType = _advancedResponse.Payload[byteIndex];

            if (answerType != 1)
            {
                return Result.Fail<byte>(
                    GetErrorMessage($"Incorrect answer type value. Expected: 1, received: {answerType}"));
            }
            byteIndex++;

            var retrunCodeIdBytes = new byte[2];
            Buffer.BlockCopy(_advancedResponse.Payload, byteIndex, retrunCodeIdBytes, 0, 2);
            var retrunCodeId = (short)shortConverter.Convert(retrunCodeIdBytes);

            if (retrunCodeId != 2)
            {
                return Result.Fail<byte>(
                    GetErrorMessage($"Incorrect parameter received. Expected 'return code', received (Id): {retrunCodeId}"));
            }

            byteIndex += 3;

            var retrunCode = _advancedResponse.Payload[byteIndex];

            // Any nonzero return code stops parsing. For example, code 6 gives a failure made of
            // the prefix followed by the not-enough-space text.
            if (retrunCode != 0)
            {
                return Result.Fail<byte>(GetErrorMessage(GetReturnCodeValueIfError(retrunCode)));
            }
            byteIndex++;

            var numberOfFramesBeforeAckIdBytes = new byte[2];
            Buffer.BlockCopy(_advancedResponse.Payload, byteIndex, numberOfFramesBeforeAckIdBytes, 0, 2);
            var numberOfFramesBeforeAckId = (short) shortConverter.Convert(numberOfFramesBeforeAckIdBytes);

            // This failure message is returned without the GetErrorMessage prefix.
            if (numberOfFramesBeforeAckId != 3)
            {
                return Result.Fail<byte>(
                    $"Incorrect parameter received. Expected 'number of frames before ACK', received (Id): {numberOfFramesBeforeAckId}");
            }

            byteIndex += 3;

            // Only one byte is read, so the result ranges from 0 to 255; it sits at index 11
            // because the header has fixed width.
            var numberOfFramesBeforeAck = _advancedResponse.Payload[byteIndex];

            return Result.Ok<byte>(numberOfFramesBeforeAck);
        }


        /// <summary>
        /// Maps the known return codes 1, 2, 5 and 6 to descriptions. Any other code, such as 3 or
        /// 4, yields a generic text containing the number.
        /// </summary>
        private string GetReturnCodeValueIfError(short returnCode)
        {
            switch (returnCode)
            {
                case 1:
                    return "General error. Sent if there is not enough information to describe error.";
                case 2:
                    return "File already exists. Delete old file before sending new one";
                case 5:
                    return "Wrong parameters were passed to request";
                case 6:
                    return "There is not enough space to upload file";
                default:
                    return $"Unexpected return code: {returnCode}";
            }
        }

        /// <summary>
        /// Joins a fixed context sentence directly to the detail text, with no separator.
        /// </summary>
        private static string GetErrorMessage(string error)
        {
            return "An error occured while parsing file upload ACK." + error;
        }
    }
}
