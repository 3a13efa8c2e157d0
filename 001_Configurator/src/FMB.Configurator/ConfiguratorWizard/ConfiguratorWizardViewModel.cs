/*
 * Port change messages drive the device list. When a port is removed, its devices are dropped.
 * When a port is added, it is probed over Bluetooth or serial, and a device that answers is listed
 * with its matching shipped configuration, or none. Connecting opens the link through the shared
 * CommandExecutor and passes the keyword check when the device supports one. It then selects the
 * device's configuration, initializes the shared CurrentDevice online, loads internal statuses
 * when they are supported, and switches the configuration type to online last. Port messages reach
 * this view model only after RunTimeConstructor subscribes to them.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Jalterex.Functional;
using Jalterex.WPF.Base;
using SerialPortWrapper;
using SerialPortWrapper.Response;
using UI.Core;
using UI.Core.Communication;
using UI.Core.Communication.ConnectionManagers;
using UI.Core.Communication.Events;
using UI.Core.Communication.Interfaces;
using UI.Core.Config;
using UI.Core.Device;
using UI.Core.DiscoveringServices;
using UI.Core.EventMessenger;

namespace FMB.Configurator.ConfiguratorWizard
{
    /// <summary>
    /// The start page: the devices the discovering services announce (each asked for its identity before it is listed),
    /// connecting to one of them, and the shipped configurations to open offline.
    /// </summary>
    public class ConfiguratorWizardViewModel : ViewModel
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Shared with the status bar and the rest of the program through ResourceLocator; the
        /// connect and offline paths both initialize it.
        /// </summary>
        private readonly CurrentDevice _currentDevice = ResourceLocator.Find<CurrentDevice>(nameof(CurrentDevice));
        private readonly CommandExecutor _commandExecutor = ResourceLocator.Find<CommandExecutor>(nameof(CommandExecutor));
        private ConnectedDevice _selectedDevice;
        private ExistingConfigurationVersion _selectedConfiguration;

        public ObservableCollection<ConnectedDevice> Devices { get; } = new ObservableCollection<ConnectedDevice>();

        public ExistingConfigurationVersion[] Configurations => ConfigurationProvider.Instance.ExistingConfigurationVersions;

        public ConnectedDevice SelectedDevice
        {
            get { return _selectedDevice; }
            set { SetProperty(ref _selectedDevice, value); }
        }

        public ExistingConfigurationVersion SelectedConfiguration
        {
            get { return _selectedConfiguration; }
            set { SetProperty(ref _selectedConfiguration, value); }
        }

        public AsyncCommand ConnectAsyncCommand { get; private set; }

        public RelayCommand OpenOfflineCommand { get; private set; }

        public override void RunTimeConstructor()
        {
            // The command can run only while a device is selected, which is why
            // OnConnectAsyncCommand reads SelectedDevice without a null check.
            ConnectAsyncCommand = new AsyncCommand(OnConnectAsyncCommand, () => SelectedDevice != null);
            OpenOfflineCommand = new RelayCommand(OnOpenOfflineCommand);
            Messenger.Instance.Subscribe<PortChangedEventArgs>(GetType(), OnPortChanged);
        }

        private async void OnPortChanged(PortChangedEventArgs args)
        {
            if (args.State == PortState.Removed)
            {
                // ToList copies the matches before any removal, because removing from Devices
                // while the Where query still enumerates it would throw; every entry on that port
                // goes, and none is removed if none matches.
                foreach (ConnectedDevice removed in Devices.Where(device => device.Port == args.PortName).ToList())
                {
                    Devices.Remove(removed);
                }
                return;
            }

            // A new manager is built for each message: Bluetooth for BLUETOOTH ports, serial for
            // any other connection type.
            IConnectionManager manager = args.ConnectionType == ConnectionType.BLUETOOTH ? (IConnectionManager)new BlueToothManager() : new SerialPortManager();
            // The probe runs with CancellationToken.None, so nothing here can cancel it.
            Result<DeviceInfo> info = await manager.GetDeviceInfoFromPort(args.PortName, CancellationToken.None);
            if (info.IsFailure)
            {
                Log.InfoFormat("No device on {0}: {1}", args.PortName, info.Error);
                // The sender is answered either way: InvalidPortEventArgs when no device answers,
                // OkPortEventArgs once the device is listed.
                Messenger.Instance.Send(new InvalidPortEventArgs(args.PortName, args.ConnectionType));
                return;
            }

            // A device with no matching shipped configuration is still listed, with a null
            // configuration.
            Result<ExistingConfigurationVersion> version = ConfigurationProvider.Instance.FindConfiguration(info.Value.HwVersion, info.Value.FirmwareVersion, info.Value.SpecId);
            Devices.Add(ConnectedDevice.Create(args.PortName, args.ConnectionType, info.Value, version.IsSuccess ? version.Value : null));
            Messenger.Instance.Send(new OkPortEventArgs(args.PortName, args.ConnectionType));
        }

        private async Task OnConnectAsyncCommand(CancellationToken cancellationToken)
        {
            ConnectedDevice device = SelectedDevice;
            // An unsupported device is refused before any link is opened.
            if (!device.Supported)
            {
                Messenger.Instance.Send(MessageNotificationEventArgs.Failure($"{device.HwVersion} {device.FirmwareVersion} is not supported"));
                return;
            }

            Result connected = await _commandExecutor.OnConnectAsyncCommand(device.Port, device.ConnectionType, cancellationToken);
            // The keyword step runs only after a successful connect and only for devices that
            // support keywords.
            if (connected.IsSuccess && device.KeywordSupported)
            {
                connected = await EnterKeyword(device, cancellationToken);
                if (connected.IsFailure)
                {
                    // A failed keyword step closes the link just opened, so a refused keyword
                    // leaves no open connection; the failure is reported below.
                    await _commandExecutor.OnDisconnectAsyncCommand(cancellationToken);
                }
            }
            // This covers both a failed connect and a failed keyword step, and stops before any
            // configuration is selected.
            if (connected.IsFailure)
            {
                Messenger.Instance.Send(MessageNotificationEventArgs.Failure(connected.Error));
                return;
            }

            ConfigurationProvider.Instance.SelectConfiguration(device.ConfigurationIdentity);
            _currentDevice.InitializeOnline(device);
            // SupportStatuses is read from CurrentDevice only after InitializeOnline has been
            // given this device.
            if (_currentDevice.SupportStatuses)
            {
                Result<List<ResponseValue>> statuses = await _commandExecutor.OnGetInternalStatus(cancellationToken);
                if (statuses.IsSuccess)
                {
                    _currentDevice.UpdateStatusProtocol(statuses.Value, _commandExecutor);
                }
            }
            // Switching to online comes last; if the status read fails, it is skipped and does not
            // stop the switch.
            _currentDevice.SetConfigurationTypeOnline();
        }

        // A configuration that a keyword guards is read only after the keyword is entered: the user is asked for it, and it is kept with the device.
        private async Task<Result> EnterKeyword(ConnectedDevice device, CancellationToken cancellationToken)
        {
            // A failed status query is returned as is, and the caller then disconnects.
            Result<KeywordInfo> status = await _commandExecutor.GetKeywordStatus(cancellationToken);
            if (status.IsFailure)
            {
                return status;
            }
            // An unsecured device has its stored keyword cleared; a secured one keeps the stored
            // keyword until a new one is accepted.
            device.Keyword = status.Value.IsSecured ? device.Keyword : string.Empty;
            // No prompt is needed when the device is unsecured or already reports the session
            // authorized.
            if (!status.Value.IsSecured || status.Value.IsAuthorized)
            {
                return Result.Ok();
            }

            // This bridges the message callbacks to the await below: entering a keyword completes
            // it with the text, and cancelling completes it with null. TrySetResult ignores any
            // later answer.
            var asked = new TaskCompletionSource<string>();
            Messenger.Instance.Send(CallbackNotificationEventArgs.Keyword($"The configuration of {device.HwVersion} is protected by a keyword", keyword => asked.TrySetResult(keyword), () => asked.TrySetResult(null)));
            // The wait does not use the cancellation token, so it lasts until the user answers the
            // prompt.
            string entered = await asked.Task;
            if (entered == null)
            {
                return Result.Fail("Keyword not entered");
            }
            Result<KeywordInfo> result = await _commandExecutor.EnterKeyword(entered, cancellationToken);
            // A failed exchange and a rejected keyword both give the same "Wrong keyword" failure.
            if (result.IsFailure || !result.Value.ResultSuccess)
            {
                return Result.Fail("Wrong keyword");
            }
            // The keyword is stored only once the device has accepted it.
            device.Keyword = entered;
            return Result.Ok();
        }

        private void OnOpenOfflineCommand()
        {
            ExistingConfigurationVersion version = SelectedConfiguration;
            // With no configuration selected, the command does nothing and sends no message.
            if (version == null)
            {
                return;
            }

            ConfigurationProvider.Instance.SelectConfiguration(version.Identity);
            _currentDevice.InitializeOffline(version);
            // As in the online path, the configuration type is switched last, after selection and
            // initialization.
            _currentDevice.SetConfigurationTypeOffline();
        }
    }
}
