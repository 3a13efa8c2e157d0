/*
 * Checks a device's reply to a file delete command and turns it into a Result. The payload is read
 * as two parameters, each made of a two-byte id, one skipped byte and a one-byte value. Id 1 must
 * carry answer type 0, and id 2 must carry return code 0. The first mismatch returns a failure
 * whose message starts with a fixed prefix, and passing every check returns Ok.
 */
using System;
using UI.Core.Helpers.Enums.FileManagement;
using Jalterex.Functional;

namespace UI.Core.Communication.Responses.AdvancedResponses.Parsers
{
    public class FileDeleteAckParser : IResponseParser<Result>
    {
        private readonly AdvancedResponse _advancedResponse;

        public FileDeleteAckParser(AdvancedResponse advancedResponse)
        {
            _advancedResponse = advancedResponse;
        }

        public Result GetValue()
        {
            if (_advancedResponse == null || !_advancedResponse.IsValid)
            {
                return Result.Fail<byte>(GetErrorMessage("File delete response is either null or not valid"));
            }
            #region Request ID
            var converter = ByteToValueConverterFactory.Default.Get<short>();
            var idPosition = 0;
            var idBytes = new byte[2];
            Buffer.BlockCopy(_advancedResponse.Payload, idPosition, idBytes, 0, 2);
            var id = (short)converter.Convert(idBytes);
            if (id != 1)
            {
                return Result.Fail(GetErrorMessage($"Incorrect parameter received. Expected 'answer type', received (Id): {id}"));
            }
            #endregion
            #region Answer Type
            // Skips the two id bytes and the byte after them, which lands on offset 3, the answer
            // type value.
            idPosition += 3;
            var answerType = _advancedResponse.Payload[idPosition];
            if (answerType != 0x00)
            {
                return Result.Fail(GetErrorMessage($"Incorrect answer type value. Expected: 0, received: {answerType}"));
            }
            #endregion

            #region Command ID
            // Offset 4 starts the second parameter, and after its id the same +3 step lands on
            // offset 7 for the return code.
            idPosition++;
            var commandIdBytes = new byte[2];
            Buffer.BlockCopy(_advancedResponse.Payload, idPosition, commandIdBytes, 0, 2);
            var commandId = (short)converter.Convert(commandIdBytes);
            if (commandId != 2)
            {
                return Result.Fail(GetErrorMessage($"Incorrect parameter received. Expected 'return code', received (Id): {commandId}"));
            }
            #endregion
            idPosition += 3;
            var returnCode = _advancedResponse.Payload[idPosition];
            if (returnCode != 0x00)
            {
                return Result.Fail(GetErrorMessage($"Incorrect return code value. Expected 0, received: {returnCode}"));
            }
            return Result.Ok();
        }

        private static string GetErrorMessage(string error)
        {
            // No separator is added, so the detail text runs straight on after the prefix's
            // period.
            return "An error occured while parsing file removal ACK." + error;
        }
    }
}
