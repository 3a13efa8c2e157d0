/*
 * Reboot progress values; Starting is 0, the default of an unset field.
 */
namespace UI.Core.Communication.Events
{
    public enum DeviceRebootState
    {
        Starting = 0,

        Completed,

        FailedToConnect
    }
}
