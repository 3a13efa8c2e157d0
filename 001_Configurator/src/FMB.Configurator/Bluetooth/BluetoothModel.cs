/*
 * Holds the state of a Bluetooth device screen: a list of found devices, a list of paired devices,
 * the selected entry in each, and a visibility flag. The constructor creates both lists empty and
 * turns the flag on, so callers can add devices without first creating a list. Every property
 * setter goes through the base class's SetProperty, and FoundDevice and PairedDevice follow the
 * same pattern for their address and name strings. Adding to a list is reported by
 * ObservableCollection itself, while the list setters only cover swapping in a whole new
 * collection.
 */
using System.Collections.ObjectModel;
using UI.Core.Interfaces;

namespace FMB.Configurator.Bluetooth
{
    public class BluetoothModel : ConfigurableModelAbstract
    {
        #region Fields

        private bool _bluetoothControlVisible;
        private ObservableCollection<FoundDevice> _foundDevices;
        private ObservableCollection<PairedDevice> _pairedDevices;
        private FoundDevice _selectedFoundDevice;
        private PairedDevice _selectedPairedDevice;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="BluetoothModel"/> class.
        /// </summary>
        public BluetoothModel()
        {
            // Both lists are created here instead of being left null, so code that adds items can
            // do so at once.
            FoundDevices = new ObservableCollection<FoundDevice>();
            PairedDevices = new ObservableCollection<PairedDevice>();

            // The control starts visible; this goes through the property, so it passes through
            // SetProperty like any later change.
            BluetoothControlVisible = true;
        }

        #endregion
        #region Properties

        public bool BluetoothControlVisible
        {
            get { return _bluetoothControlVisible; }
            set { SetProperty(ref _bluetoothControlVisible, value); }
        }

        public ObservableCollection<FoundDevice> FoundDevices
        {
            get { return _foundDevices; }
            set { SetProperty(ref _foundDevices, value); }
        }

        public ObservableCollection<PairedDevice> PairedDevices
        {
            get { return _pairedDevices; }
            set { SetProperty(ref _pairedDevices, value); }
        }

        /// <summary>
        /// The setter does not check that the value is an item of FoundDevices, and null is
        /// accepted.
        /// </summary>
        public FoundDevice SelectedFoundDevice
        {
            get { return _selectedFoundDevice; }
            set { SetProperty(ref _selectedFoundDevice, value); }
        }

        public PairedDevice SelectedPairedDevice
        {
            get { return _selectedPairedDevice; }
            set { SetProperty(ref _selectedPairedDevice, value); }
        }

        #endregion
    }

    /// <summary>
    /// Entry type for FoundDevices; Address and Name are plain strings with no format check.
    /// </summary>
    public class FoundDevice : Jalterex.WPF.Base.Model
    {
        #region Fields

        private string _address;
        private string _name;

        #endregion
        #region Properties

        public string Address
        {
            get { return _address; }
            set { SetProperty(ref _address, value); }
        }

        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        #endregion
    }

    /// <summary>
    /// Same shape as FoundDevice but a separate type, so a found device must be copied into a new
    /// PairedDevice to enter PairedDevices.
    /// </summary>
    public class PairedDevice : Jalterex.WPF.Base.Model
    {
        #region Fields

        private string _address;
        private string _name;

        #endregion
        #region Properties

        public string Address
        {
            get
            {
                return _address;
            }
            set
            {
                SetProperty(ref _address, value);
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                SetProperty(ref _name, value);
            }
        }

        #endregion

    }
}
