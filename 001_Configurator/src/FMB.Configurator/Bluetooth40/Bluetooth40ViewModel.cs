/*
 * Drives the BLE panel: it scans for devices, reads a chosen device's services and
 * characteristics, and copies the selected address, service and characteristic into configuration
 * controls. RunTimeConstructor resolves the device and command executor and creates the commands.
 * CreateControls then builds Model.Controls and the connection context menu from the same UI
 * control tree, and the copy command needs both. Both async commands set the shared _discovering
 * flag, which both can-execute checks read, and each resets it in finally.
 */
using Jalterex.WPF.Base;

namespace FMB.Configurator.Bluetooth40
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;
    using Microsoft.Runtime.CompilerServices;
    using Models;
    using SerialPortWrapper.Response;
    using Jalterex.Functional;
    using Jalterex.WPF.Base.Utils;
    using UI.Core;
    using UI.Core.Config;
    using UI.Core.Device;
    using UI.Core.Factory;
    using UI.Core.Factory.Controls;
    using UI.Core.Helpers.Types;
    using UI.Core.Interfaces;
    using Jalterex.Wpf.Localization;

    [DynamicContent(typeof(Bluetooth40View))]
    public class Bluetooth40ViewModel : ConfigurableViewModelAbstract<Bluetooth40Configuration, Bluetooth40Model>
    {
        private IBluetoothDiscoverable _commandExecutor;
        private CurrentDevice _currentDevice;

        /// <summary>
        /// True while a scan or service query runs; both command can-execute predicates return
        /// false while it is set.
        /// </summary>
        private bool _discovering;
        private ObservableCollection<Bluetooth40ContextMenu> _contextMenu;

        public sealed override Bluetooth40Model Model { get; set; }

        public ObservableCollection<Bluetooth40ContextMenu> ContextMenu
        {
            get => _contextMenu;
            set => SetProperty(ref _contextMenu, value);
        }

        public override void RunTimeConstructor()
        {
            _currentDevice = ResourceLocator.Find<CurrentDevice>(nameof(CurrentDevice));
            _commandExecutor = ResourceLocator.Find<CommandExecutor>(nameof(CommandExecutor));
            Model = new Bluetooth40Model();

            ScanAsyncCommand = new AsyncCommand(OnScanAsyncCommand, () => !_discovering);
            GetServicesAsyncCommand = new AsyncCommand(
            OnGetServicesAsyncCommand,
            () => !_discovering && Model.SelectedFoundBleDevice != null);

            CopyValuesToConnectionCommand = new RelayCommand<Bluetooth40ContextSubMenu>(OnCopyValuesToConnectionCommand);
            CopyToClipboard = new RelayCommand<string>(OnCopyToClipboard);

            ContextMenu = new ObservableCollection<Bluetooth40ContextMenu>();
        }

        /// <summary>
        /// Unlike RunTimeConstructor, this creates no commands and no ContextMenu, so those stay
        /// null. The device is set to cable-connected with protocol version 0.12.
        /// </summary>
        public override void DesignTimeConstructor()
        {
            _currentDevice = ResourceLocator.Find<CurrentDevice>(nameof(CurrentDevice), true);
            _commandExecutor = ResourceLocator.Find<CommandExecutor>(nameof(CommandExecutor), true);

            Model = new Bluetooth40Model();

            _currentDevice.Connected = true;
            _currentDevice.ConnectionType = SerialPortWrapper.ConnectionType.Cable;

            _currentDevice.ProtocolVersion = new Version(major: 0, minor: 12);
        }

        public override void OnChangedInit()
        {
            // The panel is shown only when a device is connected and reports the BleScanEnabled
            // feature flag.
            Model.BluetoothControlVisible = _currentDevice.Connected && _currentDevice.StatusProtocolFeatures
            .HasFlag(UI.Core.Conventions.StatusProtocolFeatures.BleScanEnabled);
        }

        public Result CreateControls(Bluetooth40Configuration configuration)
        {
            // The controls must exist before the copy command runs, because that command finds its
            // target controls in Model.Controls by parameter ID.
            Model.Controls = Generators.GenerateControls(configuration.UiControls);
            ContextMenu = UpdateContextMenu(configuration.UiControls);            
            return Result.Ok();
        }

        /// <summary>
        /// A control with Connection &gt; 0 and neither Service nor Characteristic names that
        /// connection's address parameter. Only the first such control per connection number is
        /// kept, visiting each control and then its nested children in order. For example,
        /// {Connection 1, ParameterId 100} followed by a nested {Connection 1, ParameterId 105}
        /// gives one entry with AddressId 100.
        /// </summary>
        private ObservableCollection<Bluetooth40ContextMenu> UpdateContextMenu(System.Collections.Generic.ICollection<UiControl> uiControls)
        {
            var result = new ObservableCollection<Bluetooth40ContextMenu>();
            foreach (var uiControl in uiControls)
            {
                if (uiControl.Connection > 0 
                    && string.IsNullOrEmpty(uiControl.Service) 
                    && string.IsNullOrEmpty(uiControl.Characteristic)
                    && result.FirstOrDefault(x => x.ConnectionId == uiControl.Connection) == null)
                {
                    result.Add(new Bluetooth40ContextMenu
                    {
                        ConnectionId = uiControl.Connection,
                        AddressId = uiControl.ParameterId
                    });
                }

                if (uiControl.NestedControls.Count > 0)
                {
                    var values = UpdateContextMenu(uiControl.NestedControls);
                    // Entries from nested levels are merged only for connection numbers not yet
                    // present; their SubMenus are rebuilt below over this level's controls.
                    foreach (var value in values.Where(item => result.FirstOrDefault(x => x.ConnectionId == item.ConnectionId) == null))
                    {
                        result.Add(value);
                    }
                }
            }

            foreach (var item in result)
            {
                // Sub-entries are searched over the whole subtree passed in here, so an entry can
                // gather service and characteristic controls from anywhere below this level.
                item.SubMenus = UpdateContextSubMenu(item, uiControls);
            }

            return result;
        }

        /// <summary>
        /// Groups one connection's service and characteristic controls by label. Example:
        /// {Connection 2, Service "x", ParameterId 201} and {Connection 2, Characteristic "x",
        /// ParameterId 202} give one sub-entry with ServiceId 201 and CharacteristicId 202. An ID
        /// of 0 means that side is missing.
        /// </summary>
        private ObservableCollection<Bluetooth40ContextSubMenu> UpdateContextSubMenu(Bluetooth40ContextMenu bluetooth40ContextMenu, System.Collections.Generic.IEnumerable<UiControl> uiControls)
        {
            var result = new ObservableCollection<Bluetooth40ContextSubMenu>();
            foreach (var uiControl in uiControls)
            {
                if (uiControl.Connection == bluetooth40ContextMenu.ConnectionId)
                {
                    if (!string.IsNullOrEmpty(uiControl.Service) || !string.IsNullOrEmpty(uiControl.Characteristic))
                    {
                        var sub = result.FirstOrDefault(x => string.Equals(x.ConnectionType, uiControl.Service) || string.Equals(x.ConnectionType, uiControl.Characteristic));
                        if (sub == null)
                        {
                            sub = new Bluetooth40ContextSubMenu();
                            result.Add(sub);
                        }

                        // When a control has both texts, Service is used and Characteristic is
                        // ignored. A later control with the same label overwrites the earlier ID.
                        if (!string.IsNullOrEmpty(uiControl.Service))
                        {
                            sub.ConnectionType = uiControl.Service;
                            sub.ServiceId = uiControl.ParameterId;
                        }
                        else if (!string.IsNullOrEmpty(uiControl.Characteristic))
                        {
                            sub.ConnectionType = uiControl.Characteristic;
                            sub.CharacteristicId = uiControl.ParameterId;
                        }
                    }
                }

                if (uiControl.NestedControls.Count > 0)
                {
                    var values = UpdateContextSubMenu(bluetooth40ContextMenu, uiControl.NestedControls);
                    foreach (var item in values)
                    {
                        // Nested results are merged by label. A match takes the nested
                        // CharacteristicId if it already has a ServiceId, or the nested ServiceId
                        // if it already has a CharacteristicId; otherwise it stays as is.
                        var sub = result.FirstOrDefault(x => string.Equals(x.ConnectionType, item.ConnectionType));
                        if (sub == null)
                        {
                            result.Add(item);
                        }
                        else
                        {
                            if (sub.ServiceId > 0 && item.CharacteristicId > 0)
                            {
                                sub.CharacteristicId = item.CharacteristicId;
                            }
                            else if (sub.CharacteristicId > 0 && item.ServiceId > 0)
                            {
                                sub.ServiceId = item.ServiceId;
                            }
                        }
                    }
                }
            }

            return result;
        }

        public RelayCommand<Bluetooth40ContextSubMenu> CopyValuesToConnectionCommand { get; set; }
        private void OnCopyValuesToConnectionCommand(Bluetooth40ContextSubMenu sub)
        {
            // The owning connection entry supplies the address control ID. Nothing is written
            // unless a device, one of its services and one of that service's characteristics are
            // selected.
            var bluetooth40ContextMenu = ContextMenu.FirstOrDefault(x => x.SubMenus.Contains(sub));

            if (bluetooth40ContextMenu == null || Model.SelectedFoundBleDevice?.SelectedBleService?.SelectedBleCharacteristic == null)
            {
                return;
            }

            // Each of the three writes is skipped when FindControl returns null for that parameter
            // ID.
            Model.Controls.FindControl(bluetooth40ContextMenu.AddressId)?.UpdateValue(Model.SelectedFoundBleDevice.Address);
            Model.Controls.FindControl(sub.ServiceId)?.UpdateValue(Model.SelectedFoundBleDevice.SelectedBleService.PrimaryService);
            Model.Controls.FindControl(sub.CharacteristicId)?.UpdateValue(Model.SelectedFoundBleDevice.SelectedBleService.SelectedBleCharacteristic.Characteristic);
        }

        public RelayCommand<string> CopyToClipboard { get; set; }
        private void OnCopyToClipboard(string item)
        {
            try
            {
                // Clipboard.SetText throws for a null string or when the clipboard cannot be
                // opened; those failures are swallowed.
                Clipboard.SetText(item);
            }
            catch (Exception)
            {
                // ignore
            }
        }

        public AsyncCommand ScanAsyncCommand { get; private set; }
                
        private async Task OnScanAsyncCommand(CancellationToken cancellationToken)
        {
            _discovering = true;
            // The list is cleared before the request, so a failed or cancelled scan leaves it
            // empty.
            Model.FoundBleDevices.Clear();
            try
            {
                var devicesResult = await _commandExecutor.DiscoverBleDevices(cancellationToken);

                if (devicesResult.IsFailure)
                {
                    return;
                }

                var deviceList = devicesResult.Value;

                // The reply is a flat list of triples: address bytes, signal strength and name.
                // Integer division drops an incomplete tail, so 7 entries give 2 devices.
                for (var i = 0; i < deviceList.Count / 3; i++)
                {
                    Model.FoundBleDevices.Add(
                        new FoundBleDevice(
                            addressBytes: (byte[])deviceList[i * 3].Value,
                            signalStrength: (int)TypeConverter.Convert(typeof(int), deviceList[i * 3 + 1].Value.ToString()),
                            name: deviceList[i * 3 + 2].Value.ToString()));
                }
            }
            finally
            {
                // The flag is reset even when the request throws or a cast fails, so the
                // can-execute checks stop blocking.
                _discovering = false;
            }
        }

        public AsyncCommand GetServicesAsyncCommand { get; private set; }
        private async Task OnGetServicesAsyncCommand(CancellationToken cancellationToken)
        {
            _discovering = true;
            // The can-execute check requires SelectedFoundBleDevice. Its old services are removed
            // before the request is sent.
            Model.SelectedFoundBleDevice.BleServices.Clear();
            try
            {
                var servicesResult = await _commandExecutor.GetBleServices(Model.SelectedFoundBleDevice.AddressBytes, cancellationToken);

                if (servicesResult.IsFailure)
                {
                    return;
                }

                BleService service = null;
                BleCharacteristic characteristic = null;

                // Entries are read in order: key 4 opens a service, 6 opens a characteristic, 7
                // gives the current characteristic's property byte, and any other key is ignored.
                // Pending items are added only when the next one starts. For example, keys
                // 4,6,7,6,4,6 give two services: the first has two characteristics, the first of
                // which has a property, and the second has one.
                for (var i = 0; i < servicesResult.Value.Count; i++)
                {
                    switch ((ushort)servicesResult.Value[i].Key)
                    {
                        case 4:
                            {
                                // A characteristic read before any service is discarded, because
                                // there is no service to hold it.
                                if (characteristic != null && service != null)
                                {
                                    service.Characteristics.Add(characteristic);
                                }

                                // Cleared so that a property entry right after a service header
                                // cannot land on the previous service's last characteristic.
                                characteristic = null;

                                if (service != null)
                                {
                                    Model.SelectedFoundBleDevice.BleServices.Add(service);
                                }

                                service = new BleService((byte[])servicesResult.Value[i].Value);
                                break;
                            }
                        case 6:
                            {
                                if (characteristic != null && service != null)
                                {
                                    service.Characteristics.Add(characteristic);
                                }
                                
                                characteristic = new BleCharacteristic((byte[])servicesResult.Value[i].Value);
                                break;
                            }
                        case 7:
                            if (characteristic != null)
                            {
                                characteristic.Property = (byte)servicesResult.Value[i].Value;
                            }
                            break;
                    }
                }

                // The loop adds items only when the next one starts, so the last characteristic
                // and service are added here.
                if (characteristic != null && service != null)
                {
                    service.Characteristics.Add(characteristic);
                }

                if (service != null)
                {
                    Model.SelectedFoundBleDevice.BleServices.Add(service);
                }
            }
            finally
            {
                _discovering = false;
            }
        }
    }
}
