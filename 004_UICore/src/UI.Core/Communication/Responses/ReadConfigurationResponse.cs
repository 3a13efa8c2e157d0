/*
 * Parses a text configuration dump into key/value pairs and returns them only when their number
 * matches the count the device reports.
 */
using System.Collections.Generic;
using SerialPortWrapper.Response;

namespace UI.Core.Communication.Responses
{
    public sealed class ReadConfigurationResponse : ResponseValueBase<List<ResponseValue>>
    {
        public ReadConfigurationResponse(byte[] bytes) : base(bytes)
        {
        }

        public override Jalterex.Functional.Maybe<List<ResponseValue>> GetResponseValues()
        {
            // Example:
            // <ECHO>:01\r 
            // 01 readcfg 
            // cfg_info:count:%d\r 
            // cfg_info:param:value\r 
            // cfg_info:param:value\r 
            // cfg_count:145\r <read_cfg>

            var openingBracketIndex = ResponseText.IndexOf('<');
            // The first tag's '>' must come after its '<'; a reply with no brackets has both
            // indices at -1 and is rejected here.
            var closingBracketIndex = ResponseText.IndexOf('>');
            if (closingBracketIndex <= openingBracketIndex)
            {
                return null;
            }

            var lastOpeningBracketIndex = ResponseText.LastIndexOf('<');
            var lastClosingBracketIndex = ResponseText.LastIndexOf('>');
            if (lastClosingBracketIndex <= lastOpeningBracketIndex)
            {
                return null;
            }

            // The count is the text between the last colon and the next carriage return, so
            // "cfg_count:145\r" gives 145; the reply is rejected when there is no colon or no
            // return after it.
            var colonIndex = ResponseText.LastIndexOf(':');
            var carriageReturnIndex = colonIndex < 0 ? -1 : ResponseText.IndexOf('\r', colonIndex);
            if (carriageReturnIndex <= colonIndex)
            {
                return null;
            }

            // The body lies between the first tag's '>' and the last '<', so that last '<' must
            // come after it.
            if (lastOpeningBracketIndex <= closingBracketIndex)
            {
                return null;
            }

            var lengthStr = ResponseText.Substring(colonIndex + 1, carriageReturnIndex - colonIndex - 1);
            if (!int.TryParse(lengthStr, out var length))
            {
                return null;
            }

            var body = ResponseText.Substring(closingBracketIndex + 1, lastOpeningBracketIndex - closingBracketIndex - 1);
            var lines = body.Split(new[] { "\r" }, System.StringSplitOptions.RemoveEmptyEntries);
            var result = new List<ResponseValue>();
            foreach (var line in lines)
            {
                var keyValueColonIndex = line.IndexOf(':', 0);
                // Only lines whose text before the first colon is an integer are kept; for example
                // "101:5" gives key "101" and value "5", and all other lines are skipped.
                if (keyValueColonIndex < 1 || !int.TryParse(line.Substring(0, keyValueColonIndex), out _))
                {
                    continue;
                }
                var key = line.Substring(0, keyValueColonIndex);
                var value = line.Substring(keyValueColonIndex + 1);
                result.Add(new ResponseValue(key, value));
            }
            // The list is returned only when the kept line count equals the reported count, so a
            // missing or extra line yields null.
            return result.Count == length ? result : null;
        }
    }
}
