/*
 * Turns a subcommand enum into command text. The enum's type picks the group number and its
 * underlying value becomes the subcommand, so the constructor stays private and callers go through
 * the Create overloads.
 */
namespace UI.Core.Communication.Commands.BluetoothControlCommands
{
    /// <summary>
    /// Member values are sent as the subcommand number, so reordering or inserting members here or
    /// in BtPair or BtCtrl changes the text produced.
    /// </summary>
    public enum BtScan
    {
        StopScan = 0,
        StartScan,
        GetScanState,
        EnableDiscoverable
    }

    public enum BtPair
    {
        GetPairingStatus = 0,
        StartPairingByAddress,
        EnterPin
    }

    public enum BtCtrl
    {
        GetDiscovered = 0,
        GetPaired,
        ClearAllPaired,
        ClearPairedByAddress
    }
}

namespace UI.Core.Communication.Commands.BluetoothControlCommands
{
    /// <summary>
    /// cfg_bt:&lt;group&gt;:&lt;subcommand&gt;[:&lt;argument&gt;] (format in TextCommand), group 0 = BtScan, 1 = BtPair, 2 = BtCtrl,
    /// subcommand = the enum value; answered by a BluetoothControlResponse.
    /// </summary>
    public sealed class BluetoothControlCommand : TextCommand
    {
        private BluetoothControlCommand(int protocol, int subcommand, string argument)
            : base($"cfg_bt:{protocol}:{subcommand}" + (argument == null ? string.Empty : ":" + argument))
        {
            // Only the group is kept as a property; the subcommand and argument survive only in
            // the text passed to the base.
            Protocol = protocol;
        }

        public int Protocol { get; }

        public static BluetoothControlCommand Create(BtScan subcommand, string argument = null)
        {
            return new BluetoothControlCommand(0, (int)subcommand, argument);
        }

        public static BluetoothControlCommand Create(BtPair subcommand, string argument = null)
        {
            return new BluetoothControlCommand(1, (int)subcommand, argument);
        }

        public static BluetoothControlCommand Create(BtCtrl subcommand, string argument = null)
        {
            return new BluetoothControlCommand(2, (int)subcommand, argument);
        }
    }
}
