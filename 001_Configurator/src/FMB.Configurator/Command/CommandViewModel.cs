using FMB.Configurator.Events;
using FMB.Configurator.Utils;
using FMB.Portation;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Jalterex.Functional;
using Jalterex.WPF.Base;
using UI.Core;
using UI.Core.Communication;
using UI.Core.Communication.Events;
using UI.Core.Config;
using UI.Core.Conventions;
using UI.Core.Data.Events;
using UI.Core.Device;
using UI.Core.Factory;
using UI.Core.Helpers.Extensions;
using FMB.Configurator.Properties;
using log4net;
using UI.Core.EventMessenger;
using SerialPortWrapper.Response;

namespace FMB.Configurator.Command
{
    /// <summary>
    /// Handles the command bar: device read and store, file import and export, reset, firmware,
    /// records and reboot. Results reach the user through Messenger notifications rather than
    /// exceptions.
    /// </summary>
    public class CommandViewModel : ViewModel
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly CurrentDevice _currentDevice;
        private readonly ICommunication _commandExecutor;
        private CommandModel _commandModel;
        private bool _areParametersLoaded;

        /// <summary>
        /// Starting with empty handlers lets the events be raised without a null check.
        /// </summary>
        public event FirmwareUpdateEventHandler OnFirmwareUpdate = (sender, args) => { };
        public event EventHandler<RebootEventArgs> OnReboot = (sender, args) => { };
        public IAsyncCommand ReadConfigurationAsyncCommand { get; private set; }
        public IAsyncCommand StoreConfigurationAsyncCommand { get; private set; }
        public IAsyncCommand ReadConfigurationFromFileAsyncCommand { get; private set; }
        public IAsyncCommand StoreConfigurationToFileAsyncCommand { get; private set; }
        public IAsyncCommand ResetToDefaultAsyncCommand { get; private set; }
        public IAsyncCommand UpdateFirmwareAsyncCommand { get; private set; }
        public IAsyncCommand ReadRecordsToFileAsyncCommand { get; private set; }
        public IAsyncCommand RebootDeviceAsyncCommand { get; private set; }

        public CommandModel CommandModel
        {
            get => _commandModel;
            set => SetProperty(ref _commandModel, value);
        }

        public bool AreParametersLoaded
        {
            get => _areParametersLoaded;
            set => SetProperty(ref _areParametersLoaded, value);
        }

        public CommandViewModel()
        {
            _currentDevice = ResourceLocator.Find<CurrentDevice>("CurrentDevice");
            _commandExecutor = ResourceLocator.Find<CommandExecutor>("CommandExecutor");

            CommandModel = new CommandModel();

            ReadConfigurationAsyncCommand = new AsyncCommand(OnReadConfigurationAsyncCommand);
            StoreConfigurationAsyncCommand = new AsyncCommand(OnStoreConfigurationAsyncCommand);
            ReadConfigurationFromFileAsyncCommand = new AsyncCommand(OnReadConfigurationFromFileAsyncCommand);
            StoreConfigurationToFileAsyncCommand = new AsyncCommand(OnStoreConfigurationToFileAsyncCommand);
            ResetToDefaultAsyncCommand = new AsyncCommand(OnResetToDefaultAsyncCommand);
            UpdateFirmwareAsyncCommand = new AsyncCommand(OnUpdateFirmwareAsyncCommand);
            ReadRecordsToFileAsyncCommand = new AsyncCommand(OnReadRecordsToFileAsyncCommand);
            RebootDeviceAsyncCommand = new AsyncCommand(OnRebootDeviceAsyncCommand);

            _currentDevice.PropertyChanged += CurrentDevice_PropertyChanged;
        }

        private void CurrentDevice_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a ConfigurationType change affects which commands are offered.
            if (!string.Equals(e.PropertyName, nameof(_currentDevice.ConfigurationType), StringComparison.Ordinal))
            {
                return;
            }

