/*
 * Parses two kinds of carriage-return separated text replies. SimOperationResponse reads only the
 * first row, expecting <SIMPIN_OP_RESULT>:a,b, and returns the two parts. InfoResponse collects
 * every cfg_info:key:value row into a DeviceInfo and returns it only when both SIM states were
 * present.
 */
using SerialPortWrapper.Response;
using System.Collections.Generic;

namespace UI.Core.Communication.Responses
{
    public class SimOperationResponse : ResponseValueBase<SimOperationInfo>
    {
        private const string RowStart = "cfg_info:";

        public SimOperationResponse(byte[] bytes) : base(bytes)
        {
        }

        public override Jalterex.Functional.Maybe<SimOperationInfo> GetResponseValues()
        {
            string[] rows = ResponseText.Split(new[] { "\r" }, System.StringSplitOptions.RemoveEmptyEntries);
            if (rows.Length < 1)
            {
                return null;
            }
            // Splitting on ':' must give exactly two fields, so a reply with an extra colon is
            // rejected; for example "<SIMPIN_OP_RESULT>:1,3" yields "1" and "3".
            string[] fields = rows[0].Split(new[] { ":" }, System.StringSplitOptions.RemoveEmptyEntries);
            if (fields.Length != 2)
            {
                return null;
            }
            if (!string.Equals(fields[0], "<SIMPIN_OP_RESULT>", System.StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            // Empty entries are dropped, so "1,,3" still yields two values, while "1," yields one
            // and returns null.
            string[] values = fields[1].Split(new[] { "," }, System.StringSplitOptions.RemoveEmptyEntries);
            if (values.Length != 2)
            {
                return null;
            }
            return new SimOperationInfo(values[0], values[1]);
        }
    }

    public class InfoResponse : ResponseValueBase<DeviceInfo>
    {
        private const string RowStart = "cfg_info:";

        public InfoResponse(byte[] bytes) : base(bytes)
        {
        }

        public override Jalterex.Functional.Maybe<DeviceInfo> GetResponseValues()
        {
            string[] rows = ResponseText.Split(new[] { "\r" }, System.StringSplitOptions.RemoveEmptyEntries);
            // A reply with fewer than two non-empty rows is treated as having no answer.
            if (rows.Length < 2)
            {
                return null;
            }
            var values = new List<ResponseValue>();
            foreach (var row in rows)
            {

                if (!row.StartsWith(RowStart, System.StringComparison.Ordinal))
                {
                    continue;
                }

                // cfg_info:version:01.00.15\r
                var start = row.Substring(RowStart.Length);
                // Only the first colon after the prefix splits key from value, so the value may
                // itself contain colons; index < 1 skips rows with no colon or an empty key.
                var index = start.IndexOf(":", 0);
                if (index < 1)
                {
                    continue;
                }
                var key = start.Substring(0, index);
                var value = start.Substring(index + 1);
                if (string.IsNullOrEmpty(key))
                {
                    continue;
                }

                values.Add(new ResponseValue(key, value));
            }

            var result = new DeviceInfo(values);
            // Valid requires both SIM states, so a reply without them yields null.
            return result.Valid ? result : null;
        }
    }
}
