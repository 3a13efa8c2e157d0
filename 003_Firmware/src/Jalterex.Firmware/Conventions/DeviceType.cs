/*
 * Lists device kinds, with NoDevice as the zero default.
 */
namespace Jalterex.Firmware.Conventions
{
    public enum DeviceType
    {
        NoDevice = 0,

        FMB,

        Tms
    }
}
