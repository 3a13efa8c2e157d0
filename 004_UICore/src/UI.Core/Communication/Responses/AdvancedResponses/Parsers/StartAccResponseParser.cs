/*
 * Checks the device's reply to the start-capture request. A null or invalid response fails. A
 * payload whose first byte is not 0 fails and reports that code. Anything else succeeds, including
 * an empty payload.
 */
using Jalterex.Functional;

namespace UI.Core.Communication.Responses.AdvancedResponses.Parsers
{
    /// <summary>
    /// Reply to StartReadAcc: no payload, or u8 0 when the capture started (else an error code)
    /// </summary>
    public class StartAccResponseParser : IResponseParser<Result>
    {
        private readonly AdvancedResponse _response;

        public StartAccResponseParser(AdvancedResponse response)
        {
            _response = response;
        }

        public Result GetValue()
        {
            if (_response == null || !_response.IsValid)
            {
                return Result.Fail("Start accelerometer capture response is either null or not valid");
            }

            // Only the first payload byte is checked, and only when there is one.
            if (_response.PayloadLength > 0 && _response.Payload[0] != 0)
            {
                return Result.Fail($"The device did not start the accelerometer capture, code {_response.Payload[0]}");
            }

            return Result.Ok();
        }
    }
}
