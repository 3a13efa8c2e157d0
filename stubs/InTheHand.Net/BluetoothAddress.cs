// Stand-in for 32feet.NET (InTheHand.Net), the Bluetooth radio, which the package registry does not serve.
// The radio knows the devices listed in the environment variable FMB_BLUETOOTH_DEVICES = ADDRESS=PORT[;ADDRESS=PORT…]
// (ADDRESS: 12 hex digits, as BluetoothAddress.ToString prints it); each is a paired device whose serial port profile
// is the TCP port PORT on 127.0.0.1.
using System;
using System.Globalization;

namespace InTheHand.Net
{
    public sealed class BluetoothAddress
    {
        private readonly ulong _value;

        private BluetoothAddress(ulong value)
        {
            _value = value;
        }

        public static BluetoothAddress Parse(string bluetoothString)
        {
            if (bluetoothString == null)
            {
                throw new ArgumentNullException(nameof(bluetoothString));
            }

            var digits = bluetoothString.Trim().Replace(":", string.Empty).Replace("-", string.Empty);
            if (digits.Length != 12 || !ulong.TryParse(digits, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var value))
            {
                throw new FormatException($"'{bluetoothString}' is not a Bluetooth address.");
            }

            return new BluetoothAddress(value);
        }

        public override string ToString()
        {
            return _value.ToString("X12", CultureInfo.InvariantCulture);
        }
    }
}
