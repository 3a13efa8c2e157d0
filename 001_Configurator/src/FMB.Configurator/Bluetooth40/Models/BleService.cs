/*
 * One service found on a device: its identifier as a hex string, plus the characteristics the view
 * model appends while parsing the device's reply. The copy command writes PrimaryService and the
 * selected characteristic into configuration controls.
 */
using Jalterex.WPF.Base;

namespace FMB.Configurator.Bluetooth40.Models
{
    using System;
    using System.Collections.ObjectModel;

    public class BleService : Model
    {
        private string _primaryService;
        private ObservableCollection<BleCharacteristic> _characteristics;
        private BleCharacteristic _selectedBleCharacteristic;

        public string PrimaryService
        {
            get => _primaryService;
            set => SetProperty(ref _primaryService, value);
        }

        public BleService(byte[] primaryService)
        {
            PrimaryService = BitConverter.ToString(primaryService).Replace("-", "");

            // Created empty here because the parser adds characteristics to it right after
            // construction.
            Characteristics = new ObservableCollection<BleCharacteristic>();
        }

        public ObservableCollection<BleCharacteristic> Characteristics
        {
            get => _characteristics;
            set => SetProperty(ref _characteristics, value);
        }

        public BleCharacteristic SelectedBleCharacteristic
        {
            get => _selectedBleCharacteristic;
            set => SetProperty(ref _selectedBleCharacteristic, value);
        }
    }
}
