/*
 * Runs one firmware update for the current device and turns the update's progress events into the
 * texts and indicators shown on the bound model. OnChangedInit subscribes to progress events and
 * flashes the chosen file. If that fails, it may find a matching intermediate package in an XML
 * configuration, flash it first, wait for the device to reboot, reconnect, re-read the firmware
 * version and then flash the chosen file again. OnFirmwareUpdatedEvent and OnChangedInit share two
 * flags: _twoStages, which marks the intermediate phase, and _completed, which ends the countdown
 * that TimeOut starts at reboot. Failures raise OnFailure, send a failure notification and
 * disconnect, and OnChangeCleanup removes the subscription.
 */
using System.IO;
using System.Threading;
using FMB.Portation;
using log4net;
using System;
using System.Reflection;
using System.Threading.Tasks;
using Jalterex.Firmware.Configuration;
using Jalterex.Firmware.Conventions;
using Jalterex.Firmware.Operations;
using Jalterex.Functional;
using Jalterex.WPF.Base;
using Jalterex.Wpf.Localization;
using UI.Core;
using UI.Core.Communication;
using UI.Core.Communication.Events;
using UI.Core.Conventions;
using UI.Core.Device;
using UI.Core.EventMessenger;
using UI.Core.Helpers.Extensions;

namespace FMB.Configurator.FirmwareUpdate
{
    /// <summary>
    /// The view model is created with the path of the target firmware file; the update starts in
    /// OnChangedInit, not in the constructor.
    /// </summary>
    public class FirmwareUpdateViewModel : ViewModel
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly ICommunication _commandExecutor;
        private readonly string _firmwareFileName;
        /// <summary>
        /// Set by a TwoStages event and cleared by the next End event. It selects the
        /// "intermediate" message texts and keeps OnChangedInit waiting until the intermediate
        /// flash has finished.
        /// </summary>
        private bool _twoStages;
        /// <summary>
        /// False in every in-progress state and true after End or Error. TimeOut polls it to stop
        /// its countdown and to decide whether to show the timeout failure.
        /// </summary>
        private bool _completed;
        private readonly CurrentDevice _currentDevice;
        /// <summary>
        /// Shared by every command of one run and kept across OnChangedInit calls until it is
        /// cancelled.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        private FirmwareUpdateModel _firmwareUpdateModel;

        public FirmwareUpdateModel FirmwareUpdateModel
        {
            get { return _firmwareUpdateModel; }
            set { SetProperty(ref _firmwareUpdateModel, value); }
        }

        /// <summary>
        /// Resolves the communication object and the current device by key from ResourceLocator;
        /// only the file name comes from the caller.
        /// </summary>
        public FirmwareUpdateViewModel(string firmwareFileName)
        {
            _commandExecutor = ResourceLocator.Find<CommandExecutor>("CommandExecutor");
            _currentDevice = ResourceLocator.Find<CurrentDevice>("CurrentDevice");
            _firmwareFileName = firmwareFileName;
            FirmwareUpdateModel = new FirmwareUpdateModel();
        }

