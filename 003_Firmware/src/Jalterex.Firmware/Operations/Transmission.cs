namespace Jalterex.Firmware.Operations
{
    // The code the device answers to the firmware check (<UPDQUERY>:code); a refusal is handed back
    // as FirmwareUpdateResult.InternalResult.
    public enum Transmission
    {
        /// <summary>
        /// Values are cast from the device's reply code, so they must stay as they are.
        /// </summary>
        Accepted = 0,

        WrongDeviceId = 1,

        WrongFirmwareVersion = 2,

        WrongSpecId = 3,

        ValidationError = 4
    }
}
