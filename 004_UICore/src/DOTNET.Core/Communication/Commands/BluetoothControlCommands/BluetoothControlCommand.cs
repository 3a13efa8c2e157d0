namespace UI.Core.Communication.Commands.BluetoothControlCommands
{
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
