/*
 * Reads the device's answer to a certificate-existence query and yields a file name. It first
 * confirms the answer type parameter (id 1, value 2) and the return code parameter (id 2). The
 * return code then picks the result: 0 reads an item-name parameter (id 9) and returns that name,
 * 3 returns an empty string, and any other value fails. Header failures carry the message built by
 * GetErrorMessage.
 */
using System;
using Jalterex.Functional;

namespace UI.Core.Communication.Responses.AdvancedResponses.Parsers
{
    public class CertificateExistanceInDeviceParser : IResponseParser<Result<string>>
    {
        private readonly AdvancedResponse _advancedResponse;

        public CertificateExistanceInDeviceParser(AdvancedResponse advancedResponse)
        {
            _advancedResponse = advancedResponse;
        }

        public Result<string> GetValue()
        {
            // Null and invalid responses are rejected before any payload byte is indexed.
            if (_advancedResponse == null || !_advancedResponse.IsValid)
            {
                return Result.Fail<string>(GetErrorMessage("Response is either null or not valid"));
            }

            int currentByteIndex = 0;

            var shortConverter = ByteToValueConverterFactory.Default.Get<short>();
            var stringConverter = ByteToValueConverterFactory.Default.Get<string>();

            var answerTypeIdBytes = new byte[2];
            Buffer.BlockCopy(_advancedResponse.Payload, currentByteIndex, answerTypeIdBytes, 0, 2);
            var answerTypeId = (short)shortConverter.Convert(answerTypeIdBytes);
            if (answerTypeId != 1)
            {
                return Result.Fail<string>(GetErrorMessage($"Incorrect parameter received. Expected 'answer type', received (parameter Id): {answerTypeId}"));
            }

            // Jumps over the 2-byte id and the byte after it to reach the value byte at index 3;
            // the same 3-byte step precedes every value below.
            currentByteIndex += 3;

            var answerType = _advancedResponse.Payload[currentByteIndex];
            if (answerType != 2)
            {
                return Result.Fail<string>(GetErrorMessage($"Incorrect answer type value. Expected: 2, received: {answerType}"));
            }
            currentByteIndex++;

            var retrunCodeIdBytes = new byte[2];
            Buffer.BlockCopy(_advancedResponse.Payload, currentByteIndex, retrunCodeIdBytes, 0, 2);
            var retrunCodeId = (short)shortConverter.Convert(retrunCodeIdBytes);

            if (retrunCodeId != 2)
            {
                return Result.Fail<string>(GetErrorMessage($"Incorrect parameter received. Expected 'return code', received (parameter Id): {retrunCodeId}"));
            }

            currentByteIndex += 3;

            var retrunCode = _advancedResponse.Payload[currentByteIndex];

            // Because the header has fixed width, the return code is at index 7. For code 0, the
            // name id is at 8 and 9, its length at 11 and the name from 12.
            switch (retrunCode)
            {
                case 0:
                {
                    currentByteIndex++;

                    var fileNameIdBytes = new byte[2];
                    Buffer.BlockCopy(_advancedResponse.Payload, currentByteIndex, fileNameIdBytes, 0, 2);
                    var fileNameId = (short)shortConverter.Convert(fileNameIdBytes);

                    if (fileNameId != 9)
                    {
                        return Result.Fail<string>(GetErrorMessage($"Incorrect parameter received. Expected 'item name', received (parameter Id): {fileNameId}"));
                    }

                    currentByteIndex += 3;

                    var fileNameByteCount = _advancedResponse.Payload[currentByteIndex];
                    currentByteIndex++;

                    var fileNameBytes = new byte[fileNameByteCount];

                    Buffer.BlockCopy(_advancedResponse.Payload, currentByteIndex, fileNameBytes, 0, fileNameByteCount);
                    var fileName = (string)stringConverter.Convert(fileNameBytes);
                    return Result.Ok<string>(fileName);
                }

                // Return code 3 counts as success with an empty name, so callers receive Ok rather
                // than a failure.
                case 3:
                {
                    return Result.Ok<string>("");
                }

                default:
                {
                    // Unlike the other failures, this message is not passed through
                    // GetErrorMessage.
                    return Result.Fail<string>($"Return code value is an error. Errod code - {retrunCode}");
                }
            }
        }

        /// <summary>
        /// Joins a fixed context sentence directly to the detail text, with no separator.
        /// </summary>
        private static string GetErrorMessage(string error)
        {
            return "An error occured while parsing file download ACK (checking which certificate files exist)." + error;
        }
    }
}
