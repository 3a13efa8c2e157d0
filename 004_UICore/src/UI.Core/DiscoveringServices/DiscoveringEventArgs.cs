/*
 * Carries a message saying whether a discovery pass for one connection type is running or has
 * stopped. Both values are set once in the constructor.
 */
using System;

using SerialPortWrapper;

namespace UI.Core.DiscoveringServices
{
    public class DiscoveringEventArgs : EventArgs
    {
        public ConnectionType ConnectionType { get; private set; }
        public DiscoveringState DiscoveringState { get; private set; }

        public DiscoveringEventArgs(ConnectionType connectionType, DiscoveringState discoveringState)
        {
            ConnectionType = connectionType;
            DiscoveringState = discoveringState;
        }
    }
}
