/*
 * Carries a reply that an announced port or address failed, tagged with its connection type so a
 * discovering service can ignore other types.
 */
using System;

using SerialPortWrapper;

namespace UI.Core.DiscoveringServices
{
    public class InvalidPortEventArgs : EventArgs
    {
        public string PortName { get; private set; }
        public ConnectionType ConnectionType { get; private set; }

        public InvalidPortEventArgs(string portName, ConnectionType connectionType)
        {
            PortName = portName;
            ConnectionType = connectionType;
        }
    }
}
