/*
 * Builds the device configuration menu from the current configuration. If the configuration cannot
 * be read, the error goes to the shared message box when one is set, and no items are produced.
 * Otherwise each feature's IsAvailableIn check decides whether it yields an item that pairs a
 * label with a newly created view model. Items come in a fixed order, starting with off-site
 * movement protection or a separator in its place. As an iterator, the method runs only when
 * enumerated, and each enumeration rereads the configuration and builds new view models.
 */
using System.Collections.Generic;
using FMB.Configurator.Bluetooth;
using FMB.Configurator.Bluetooth40;
using FMB.Configurator.DataAcquisition;
using FMB.Configurator.Generated;
using FMB.Configurator.Geofencing;
using FMB.Configurator.IButton;
using FMB.Configurator.IO;
using FMB.Configurator.Menu;
using FMB.Configurator.SecurityOffline;
using Jalterex.Functional;
using UI.Core;
using UI.Core.Config;
using UI.Core.Device;

namespace FMB.Configurator
{
    public sealed class MenuGenerator
    {
        private readonly CurrentDevice _currentDevice = ResourceLocator.Find<CurrentDevice>("CurrentDevice", false); 

        public IEnumerable<MenuItem> GenerateConfiguration()
        {
            Result<Configuration> configurationResult = ConfigurationProvider.Instance.GetCurrentConfiguration();
            // Match maps success to the configuration, and failure to null after reporting the
            // error, so the null check below is the failure path.
            Configuration configuration = configurationResult.Match(c => c, (e) =>
                                {
                                    string msg = Resources.Resources.Error + ": " + e;
                                    if (DeviceConfigMenuItem.MessageBox != null)
                                    {
                                        DeviceConfigMenuItem.MessageBox.AddErrorTextMessage(msg);
                                    }
                                    return null;
                                });
            if (configuration == null)
                yield break;
            {
                MenuItem osmp = new MenuItem(Resources.Resources.OffSiteMovementProtection);
                Result osmpResult = OfflineSecurityViewModel.IsAvailableIn(configuration);
                if (!osmpResult.IsFailure)
                {
                    // Three child pages share one view model type, told apart only by the numbers
                    // 1, 2 and 3 passed in.
                    OfflineSecurityViewModel osmpVm = new OfflineSecurityViewModel(1);
                    osmp.Child.Add(new DeviceConfigMenuItem(Resources.Resources.OffSiteSmsSend, osmpVm));
                    osmpVm = new OfflineSecurityViewModel(2);
                    osmp.Child.Add(new DeviceConfigMenuItem(Resources.Resources.OffSiteCelularSend, osmpVm));
                    osmpVm = new OfflineSecurityViewModel(3);
                    osmp.Child.Add(new DeviceConfigMenuItem(Resources.Resources.OffSiteGeofence, osmpVm));
                }

                // With no children, a Constants.Line item takes the group's place, so the first
                // item yielded is always the group or a separator.
                if (osmp.Child.Count != 0)
                    yield return osmp;
                else
                    yield return new MenuItem(Constants.Line);
            }
            {
                // Each braced block scopes its own result and view model, so names like received
                // can repeat in the next block.
                Result geofencing = GeofencingViewModel.IsAvailableIn(configuration);
                if (!geofencing.IsFailure)
                {
                    GeofencingViewModel geofencingvm = new GeofencingViewModel();
                    yield return new DeviceConfigMenuItem(Resources.Resources.Geofencing, geofencingvm);
                }
            }
            {
                Result received = IButtonViewModel.IsAvailableIn(configuration);
                if (!received.IsFailure)
                {
                    IButtonViewModel iButtonVm = new IButtonViewModel();
                    yield return new DeviceConfigMenuItem(Resources.Resources.iButton, iButtonVm);
                }
            }
            {
                Result received = BluetoothViewModel.IsAvailableIn(configuration);
                if (!received.IsFailure)
                {
                    BluetoothViewModel bluetoothVm = new BluetoothViewModel();
                    yield return new DeviceConfigMenuItem(Resources.Resources.Bluetooth, bluetoothVm);
                }
            }
            {
                Result received = Bluetooth40ViewModel.IsAvailableIn(configuration);
                if (!received.IsFailure)
                {
                    Bluetooth40ViewModel bluetooth40Vm = new Bluetooth40ViewModel();
                    yield return new DeviceConfigMenuItem(Resources.Resources.Bluetooth40, bluetooth40Vm);
                }
            }
            {
                Result received = IoViewModel.IsAvailableIn(configuration);
                if (!received.IsFailure)
                {
                    IoViewModel ioVm = new IoViewModel();
                    yield return new DeviceConfigMenuItem(Resources.Resources.IO, ioVm);
                }
            }
            {
                Result dataAcquisition = DataAcquisitionViewModel.IsAvailableIn(configuration);
                if (!dataAcquisition.IsFailure)
                {
                    var dataAcquisitionVm = new DataAcquisitionViewModel();
                    yield return new DeviceConfigMenuItem(Resources.Resources.AcquisitionInput, dataAcquisitionVm);
                }
            }
            {
                Result generateMenu = GeneratedViewModel.IsAvailableIn(configuration);
                if (!generateMenu.IsFailure)
                {
                    GeneratedViewModel dynamicMenu = new GeneratedViewModel();
                    yield return new DeviceConfigMenuItem(Resources.Resources.GeneratedMenu, dynamicMenu);
                }
            }
        }
    }
}
