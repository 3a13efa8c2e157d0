/*
 * One characteristic found on a BLE service. It holds its bytes as a hex string plus a property
 * byte that the view model sets afterwards.
 */
using Jalterex.WPF.Base;

namespace FMB.Configurator.Bluetooth40.Models
{
    using System;

    public class BleCharacteristic : Model
    {
        private string _characteristic;
        private byte _property;

        public string Characteristic
        {
            get => _characteristic;
            set => SetProperty(ref _characteristic, value);
        }

        public BleCharacteristic(byte[] characteristic)
        {
            // Bytes {0x2A, 0x19} become "2A19": BitConverter gives "2A-19" and the dashes are
            // removed.
            Characteristic = BitConverter.ToString(characteristic).Replace("-", "");
        }

        public byte Property
        {
            get => _property;
            set => SetProperty(ref _property, value);
        }
    }
}
