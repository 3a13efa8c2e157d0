/*
 * Describes one BLE device: its raw address bytes, a hex text form of them, signal strength, name,
 * and a list of services with one selected. The constructor derives Address from the bytes once,
 * so a later change to AddressBytes does not update Address.
 */
using System;
using System.Collections.ObjectModel;
using Jalterex.WPF.Base;

namespace FMB.Configurator.Bluetooth40.Models
{
    public class FoundBleDevice : Model
    {
        #region Fields

        private byte[] _addressBytes;
        private string _address;
        private int _signalStrength;
        private string _name;
        private ObservableCollection<BleService> _bleServices;
        private BleService _selectedBleService;

        #endregion

        #region Properties

        public byte[] AddressBytes
        {
            get { return _addressBytes; }
            set { SetProperty(ref _addressBytes, value); }
        }

        public string Address
        {
            get { return _address; }
            set { SetProperty(ref _address, value); }
        }

        public int SignalStrength
        {
            get { return _signalStrength; }
            set { SetProperty(ref _signalStrength, value); }
        }

        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        public ObservableCollection<BleService> BleServices
        {
            get { return _bleServices; }
            set { SetProperty(ref _bleServices, value); }
        }

        public BleService SelectedBleService
        {
            get { return _selectedBleService; }
            set { SetProperty(ref _selectedBleService, value); }
        }
        #endregion

        #region Constructor

        public FoundBleDevice(byte[] addressBytes, int signalStrength, string name)
        {
            AddressBytes = addressBytes;
            // This reads the backing field. BitConverter.ToString joins uppercase hex pairs with
            // dashes, which are removed here, so {0x0A, 0x1B} gives "0A-1B" and then "0A1B". A
            // null array throws ArgumentNullException.
            Address = BitConverter.ToString(_addressBytes).Replace("-", "");
            SignalStrength = signalStrength;
            Name = name;
            // The services list starts empty, and SelectedBleService stays null until it is set.
            BleServices = new ObservableCollection<BleService>();
        }

        #endregion
    }
}
