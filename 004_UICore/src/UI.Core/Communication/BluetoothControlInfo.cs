/*
 * Carries the results of Bluetooth control commands. A shared base holds the command and
 * subcommand numbers, and each subclass adds one payload: a success flag, a scan running flag, a
 * numeric pairing state or a string-to-string device list. The base constructor is protected, so a
 * result can only be built through one of the subclasses.
 */
using System.Collections.Generic;

namespace UI.Core.Communication
{
    public abstract class BluetoothControlInfo
    {
        public int Cmd { get; set; }
        public int Subcmd { get; set; }
        protected BluetoothControlInfo(int cmd, int subcmd)
        {
            Cmd = cmd;
            Subcmd = subcmd;
        }
    }

    public class BluetoothControlInfoDefault : BluetoothControlInfo
    {
        public bool Success { get; set; }
        public BluetoothControlInfoDefault(int cmd, int subcmd, bool success) : base(cmd, subcmd)
        {
            Success = success;
        }
    }

    public class BluetoothControlInfoScanState : BluetoothControlInfo
    {
        public bool Running { get; set; }

        public BluetoothControlInfoScanState(int cmd, int subcmd, bool running) : base(cmd, subcmd)
        {
            Running = running;
        }
    }

    public class BluetoothControlInfoPairingState : BluetoothControlInfo
    {
        public int State { get; set; }

        public BluetoothControlInfoPairingState(int cmd, int subcmd, int state) : base(cmd, subcmd)
        {
            State = state;
        }
    }

    public class BluetoothControlInfoDevList : BluetoothControlInfo
    {
        public Dictionary<string, string> List { get; set; }
        public BluetoothControlInfoDevList(int cmd, int subcmd) : base(cmd, subcmd)
        {
            // The list starts empty rather than null, so callers can add entries right after
            // construction.
            List = new Dictionary<string, string>();
        }
    }
}
