/*
 * Extracts the number that follows the first <tag>: in a set-parameters reply and returns it as
 * text in a one-element list under key 0; a reply without that pattern yields null.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using SerialPortWrapper.Response;

namespace UI.Core.Communication.Responses
{
    public class SetParametersResponse : ResponseValueBase<List<ResponseValue>>
    {
        /// <summary>
        /// The tag must be directly followed by a colon and digits, so "&lt;x&gt;:12" yields "12",
        /// while "&lt;x&gt; :12" does not match.
        /// </summary>
        private const string ResponseRegexString = @"(?<open>(<\w+>)):(?<value>(\d+))";

        public SetParametersResponse(byte[] bytes) : base(bytes)
        {
        }

        public override Jalterex.Functional.Maybe<List<ResponseValue>> GetResponseValues()
        {
            var regex = new Regex(ResponseRegexString, RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.CultureInvariant);
            var match = regex.Match(ResponseText);
            if (!match.Success)
            {
                return null;
            }

            var values = new List<ResponseValue>();
            var value = match.Groups["value"].Value;

            values.Add(new ResponseValue(0, value));

            return values;
        }
    }
}