        /// <summary>
        /// Copies the port name for every event, including the TwoStages event this class sends
        /// itself. The active states rewrite the visibility flags together; TwoStages and the End
        /// of an intermediate flash leave the view as it is.
        /// </summary>
        public void OnFirmwareUpdatedEvent(FirmwareUpdatedEventArgs firmwareUpdateState)
        {
            FirmwareUpdateModel.PortName = firmwareUpdateState.PortName;
            switch (firmwareUpdateState.FirmwareUpdateState)
            {
                case FirmwareUpdateState.Initializing:
                    {
                        _completed = false;
                        FirmwareUpdateModel.ShowPercentege = false;
                        FirmwareUpdateModel.ShowWait = false;
                        FirmwareUpdateModel.ShowTimer = false;
                        FirmwareUpdateModel.IsError = false;

                        // While _twoStages is set, the run is flashing the intermediate package,
                        // so the text describes the downgrade instead of the target firmware.
                        FirmwareUpdateModel.Message = _twoStages
                            ? LanguageDictionary.Current.Translate("label.initiallizing_transmittion_intermediate",
                                null, "Initializing firmware downgrade process.")
                            : LanguageDictionary.Current.Translate("label.initiallizing_transmittion",
                                null, "Transmitting target firmware.");
                    }
                    break;
                case FirmwareUpdateState.UartMode:
                    {
                        _completed = false;
                        FirmwareUpdateModel.ShowPercentege = false;
                        FirmwareUpdateModel.ShowWait = false;
                        FirmwareUpdateModel.ShowTimer = false;
                        FirmwareUpdateModel.IsError = false;
                        FirmwareUpdateModel.Message = LanguageDictionary.Current.Translate("label.booting_in_uart_mode",
                            null, "Booting in UART mode");
                    }
                    break;
                case FirmwareUpdateState.TransmittionStart:
                    {
                        _completed = false;
                        FirmwareUpdateModel.ShowPercentege = true;
                        FirmwareUpdateModel.ShowWait = false;
                        FirmwareUpdateModel.ShowTimer = false;
                        FirmwareUpdateModel.IsError = false;
                        FirmwareUpdateModel.Message = LanguageDictionary.Current.Translate("label.transmittion_started",
                            null, "Transmission started");
                    }
                    break;
                case FirmwareUpdateState.Transmiting:
                    {
                        _completed = false;
                        FirmwareUpdateModel.ShowPercentege = true;
                        FirmwareUpdateModel.ShowWait = false;
                        FirmwareUpdateModel.ShowTimer = false;
                        FirmwareUpdateModel.IsError = false;
                        // Transmited is passed to the model unchanged as the progress value.
                        FirmwareUpdateModel.Percentage = firmwareUpdateState.Transmited;
                        FirmwareUpdateModel.Message = _twoStages
                            ? LanguageDictionary.Current.Translate("label.transmitting_intermediate",
                                null, "Transmitting intermediate firmware.")
                            : LanguageDictionary.Current.Translate("label.transmitting", null,
                                "Transmitting target firmware.");
                    }
                    break;
                case FirmwareUpdateState.TransmittionEnd:
                    {
                        _completed = false;
                        FirmwareUpdateModel.ShowPercentege = false;
                        FirmwareUpdateModel.ShowWait = false;
                        FirmwareUpdateModel.ShowTimer = false;
                        FirmwareUpdateModel.IsError = false;
                        FirmwareUpdateModel.Message = LanguageDictionary.Current.Translate("label.transmittion_completed",
                            null, "Transmission completed");
                    }
                    break;
                case FirmwareUpdateState.Rebooting:
                    {
                        _completed = false;
                        FirmwareUpdateModel.ShowPercentege = false;
                        FirmwareUpdateModel.ShowWait = true;
                        FirmwareUpdateModel.ShowTimer = true;
                        FirmwareUpdateModel.IsError = false;
                        // During the reboot the main message is cleared and the text moves to
                        // WaitMessage, which is shown with the wait indicator and countdown.
                        FirmwareUpdateModel.Message = string.Empty;
                        FirmwareUpdateModel.WaitMessage = _twoStages
                            ? LanguageDictionary.Current.Translate("label.flashing_in_progress_intermediate",
                                null, "Flashing intermediate firmware.")
                            : LanguageDictionary.Current.Translate("label.flashing_in_progress",
                                null, "Flashing target firmware.");

                        // Not awaited: the handler returns at once and the countdown runs on its
                        // own, ending when a later End or Error sets _completed.
                        TimeOut();
                        break;
                    }
                case FirmwareUpdateState.End:
                    {
                        // In a two-stage run, the first End only clears _twoStages. That releases
                        // the wait loop in OnChangedInit and leaves the reboot view visible, so
                        // the success text appears only at the End of the target flash.
                        _completed = true;
                        if (_twoStages)
                        {
                            _twoStages = false;
                        }
                        else
                        {
                            FirmwareUpdateModel.ShowPercentege = false;
                            FirmwareUpdateModel.ShowWait = false;
                            FirmwareUpdateModel.ShowTimer = false;
                            FirmwareUpdateModel.IsError = false;
                            FirmwareUpdateModel.Message = LanguageDictionary.Current.Translate(
                                "label.firmware_successfuly_written", null,
                                "Firmware successfully written. Reconnecting.");
                        }
                    }
                    break;
                case FirmwareUpdateState.Error:
                    {
                        _completed = true;
                        FirmwareUpdateModel.ShowPercentege = false;
                        FirmwareUpdateModel.ShowWait = false;
                        FirmwareUpdateModel.ShowTimer = false;
                        FirmwareUpdateModel.IsError = true;
                        // The event's own error text is shown as the message.
                        FirmwareUpdateModel.Message = firmwareUpdateState.Error;
                    }
                    break;
                case FirmwareUpdateState.TwoStages:
                    {
                        // Sent by OnChangedInit just before it starts flashing the intermediate
                        // package.
                        _twoStages = true;
                    }
                    break;
            }
        }

