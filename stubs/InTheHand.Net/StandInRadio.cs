// Stand-in for 32feet.NET (InTheHand.Net): the devices the radio knows, from FMB_BLUETOOTH_DEVICES (see BluetoothAddress.cs).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace InTheHand.Net.Bluetooth
{
    internal static class StandInRadio
    {
        public const string DevicesVariable = "FMB_BLUETOOTH_DEVICES";

        public static bool HasDevices => !string.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable(DevicesVariable));

        // Address (as BluetoothAddress.ToString prints it) → TCP port on 127.0.0.1.
        public static Dictionary<string, int> Devices()
        {
            var devices = new Dictionary<string, int>();
            var setting = Environment.GetEnvironmentVariable(DevicesVariable) ?? string.Empty;
            foreach (var entry in setting.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var separator = entry.LastIndexOf('=');
                if (separator < 1
                    || !int.TryParse(entry.Substring(separator + 1).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var port)
                    || port <= 0
                    || port > 65535)
                {
                    continue;
                }

                try
                {
                    devices[BluetoothAddress.Parse(entry.Substring(0, separator)).ToString()] = port;
                }
                catch (FormatException)
                {
                }
            }

            return devices;
        }
    }
}
