/*
 * Reads a configuration-dump reply straight from a ResponseBase. GetValues parses the response's
 * bytes again as a ReadConfigurationResponse and turns a missing value list into a failed Result
 * with a message.
 */
using System.Collections.Generic;
using SerialPortWrapper.Response;
using Jalterex.Functional;
using UI.Core.Communication.Responses;

namespace UI.Core.Communication
{
    public static class ResponseBaseExtensions
    {
        /// <summary>
        /// The parameters of a configuration dump (ReadConfigurationResponse)
        /// </summary>
        public static Result<List<ResponseValue>> GetValues(this ResponseBase response)
        {
            return new ReadConfigurationResponse(response.Bytes).GetResponseValues().ToResult("Invalid configuration response");
        }
    }
}