        /// <summary>
        /// Counts down three minutes. The captured timeOutTimeSpan is decremented by a
        /// System.Threading.Timer on a thread-pool thread every second, starting after one second,
        /// while the loop polls every millisecond. After 180 ticks TotalSeconds reaches 0 and the
        /// loop exits, unless _completed became true earlier.
        /// </summary>
        private async Task TimeOut()
        {
            TimeSpan timeOutTimeSpan = TimeSpan.FromMinutes(3);
            var timer =
                new System.Threading.Timer(
                    obj =>
                    {
                        timeOutTimeSpan = timeOutTimeSpan.Subtract(TimeSpan.FromSeconds(1));
                        // Zero-padded minutes and seconds: after 75 ticks, 3:00 becomes 1:45 and
                        // is shown as "01:45".
                        FirmwareUpdateModel.Timer = string.Format("{0:00}:{1:00}", timeOutTimeSpan.Minutes, timeOutTimeSpan.Seconds);
                    },
                    null,
                    1000,
                    1000);

            while (timeOutTimeSpan.TotalSeconds > 0 && !_completed)
            {
                await TaskEx.Delay(1);
            }

            timer.Dispose();

            // Neither End nor Error arrived within three minutes, so the view switches to the
            // error state with a "Failed" text.
            if (!_completed)
            {
                FirmwareUpdateModel.ShowPercentege = false;
                FirmwareUpdateModel.ShowWait = false;
                FirmwareUpdateModel.ShowTimer = false;
                FirmwareUpdateModel.IsError = true;
                FirmwareUpdateModel.Message = LanguageDictionary.Current.Translate("label.firmware_failed",
                    null, "Failed");
            }
        }

