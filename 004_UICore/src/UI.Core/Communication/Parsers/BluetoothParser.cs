using System;
using System.Text;
using Jalterex.Functional;
using UI.Core.Communication.Responses;

namespace UI.Core.Communication.Parsers
{
    /// <summary>
    /// A Bluetooth control reply (&lt;BT&gt;:group,subcommand,…) to a command of the given group (BluetoothControlCommand.Protocol).
    /// </summary>
    public static class BluetoothParser
    {
        public static Maybe<BluetoothControlResponse> Parse(string text, int protocol)
        {
            string[] fields = text.Trim().Split(new[] { ':', ',' }, 3);
            if (fields.Length < 2 || !string.Equals(fields[0], "<BT>", StringComparison.OrdinalIgnoreCase) || fields[1] != protocol.ToString())
            {
                return null;
            }
            return new BluetoothControlResponse(Encoding.ASCII.GetBytes(text));
        }
    }
}
