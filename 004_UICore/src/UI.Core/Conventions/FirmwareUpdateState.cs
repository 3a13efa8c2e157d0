/*
 * Firmware update stages with implicit consecutive values from Unknown = 0, so inserting a member
 * renumbers every later one.
 */
namespace UI.Core.Conventions
{
    public enum FirmwareUpdateState
    {
        Unknown = 0,

        Requested,

        InternalError,

        Error,

        Initializing,

        UartMode,

        TransmittionStart,

        Transmiting,

        TransmittionEnd,

        Rebooting,

        End,

        Reconnected,

        TwoStages
    }
}
