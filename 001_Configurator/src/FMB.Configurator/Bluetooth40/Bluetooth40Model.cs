/*
 * State behind the BLE scan panel: the devices found by the last scan, the one the user picked,
 * and whether the panel is shown. The view model clears and refills FoundBleDevices in place, and
 * reads SelectedFoundBleDevice to fetch services and to copy values into configuration controls.
 */
using Jalterex.WPF.Base;

namespace FMB.Configurator.Bluetooth40
{
    using System.Collections.ObjectModel;
    using Models;
    using UI.Core.Helpers;
    using UI.Core.Interfaces;

    public class Bluetooth40Model : ConfigurableModelAbstract
    {
        private bool _bluetoothControlVisible;
        private ObservableCollection<FoundBleDevice> _foundBleDevices;
        private FoundBleDevice _selectedFoundBleDevice;

        public Bluetooth40Model()
        {
            FoundBleDevices = new ObservableCollection<FoundBleDevice>();
            // Starts visible; OnChangedInit later recomputes it from the device state.
            BluetoothControlVisible = true;
        }

        public bool BluetoothControlVisible
        {
            get => _bluetoothControlVisible;
            set => SetProperty(ref _bluetoothControlVisible, value);
        }

        public ObservableCollection<FoundBleDevice> FoundBleDevices
        {
            get => _foundBleDevices;
            set => SetProperty(ref _foundBleDevices, value);
        }

        public FoundBleDevice SelectedFoundBleDevice
        {
            get => _selectedFoundBleDevice;
            set => SetProperty(ref _selectedFoundBleDevice, value);
        }
    }
}
