/*
 * Holds the firmware file path, fixed at construction, along with the device's IMEI and firmware
 * version, which start empty, and the port, which stays null until set.
 */
namespace Jalterex.Firmware.Configuration
{
    public class FirmwareConfiguration
    {
        public FirmwareConfiguration(string filePath)
        {
            FilePath = filePath;
            CurrentImei = string.Empty;
            CurrentFirmwareVersion = string.Empty;
        }

        public string FilePath { get; private set; }

        public string CurrentImei { get; set; }

        public string CurrentFirmwareVersion { get; set; }

        public string Port { get; set; }
    }
}