        /// <summary>
        /// First flashes the chosen file. On any non-Ok result it tries the intermediate-package
        /// path; each failing step reports and returns early.
        /// </summary>
        public override async void OnChangedInit()
        {
            // A new token source is made only when none exists or the previous one was cancelled.
            if (_cancellationTokenSource == null || _cancellationTokenSource.IsCancellationRequested)
            {
                _cancellationTokenSource = new CancellationTokenSource();
            }

            // Subscribes before the first command so that its progress events reach the handler.
            // The GetType() key matches the one used by OnChangeCleanup.
            Messenger.Instance.Subscribe<FirmwareUpdatedEventArgs>(GetType(), OnFirmwareUpdatedEvent);

            var transmissionConfiguration = new FirmwareConfiguration(_firmwareFileName)
            {
                CurrentFirmwareVersion = _currentDevice.FirmwareVersion,
                CurrentImei = _currentDevice.Imei
            };

            // The device's current firmware version and IMEI go with the file so the update
            // command knows what it is replacing.
            FirmwareUpdateResult firmwareUpdateResult = await _commandExecutor.OnUpdateFirmwareAsyncCommand(transmissionConfiguration, _cancellationTokenSource.Token);
            
            if (firmwareUpdateResult.FirmwareUpdateResultType != FirmwareUpdateResultType.Ok)
            {
                // The package list is read from a fixed path under the application's base
                // directory.
                var updateConfigurationPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                    @"Configurations\UpdateConfiguration.xml");
                Result<UpdateConfiguration> updateConfigurationResult =
                    FileStore.Instance.XmlDeserialize<UpdateConfiguration>(
                        updateConfigurationPath, false);
                // Without a readable configuration there is no fallback, so the original result is
                // reported.
                if (updateConfigurationResult.IsFailure)
                {
                    FirmwareUpdateFailed(firmwareUpdateResult);
                    return;
                }

                Package package = null;
                // For a general transmission error, any package whose version range strictly
                // contains FwVersion qualifies. For a Transmission result, its integer value must
                // also equal ErrorId. The loops never break, so the last match wins: with ranges
                // (1,5) and (3,8) and FwVersion 4, the second package is chosen. FwVersion equal
                // to a bound does not match.
                if (
                    firmwareUpdateResult.FirmwareUpdateResultType == FirmwareUpdateResultType.GeneralTransmissionError)
                {
                    foreach (
                        Package currentpackage in
                            updateConfigurationResult.Value.Packages)
                    {
                        if (currentpackage.MinVersion < _currentDevice.FwVersion &&
                            _currentDevice.FwVersion < currentpackage.MaxVersion)
                        {
                            package = currentpackage;
                        }
                    }
                }
                else if (firmwareUpdateResult.InternalResult is Transmission)
                {
                    foreach (Package currentPackage in updateConfigurationResult.Value.Packages)
                    {
                        if (currentPackage.ErrorId == (int) firmwareUpdateResult.InternalResult &&
                            currentPackage.MinVersion < _currentDevice.FwVersion &&
                            _currentDevice.FwVersion < currentPackage.MaxVersion)
                        {
                            package = currentPackage;
                        }
                    }
                }

                // No package matched, or the result was neither kind, so the first failure is
                // reported.
                if (package == null)
                {
                    FirmwareUpdateFailed(firmwareUpdateResult);
                    return;
                }

                // Goes through the messenger to this view model's own handler, which sets
                // _twoStages before the intermediate flash starts.
                UI.Core.EventMessenger.Messenger.Instance.Send(new FirmwareUpdatedEventArgs(this.FirmwareUpdateModel.PortName,FirmwareUpdateState.TwoStages));

                // Leading backslashes are trimmed from the package path so Path.Combine joins it
                // under the base directory instead of treating it as a rooted path.
                var intermediateConfiguration = new FirmwareConfiguration(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, package.Path.TrimStart('\\')))
                {
                    CurrentFirmwareVersion = _currentDevice.FirmwareVersion,
                    CurrentImei = _currentDevice.Imei
                };
                Task<FirmwareUpdateResult> firmwareUpdateTask = _commandExecutor.OnUpdateFirmwareAsyncCommand(intermediateConfiguration, _cancellationTokenSource.Token);
                // The disconnect is chained onto the update task with OnBoth before the result is
                // awaited.
                FirmwareUpdateResult intermediateUpdateResult = await firmwareUpdateTask.OnBoth(result => _commandExecutor.OnDisconnectAsyncCommand(_cancellationTokenSource.Token));
        
                if (intermediateUpdateResult.FirmwareUpdateResultType != FirmwareUpdateResultType.Ok)
                {
                    FirmwareUpdateFailed(intermediateUpdateResult);
                    return;
                }

