/*
 * Serial-port connection manager that creates one SerialPortLink on the first Link access and
 * reports a Timeout of 10000.
 */
using SerialPortWrapper.Interfaces;
using SerialPortWrapper.SerialPortLink;

namespace UI.Core.Communication.ConnectionManagers
{
    public sealed class SerialPortManager : ConnectionManagerBase
    {
        private ILink _link;
        public override ILink Link => _link ?? (_link = new SerialPortLink());

        public override int Timeout => 10000;
    }
}
