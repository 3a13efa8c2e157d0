/*
 * Event data that carries a DeviceRebootState, fixed at construction and exposed read-only as
 * State.
 */
using System;

namespace UI.Core.Communication.Events
{
    public sealed class RebootEventArgs : EventArgs
    {
        private readonly DeviceRebootState _state;

        public RebootEventArgs(DeviceRebootState state)
        {
            _state = state;
        }

        public DeviceRebootState State => _state;
    }
}
