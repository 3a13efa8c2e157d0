/*
 * Reports firmware update progress for one port as a state, a transmitted count and an error text.
 * The shorter constructors fix the state: a count alone means Transmiting, an error text alone
 * means Error, and a bare state leaves the count at 0 and the error null.
 */
using System;
using UI.Core.Conventions;

namespace UI.Core.Communication.Events
{
    public class FirmwareUpdatedEventArgs : EventArgs
    {
        public int Transmited { get; private set; }
        public string Error { get; private set; }
        /// <summary>
        /// Unlike the other properties, PortName can be reassigned after construction.
        /// </summary>
        public string PortName { get; set; }
        public FirmwareUpdateState FirmwareUpdateState { get; private set; }

        public FirmwareUpdatedEventArgs(string portName, FirmwareUpdateState firmwareUpdateState, int transmited, string error)
        {
            PortName = portName;
            FirmwareUpdateState = firmwareUpdateState;
            Transmited = transmited;
            Error = error;
        }

        public FirmwareUpdatedEventArgs(string portName, FirmwareUpdateState firmwareUpdateState) : this(portName, firmwareUpdateState, 0, null)
        {
        }

        public FirmwareUpdatedEventArgs(string portName, int transmited) : this(portName, FirmwareUpdateState.Transmiting, transmited, null)
        {
        }

        public FirmwareUpdatedEventArgs(string portName, string error) : this(portName, FirmwareUpdateState.Error, 0, error)
        {
        }
    }
}