                Log.DebugFormat("Waiting for reconnect");
                // Polls every 100 ms until the End event of the intermediate flash clears
                // _twoStages.
                while (_twoStages)
                {
                    await TaskEx.Delay(100);
                }

                Log.Debug("Connecting to device");
                // Reconnects after the intermediate firmware has booted, using the same token
                // source.
                Result connectResult = await _commandExecutor.OnConnectAsyncCommand(_cancellationTokenSource.Token, true);

                if (connectResult.IsFailure)
                {
                    // Reports a reconnect failure the same way as FirmwareUpdateFailed, but with
                    // the connection error text, then disconnects.
                    OnFailure(null, new EventArgs());
                    Messenger.Instance.Send(
                        MessageNotificationEventArgs.Failure(connectResult.Error));
                    _commandExecutor.OnDisconnectAsyncCommand(_cancellationTokenSource.Token);
                    return;
                }

                Log.Debug("Querying device info");
                Result<DeviceInfo> deviceInfoResult =
                    await _commandExecutor.OnGetDeviceInfo(_cancellationTokenSource.Token);
                // A device-info failure is handled like a reconnect failure.
                if (deviceInfoResult.IsFailure)
                {
                    OnFailure(null, new EventArgs());
                    Messenger.Instance.Send(
                        MessageNotificationEventArgs.Failure(deviceInfoResult.Error));
                    _commandExecutor.OnDisconnectAsyncCommand(_cancellationTokenSource.Token);
                    return;
                }

                // Reuses the first configuration with the chosen file, replacing only the version
                // with the one the intermediate firmware now reports.
                transmissionConfiguration.CurrentFirmwareVersion = deviceInfoResult.Value.FirmwareVersion;
                firmwareUpdateTask = _commandExecutor.OnUpdateFirmwareAsyncCommand(transmissionConfiguration, _cancellationTokenSource.Token);

                FirmwareUpdateResult targetUpdateResult = await firmwareUpdateTask.OnBoth(result => _commandExecutor.OnDisconnectAsyncCommand(_cancellationTokenSource.Token));
                // Success needs no action here; the success text comes from the End event in
                // OnFirmwareUpdatedEvent.
                if (targetUpdateResult.FirmwareUpdateResultType != FirmwareUpdateResultType.Ok)
                {
                    FirmwareUpdateFailed(targetUpdateResult);
                }
            }
            else
            {
                // The first attempt succeeded, so the run only disconnects; the End event supplies
                // the success text.
                await _commandExecutor.OnDisconnectAsyncCommand(_cancellationTokenSource.Token);
            }
        }

        /// <summary>
        /// Raises OnFailure with a null sender and sends a notification with the description text
        /// of the result type. It logs that text with the internal result and starts a disconnect
        /// without awaiting it.
        /// </summary>
        private void FirmwareUpdateFailed(FirmwareUpdateResult firmwareUpdateResult)
        {
            OnFailure(null, EventArgs.Empty);
            Messenger.Instance.Send(
                MessageNotificationEventArgs.Failure(
                    string.Format("{0}", firmwareUpdateResult.FirmwareUpdateResultType.GetAttributeOfTypeDescription())));

            Log.ErrorFormat("{0}. Internal error - {1}",
                firmwareUpdateResult.FirmwareUpdateResultType.GetAttributeOfTypeDescription(),
                firmwareUpdateResult.InternalResult);
            _commandExecutor.OnDisconnectAsyncCommand(_cancellationTokenSource.Token);
        }

        /// <summary>
        /// Removes the subscription made in OnChangedInit under the same type key.
        /// </summary>
        public override void OnChangeCleanup()
        {
            Messenger.Instance.UnSubscribe<FirmwareUpdatedEventArgs>(GetType());
        }

        /// <summary>
        /// Starting with an empty handler lets the event be raised without a null check when no one
        /// has subscribed.
        /// </summary>
        public event EventHandler OnSuccess = (sender, args) => { };

        public event EventHandler OnFailure = (sender, args) => { };
    }
}
