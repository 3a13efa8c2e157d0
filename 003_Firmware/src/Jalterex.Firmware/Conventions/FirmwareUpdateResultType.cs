/*
 * Outcomes of a firmware update, each with a Description attribute holding its user-facing text.
 * Ok is zero and the rest follow in declaration order from 1 to 7.
 */
using System.ComponentModel;

namespace Jalterex.Firmware.Conventions
{
    public enum FirmwareUpdateResultType
    {
        [Description("Firmware updated successfully")]
        Ok = 0,

        [Description("Can not read from or write to the device")]
        CantReadWrite,

        [Description("Firmware file is invalid")]
        InvalidFirmware,

        [Description("Device does not accept this firmware")]
        FirmwareNotAccepted,

        [Description("Device failed to enter UART boot mode")]
        UartBootModeFailed,

        [Description("Failed to build firmware packets")]
        UpdatedFailedBuildPackets,

        [Description("Firmware transmission failed")]
        GeneralTransmissionError,

        /// <summary>
        /// Cancelled is last, so new values appended after it keep the existing numbers.
        /// </summary>
        [Description("Firmware update cancelled")]
        Cancelled
    }
}
