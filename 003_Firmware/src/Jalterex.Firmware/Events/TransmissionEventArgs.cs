/*
 * Immutable payload holding a transmission's state, its type and a progress value that defaults to
 * 0 when not given; it does not derive from EventArgs.
 */
using System;
using Jalterex.Firmware.Conventions;

namespace Jalterex.Firmware.Events
{
    public class TransmissionEventArgs
    {
        public TransmissionEventArgs(TransmissionState transmissionState, TransmissionType type, int progress = 0)
        {
            TransmissionState = transmissionState;
            Progress = progress;
            TransmissionType = type;
        }

        public TransmissionState TransmissionState { get; private set; }

        public TransmissionType TransmissionType { get; private set; }

        public int Progress { get; private set; }
    }
}
