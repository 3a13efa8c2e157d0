/*
 * Parses the text replies to keyword and Bluetooth control commands. Both response classes trim
 * the reply, split it once at the first ':', compare the tag case-insensitively and split the rest
 * at ','. Any mismatch returns null instead of a value. BluetoothControlResponse chooses the info
 * type from the group and subcommand numbers, and PairedResponsePacketInfoParser unwraps that
 * result into an object or null.
 */
using System;
using SerialPortWrapper.Response;

namespace UI.Core.Communication.Responses
{
    /// <summary>
    /// &lt;KEYWORD&gt;:success,secured,authorized,locked,retries → <see cref="KeywordInfo"/>.
    /// </summary>
    public class KeywordResponse : ResponseValueBase<KeywordInfo>
    {
        public KeywordResponse(byte[] bytes) : base(bytes)
        {
        }

        public override Jalterex.Functional.Maybe<KeywordInfo> GetResponseValues()
        {
            // The limit of 2 keeps any later ':' inside the value part, so "<KEYWORD>:1,0,1,0,3"
            // gives the tag and "1,0,1,0,3".
            string[] fields = ResponseText.Trim().Split(new[] { ':' }, 2);
            if (fields.Length != 2 || !string.Equals(fields[0], "<KEYWORD>", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            string[] values = fields[1].Split(',');
            // Exactly five fields are needed: four or six fields give no value.
            return values.Length == 5 ? new KeywordInfo(values) : null;
        }
    }

    /// <summary>
    /// &lt;BT&gt;:group,subcommand[,values] → the <see cref="BluetoothControlInfo"/> of that subcommand (groups as BluetoothControlCommand
    /// numbers them): a state for scan state and pairing status, address=name entries for the device lists, else success 1/0.
    /// </summary>
    public class BluetoothControlResponse : ResponseValueBase<BluetoothControlInfo>
    {
        public BluetoothControlResponse(byte[] bytes) : base(bytes)
        {
        }

        public override Jalterex.Functional.Maybe<BluetoothControlInfo> GetResponseValues()
        {
            string[] fields = ResponseText.Trim().Split(new[] { ':' }, 2);
            if (fields.Length != 2 || !string.Equals(fields[0], "<BT>", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            string[] values = fields[1].Split(',');
            // Both the group and the subcommand must be integers, so "<BT>:x,1" gives no value.
            if (values.Length < 2 || !int.TryParse(values[0], out int cmd) || !int.TryParse(values[1], out int subcmd))
            {
                return null;
            }
            // A reply that carries only a group and a subcommand reads as an empty value, so the
            // flag branches give false.
            string value = values.Length > 2 ? values[2] : string.Empty;
            if (cmd == 0 && subcmd == (int)Commands.BluetoothControlCommands.BtScan.GetScanState)
            {
                return new BluetoothControlInfoScanState(cmd, subcmd, value == "1");
            }
            if (cmd == 1 && subcmd == (int)Commands.BluetoothControlCommands.BtPair.GetPairingStatus)
            {
                return new BluetoothControlInfoPairingState(cmd, subcmd, int.TryParse(value, out int state) ? state : -1);
            }
            // Group 2 takes every subcommand numbered up to GetPaired. Addresses keep their colons
            // because the reply was split only at the first ':'.
            if (cmd == 2 && subcmd <= (int)Commands.BluetoothControlCommands.BtCtrl.GetPaired)
            {
                var list = new BluetoothControlInfoDevList(cmd, subcmd);
                for (int i = 2; i < values.Length; i++)
                {
                    string[] device = values[i].Split(new[] { '=' }, 2);
                    // Each field is split once at '=': "AA:BB=Tracker" maps AA:BB to Tracker. A
                    // field without '=' gets an empty name, and a repeated address keeps the last
                    // name.
                    list.List[device[0]] = device.Length > 1 ? device[1] : string.Empty;
                }
                return list;
            }
            // Any other group and subcommand pair reads as a success flag: only "1" gives true.
            return new BluetoothControlInfoDefault(cmd, subcmd, value == "1");
        }
    }

    /// <summary>
    /// The <see cref="BluetoothControlInfo"/> a Bluetooth control reply carries.
    /// </summary>
    public static class PairedResponsePacketInfoParser
    {
        public static BluetoothControlInfo Parse(BluetoothControlResponse response)
        {
            Jalterex.Functional.Maybe<BluetoothControlInfo> info = response.GetResponseValues();
            return info.HasValue ? info.Value : null;
        }
    }
}
