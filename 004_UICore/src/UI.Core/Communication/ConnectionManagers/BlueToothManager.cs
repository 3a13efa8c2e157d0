/*
 * Bluetooth connection manager that creates one BlueToothLink on the first Link access, then
 * reuses it, and reports a Timeout of 30000.
 */
using SerialPortWrapper.Interfaces;
using SerialPortWrapper.Links.BlueToothLink;

namespace UI.Core.Communication.ConnectionManagers
{
    public sealed class BlueToothManager : ConnectionManagerBase
    {
        private ILink _link;
        public override ILink Link => _link ?? (_link = new BlueToothLink());

        public override int Timeout => 30000;
    }
}
