/*
 * Tells a firmware transmission, the zero default, from a download.
 */
namespace Jalterex.Firmware.Conventions
{
    public enum TransmissionType
    {
        Firmware = 0,

        Download
    }
}
