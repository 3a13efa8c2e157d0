/*
 * Carries a reply that an announced port or address works. The Bluetooth service adds it to its
 * active list and resumes its scan loop.
 */
using System;

using SerialPortWrapper;

namespace UI.Core.DiscoveringServices
{
    public class OkPortEventArgs : EventArgs
    {
        public string PortName { get; private set; }
        public ConnectionType ConnectionType { get; private set; }

        public OkPortEventArgs(string portName, ConnectionType connectionType)
        {
            PortName = portName;
            ConnectionType = connectionType;
        }
    }
}
