/*
 * Carries a notice that a port or address of one connection type has arrived or been removed. All
 * three values are fixed when constructed.
 */
using System;

using SerialPortWrapper;

namespace UI.Core.DiscoveringServices
{
    public class PortChangedEventArgs : EventArgs
    {
        public string PortName { get; private set; }
        public PortState State { get; private set; }
        public ConnectionType ConnectionType { get; private set; }

        public PortChangedEventArgs(string portName, PortState state, ConnectionType connectionType)
        {
            PortName = portName;
            State = state;
            ConnectionType = connectionType;
        }
    }
}