            switch (_currentDevice.ConfigurationType)
            {
                case ConfigurationType.NotSet:
                    CommandModel.ShowDeviceCommands = false;
                    CommandModel.ShowFileCommands = false;
                    break;
                case ConfigurationType.Offline:
                    // Offline marks parameters as loaded at once, because no device read follows.
                    _currentDevice.AreParametesLoaded = true;
                    CommandModel.ShowDeviceCommands = false;
                    CommandModel.ShowFileCommands = true;
                    break;
                // ConfigurationType.Online or default
                default:
                    CommandModel.ShowDeviceCommands = true;
                    CommandModel.ShowFileCommands = true;
                    break;
            }
        }

        /// <summary>
        /// Loads the defaults file only when the reload type is File. The file load is not awaited,
        /// so its prompts and loading finish after this method returns.
        /// </summary>
        public void LoadOfflineDefaultValues()
        {
            ConfigurationProvider.Instance.Provide().OnSuccess(configuration =>
            {
                var reloadType = SettingsHelper.GetReloadType(configuration.Version, configuration.HwVersion, configuration.SpecId);
                if (reloadType != ReloadType.File)
                {
                    return;
                }

                var reloadFile = SettingsHelper.GetReloadFileName(configuration.Version, configuration.HwVersion, configuration.SpecId);
                // The default token means the prompts in this load cannot be cancelled.
                OnReadConfigurationFromFileInternal(reloadFile, default(CancellationToken));
            });
        }

        public async Task LoadOnlineDefaultValues()
        {
            await ConfigurationProvider.Instance.Provide().OnSuccess(ConditionalyLoadOnOnlineConfiguration);
        }

        private async Task OnReadConfigurationAsyncCommand(CancellationToken token)
        {
            // Only a successful read updates the vault. The device flag is set even when the vault
            // update fails, while AreParametersLoaded is set only on success.
            await _commandExecutor.OnReadConfigurationAsyncCommand(token)
                .Conditional(readResult => readResult.IsSuccess,
                    readResult => readResult.OnSuccess(parameters => PropertyVault.Default.UpdatePropertyVaultWithNewValues(parameters))
                        .OnSuccess(() =>
                        {
                            _currentDevice.AreParametesLoaded = true;
                            AreParametersLoaded = true;
                            Messenger.Instance.Send(MessageNotificationEventArgs.Success("Parameters loaded"));
                        })
                        .OnFailure(result =>
                        {
                            _currentDevice.AreParametesLoaded = true;
                            Log.ErrorFormat("Failed to load parameters : {0}", result.Error);
                            Messenger.Instance.Send(MessageNotificationEventArgs.Failure("Failed to load parameters"));
                        }),
                    readResult =>
                    {
                        Messenger.Instance.Send(MessageNotificationEventArgs.Failure($"Failed to read parameters. {readResult.Error}"));
                        return TaskEx.FromResult(Result.Fail(readResult.Error));
                    });
        }

        public async Task OnStoreConfigurationAsyncCommand(CancellationToken token)
        {
            // Validation errors stop the store before anything is sent.
            if (CurrentViewModelHasErrors())
            {
                return;
            }

            // Only changed entries are sent, and an empty change set ends with "Nothing to save".
            // The vault is updated only after the device accepts the store.
            await PropertyVault.Default.ResolveChanges()
                .Ensure(propertyEntries => propertyEntries.Count > 0, "No changes found", () => Messenger.Instance.Send(MessageNotificationEventArgs.Info("Nothing to save")))
                .OnSuccess(propertyEntries =>
                    _commandExecutor.OnStoreConfigurationAsyncCommand(propertyEntries, token)
                        .OnSuccess(() => { PropertyVault.Default.UpdateVault(propertyEntries); })
                        .OnSuccess(() => Messenger.Instance.Send(MessageNotificationEventArgs.Success("Parameters saved")))
                        .OnFailure(result =>
                        {
                            // The error is cut to 100 characters with "..." added. For example, a
                            // 250-character error shows its first 100 characters.
                            Messenger.Instance.Send(MessageNotificationEventArgs.Failure($"Failed to save configuration : {(result.Error.Length > 100 ? result.Error.Substring(0, 100) : result.Error)} {(result.Error.Length > 100 ? "..." : string.Empty)}"));
                        })
                        );
        }

        private async Task OnResetToDefaultAsyncCommand(CancellationToken token)
        {
            // The reset runs only after Yes. The configuration is read again only after a
            // successful reset, so the shown values match the device. This method returns as soon
            // as the prompt is posted.
            Messenger.Instance.Send(CallbackNotificationEventArgs.YesNo("Do you really want to reset all settings to default?", "Reset to default",
                async _ => await _commandExecutor.OnResetToDefaultAsyncCommand(token)
                    .OnSuccess(() => Messenger.Instance.Send(MessageNotificationEventArgs.Success("Reset succeded")))
                    .OnFailure(result => Messenger.Instance.Send(MessageNotificationEventArgs.Failure("Reset failed")))
                    .OnSuccess(async () => await OnReadConfigurationAsyncCommand(token)),
                () => { }));
        }

        private async Task OnReadConfigurationFromFileAsyncCommand(CancellationToken cancellationToken)
        {
            // Falls back to the application folder when the remembered folder is unset or gone.
            var previousLocation = Settings.Default.SavedConfigLastUsedDir;
            if (string.IsNullOrEmpty(previousLocation) || !Directory.Exists(previousLocation))
            {
                previousLocation = AppDomain.CurrentDomain.BaseDirectory;
            }

            var dialog = OpenFileDialogAdapter.Create(previousLocation, "TCP (*.cfg)|*.cfg|Configuration (*.config)|*.config");

            await (dialog.ShowDialog() == true ?
                OnSuccess(dialog, cancellationToken) :
                OnCancel());

            Task OnSuccess(OpenFileDialogAdapter dialogAdapter, CancellationToken cancellation)
            {
                var path = Path.GetDirectoryName(dialogAdapter.FileName);

                if (!string.IsNullOrEmpty(path))
                {
                    // Remembers the folder for the next dialog.
                    Settings.Default.SavedConfigLastUsedDir = path;
                    Settings.Default.Save();
                }

                return OnReadConfigurationFromFileInternal(dialogAdapter.FileName, cancellation);
            }

            Task OnCancel()
            {
                return TaskEx.FromResult(0);
            }
        }

        /// <summary>
        /// Checks run in order: file exists, configuration present, parse, spec id, version,
        /// hardware, keyword. Values are applied only at the end, so any early return leaves the
        /// vault untouched.
        /// </summary>
        private async Task OnReadConfigurationFromFileInternal(string filePath, CancellationToken cancellationToken)
        {
            var reloadFileProceed = false;
            var reloadFileGoBack = false;
            var hardwareFileProceed = false;
            var hardwareFileGoBack = false;
            var keywordFileProceed = false;
            var keywordFileGoBack = false;

            if (!File.Exists(filePath))
            {
                Messenger.Instance.Send(MessageNotificationEventArgs.Failure("File do not exist"));
                return;
            }

            var configurationResult = ConfigurationProvider.Instance.Provide();
            if (configurationResult.IsFailure)
            {
                Messenger.Instance.Send(MessageNotificationEventArgs.Failure("Configuration not loaded"));
                return;
            }

            // The extension is the text after the last dot. Only an exact, case-sensitive "config"
            // uses the XML reader, and everything else, including a path with no dot, uses the
            // semicolon reader.
            var fileExtension = filePath.Substring(filePath.LastIndexOf('.') + 1);

            var deserializeResult = string.Equals(fileExtension, "config", StringComparison.Ordinal)
                ? FileStore.Instance.XmlDeserialize<ConfigurationPortation>(filePath)
                : FileStore.Instance.SemiColonSeparatedDeserialize(filePath);

            if (deserializeResult.IsFailure)
            {
                Messenger.Instance.Send(MessageNotificationEventArgs.Failure("Failed to load"));
                return;
            }


            // Spec ids are compared only when either one is above 1. For example, file 1 against
            // device 0 passes, while file 2 against device 3 is rejected.
            if (deserializeResult.Value.SpecId > 1 || configurationResult.Value.SpecId > 1)
            {
                if (configurationResult.Value.SpecId != deserializeResult.Value.SpecId)
                {
                    Messenger.Instance.Send(MessageNotificationEventArgs.Failure("Incompatible configuration"));
                    return;
                }
            }

            // A file version newer than the current configuration needs confirmation. Equal or
            // older versions pass silently.
            if (!deserializeResult.Value.Version.IsLowerOrEqualThan(configurationResult.Value.Version))
            {
                Messenger.Instance.Send(
                    CallbackNotificationEventArgs.YesNo(
                        "Configuration version do not match current configuration. Some parameters might not be loaded. Continue ?",
                        "Configuration mismatch",
                        _ => { reloadFileProceed = true; },
                        () => { reloadFileGoBack = true; }
                    ));

                // Polls every 100 ms for the answer. No returns without applying anything, and
                // cancelling the token throws out of the delay.
                while (!reloadFileProceed)
                {
                    await TaskEx.Delay(100, cancellationToken);

                    if (reloadFileGoBack)
                    {
                        return;
                    }
                }
            }

            if (!string.Equals(deserializeResult.Value.HwVersion, configurationResult.Value.HwVersion, StringComparison.Ordinal))
            {
                Messenger.Instance.Send(
                    CallbackNotificationEventArgs.YesNo(
                        "Configuration hardware version do not match current configuration. Some parameters might not be loaded. Continue ?",
                        "Hardware mismatch",
                        _ => { hardwareFileProceed = true; },
                        () => { hardwareFileGoBack = true; }
                    ));

                while (!hardwareFileProceed)
                {
                    await TaskEx.Delay(100, cancellationToken);

                    if (hardwareFileGoBack)
                    {
                        return;
                    }
                }
            }

            // The keyword prompt appears only when the configuration defines a keyword parameter
            // and the file value is non-empty. The device must also be initialized and hold a
            // different keyword.
            if (configurationResult.Value.Keyword != null)
            {
                var deviceKeywordPortationItem =
                    deserializeResult.Value.ConfigurationPortationItems.FirstOrDefault(x => x.Id == configurationResult.Value.Keyword.ParameterId);

                if (deviceKeywordPortationItem != null
                    && !string.IsNullOrEmpty(deviceKeywordPortationItem.Value)
                    && _currentDevice.Initialized
                    && !string.Equals(_currentDevice.Keyword, deviceKeywordPortationItem.Value, StringComparison.Ordinal))
                {
                    Messenger.Instance.Send(
                        CallbackNotificationEventArgs.YesNo(
                            $"Configuration keyword does not match current keyword set on device.\nDo want to set new keyword \"{deviceKeywordPortationItem.Value}\" ?",
                            "Keyword mismatch",
                            _ => { keywordFileProceed = true; },
                            () => { keywordFileGoBack = true; }
                        ));

                    while (!keywordFileProceed)
                    {
                        await TaskEx.Delay(100, cancellationToken);

                        if (keywordFileGoBack)
                        {
                            // Break, not return: declining the new keyword still loads the rest of
                            // the file.
                            break;
                        }
                    }

                    if (keywordFileProceed)
                    {
                        // With no keyword on the device, SetKeyword gets the new value as both
                        // arguments. Otherwise the current keyword is passed to ChangeKeyword.
                        if (string.IsNullOrEmpty(_currentDevice.Keyword))
                        {
                            await ((ISecurity)_commandExecutor).SetKeyword(deviceKeywordPortationItem.Value, deviceKeywordPortationItem.Value, cancellationToken)
                                .OnSuccess(info => KeepKeyword(info, deviceKeywordPortationItem.Value));
                        }
                        else
                        {
                            await ((ISecurity)_commandExecutor).ChangeKeyword(_currentDevice.Keyword, deviceKeywordPortationItem.Value, cancellationToken)
                                .OnSuccess(info => KeepKeyword(info, deviceKeywordPortationItem.Value));
                        }
                    }
                }
            }

            // Values are applied whether or not the keyword change succeeded.
            PropertyVault.Default.SetProperties(deserializeResult.Value);
        }

        // The keyword the device took is the one the next file load compares with.
        private void KeepKeyword(KeywordInfo info, string keyword)
        {
            if (info.ResultSuccess)
            {
                _currentDevice.Keyword = keyword;
            }
        }

        private async Task OnStoreConfigurationToFileAsyncCommand(CancellationToken cancellationToken)
        {
            if (CurrentViewModelHasErrors())
            {
                return;
            }

            var previousLocation = Settings.Default.SavedConfigLastUsedDir;

            if (string.IsNullOrEmpty(previousLocation) || !Directory.Exists(previousLocation))
            {
                previousLocation = AppDomain.CurrentDomain.BaseDirectory;
            }

            var saveFileDialog = new SaveFileDialog
            {
                InitialDirectory = previousLocation,
                Filter = "TCP (*.cfg)|*.cfg"
            };

            var showDialog = saveFileDialog.ShowDialog();
            // A null dialog result counts as cancel.
            if (!showDialog.HasValue || !showDialog.Value)
            {
                return;
            }

            var path = Path.GetDirectoryName(saveFileDialog.FileName);

            if (!string.IsNullOrEmpty(path))
            {
                Settings.Default.SavedConfigLastUsedDir = path;
                Settings.Default.Save();
            }

            // The executor writes the file. Only a failure is reported.
            var saveResult = await _commandExecutor.OnStoreConfigurationToFileAsyncCommand(saveFileDialog.FileName, cancellationToken);

            if (saveResult.IsFailure)
            {
                Messenger.Instance.Send(MessageNotificationEventArgs.Failure("Failed tosave configuration"));                
            }
        }

        private async Task OnUpdateFirmwareAsyncCommand(CancellationToken token)
        {
            var previousLocation = Settings.Default.FirmwareLastUsedDir;
            if (string.IsNullOrEmpty(previousLocation) || !Directory.Exists(previousLocation))
            {
                previousLocation = AppDomain.CurrentDomain.BaseDirectory;
            }

            var dialog = OpenFileDialogAdapter.Create(previousLocation, "Firmware (*.e.XIM*)|*.e.XIM*");

            var showDialog = dialog.ShowDialog();
            if (!showDialog.HasValue || !showDialog.Value)
            {
                return;
            }

            var path = Path.GetDirectoryName(dialog.FileName);

            if (!string.IsNullOrEmpty(path))
            {
                Settings.Default.FirmwareLastUsedDir = path;
                Settings.Default.Save();
            }

            // This method only picks the file. The update itself is left to OnFirmwareUpdate
            // subscribers and runs only after Yes.
            Messenger.Instance.Send(CallbackNotificationEventArgs.YesNo("Do you really want to update firmware?", "Firmware update", arg => {OnFirmwareUpdate(this, new FirmwareUpdateEventArgs(dialog.FileName));}, () => { }));
        }

        private async Task OnReadRecordsToFileAsyncCommand(CancellationToken token)
        {
            var saveFileDialog = new SaveFileDialog
            {
                Title = "Save records to file",
                Filter = "Records file (*.bin)|*.bin",
            };

            var showDialog = saveFileDialog.ShowDialog();

            if (!showDialog.HasValue || !showDialog.Value) { return; }

            // The executor's error text is shown as it is.
            var saveResult = await _commandExecutor.OnReadRecordsAsyncCommand(new FileInfo(saveFileDialog.FileName), token);

            if (saveResult.IsSuccess)
            {
                Messenger.Instance.Send(MessageNotificationEventArgs.Success("Records read successfully."));
            }
            else
            {
                Messenger.Instance.Send(MessageNotificationEventArgs.Failure(saveResult.Error));
            }
        }

        private async Task<int> OnRebootDeviceAsyncCommand(CancellationToken cancellationToken)
        {
            // Returns at once. The reboot starts only after Yes, through OnReboot subscribers.
            Messenger.Instance.Send(CallbackNotificationEventArgs.YesNo("Are you sure you want to reboot device now?", "Reboot device", RebootRequested, EmptyAction));
            return await TaskEx.FromResult(0);
        }

        public void CleanPropertyVault()
        {
            PropertyVault.Default.Clear();
        }

        private bool CurrentViewModelHasErrors()
        {
            var viewModelLocator = ResourceLocator.Find<ViewModelLocator>("ViewModelLocator");
            // A missing locator also counts as having errors, so the action is blocked with the
            // same message.
            if (viewModelLocator != null && !viewModelLocator.CurrentViewModel.HasErrors)
            {
                return false;
            }

            Messenger.Instance.Send(MessageNotificationEventArgs.Failure("Invalid values are set"));
            return true;
        }

        private async Task ConditionalyLoadOnOnlineConfiguration(Configuration configuration)
        {
            var reloadType = SettingsHelper.GetReloadType(configuration.Version, configuration.HwVersion, configuration.SpecId);

            // Reload types other than File and Device do nothing.
            switch (reloadType)
            {
                case ReloadType.File:
                    var reloadFile = SettingsHelper.GetReloadFileName(configuration.Version, configuration.HwVersion, configuration.SpecId);
                    await OnReadConfigurationFromFileInternal(reloadFile, default(CancellationToken));
                    // Set after the file load even when the load returned early.
                    _currentDevice.AreParametesLoaded = true;
                    break;
                case ReloadType.Device:
                    await OnReadConfigurationAsyncCommand(default(CancellationToken));
                    break;
            }
        }

        private void RebootRequested(string obj)
        {
            OnReboot(this, new RebootEventArgs(DeviceRebootState.Starting));
        }

        private static void EmptyAction()
        {
        }
    }
}
