/*
 * States reported during a firmware transmission, from Initializing at zero through Stopped.
 * Values are numbered in declaration order, so inserting one renumbers every value after it.
 */
namespace Jalterex.Firmware.Conventions
{
    public enum TransmissionState
    {
        Initializing = 0,

        TransmissionValidated,

        TransmissionAccepted,

        TransmissionUartCkecked,

        UARTBootModeEntered,

        PacketsBuilded,

        TransmissionStarted,

        TransmissionDataTransmited,

        TransmissionEnded,

        FileTransmitted,

        TransmissionProgressChanged,

        Started,

        Progress,

        ProgressSkipped,

        ProgressUpdated,

        Stopped
    }
}
