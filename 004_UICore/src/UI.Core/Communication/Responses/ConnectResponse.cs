/*
 * Parses a text connect reply, made of an opening tag, key:value lines and a closing tag, into a
 * DeviceInfo.
 */
using SerialPortWrapper.Response;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UI.Core.Communication.Responses
{
    public class ConnectResponse : ResponseValueBase<DeviceInfo>
    {
        private const string ResponseRegexString = @"(?<open>(<\w+>))\s+(?<params>((\w+:(.+)?)\s+))+(?<close>(<\w+>))";
        /// <summary>
        /// The key is word characters, and the value may contain letters, digits, underscores,
        /// dots, commas and whitespace or be empty; each pair must end in whitespace.
        /// </summary>
        private const string BodyRegexString = @"(?<key>((\w+))):(?<value>(((\w|\.|\,|\s)+)?))\s+";

        public ConnectResponse(byte[] bytes) : base(bytes)
        {
        }

        public override Jalterex.Functional.Maybe<DeviceInfo> GetResponseValues()
        {
            var regex = new Regex(ResponseRegexString, RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.CultureInvariant);
            var match = regex.Match(ResponseText);
            var paramsGroup = match.Groups["params"].Value;

            var bodyRegex = new Regex(BodyRegexString, RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.CultureInvariant);
            var bodyMatches = bodyRegex.Matches(paramsGroup);            
            // When no pairs are found, including when the outer pattern did not match and the
            // group is empty, the method returns null.
            if (bodyMatches.Count == 0)
            {
                return null;
            }

            var values = new List<ResponseValue>();
            foreach (Match bodyMatch in bodyMatches)
            {
                var key = bodyMatch.Groups["key"].Value;
                var value = bodyMatch.Groups["value"].Value;
                values.Add(new ResponseValue(key, value));
            }
            // Unlike InfoResponse, this returns the DeviceInfo even when its Valid is false.
            return new DeviceInfo(values);
        }
    }
}
