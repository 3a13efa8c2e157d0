/*
 * View model for a security tab. It runs SIM PIN operations on two SIM slots, sets, changes and
 * removes the device keyword, and uploads, downloads and deletes certificate files on the device.
 * OnChangedInit starts InfiniteScan in the background and OnChangeCleanup stops it. Each pass of
 * that loop refreshes SIM status, the active slot, keyword status and the list of certificate
 * files on the device. The commands send their requests through _commandExecutor and write the
 * replies into the bound SimPinModel, KeywordModel and CertificateFilesModel, or report them
 * through Messenger. CurrentSimPinModel and the _skipWaiting flag are the state shared between the
 * scan loop and the PIN commands.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Microsoft.Win32;
using FMB.Configurator.Properties;
using Jalterex.WPF.Base;
using UI.Core;
using UI.Core.Communication;
using UI.Core.Communication.Events;
using UI.Core.Communication.Models.FileManagement;
using UI.Core.Conventions;
using UI.Core.Device;
using UI.Core.DeviceDataExport;
using UI.Core.EventMessenger;
using UI.Core.Helpers;
using Jalterex.Functional;
using FMB.Portation;

namespace FMB.Configurator.Security
{
    public class SecurityViewModel : ViewModel
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Controls the lifetime of the scan loop. A new source is made only when none exists or
        /// the old one is already cancelled, so at most one loop is started per source.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Resolved in the runtime and design-time constructors; every device request in this class
        /// goes through it.
        /// </summary>
        private IDeviceInfo _commandExecutor;
        private CurrentDevice _currentDevice;
        /// <summary>
        /// Set after a SIM PIN operation has run. The scan loop checks it during its five-second
        /// pause, cuts the pause short when it is set, then clears it, so the new SIM state appears
        /// sooner.
        /// </summary>
        private bool _skipWaiting;

        /// <summary>
        /// Points at whichever of Sim1Model or Sim2Model the scan loop last found active. It stays
        /// null until the first successful scan, and SimPinOperation refuses to run while it is
        /// null.
        /// </summary>
        private SimPinModel _currentSimPinModel;
        private SimPinModel _sim1Model;
        private SimPinModel _sim2Model;
        private KeywordModel _keywordModel;
        private CertificateFilesModel _certificateFileModel;

        public SecurityViewModel()
        {
            // The can-execute predicates read Sim1Model, Sim2Model, KeywordModel and
            // CertificateFilesModel, which are created only in RunTimeConstructor or
            // DesignTimeConstructor. ToggleActiveSim and UploadCertificateFiles have no predicate,
            // so they are always enabled.
            EnterPinAsyncCommand = new AsyncCommand(OnEnterPinAsyncCommand, EnterPinCanExecute);
            EnablePinProtectionAsyncCommand = new AsyncCommand(OnEnablePinProtectionAsyncCommand, EnablePinCanExecute);
            DisablePinProtectionAsyncCommand = new AsyncCommand(OnDisablePinProtectionAsyncCommand, DisablePinCanExecute);
            ChangePinAsyncCommand = new AsyncCommand(OnChangePinAsyncCommand, ChangePinCanExecute);
            ToggleActiveSimAsyncCommand = new AsyncCommand(OnToggleActiveSimAsyncCommand);
            SetKeywordAsyncCommand = new AsyncCommand(OnSetKeywordAsyncCommand, () => KeywordModel.SetKeywordValid);
            RemoveKeywordAsyncCommand = new AsyncCommand(OnRemoveKeywordAsyncCommand, () => !string.IsNullOrEmpty(KeywordModel.RemoveKeyword));
            ChangeKeywordAsyncCommand = new AsyncCommand(OnChangeKeywordAsyncCommand, () => KeywordModel.ChangeNewKeywordValid && KeywordModel.ChangeOldKeywordValid);
            UploadCertificateFilesAsyncCommand = new AsyncCommand(OnUploadCertificateFiles);
            DownloadCertificateFilesAsyncCommand = new AsyncCommand(OnDownloadCertificateFiles, CanDownloadOrDeleteFiles);
            DeleteCertificateFilesAsyncCommand = new AsyncCommand(OnDeleteCertificateFiles, CanDownloadOrDeleteFiles);
        }

        public SimPinModel CurrentSimPinModel
        {
            get { return _currentSimPinModel; }
            set { SetProperty(ref _currentSimPinModel, value); }
        }

        public SimPinModel Sim1Model
        {
            get { return _sim1Model; }
            set { SetProperty(ref _sim1Model, value); }
        }

        public SimPinModel Sim2Model
        {
            get { return _sim2Model; }
            set { SetProperty(ref _sim2Model, value); }
        }

        public KeywordModel KeywordModel
        {
            get { return _keywordModel; }
            set { SetProperty(ref _keywordModel, value); }
        }

        public CertificateFilesModel CertificateFilesModel
        {
            get { return _certificateFileModel; }
            set { SetProperty(ref _certificateFileModel, value); }
        }
        

        /// <summary>
        /// Resolves the shared executor and current device, then creates fresh models numbered 1
        /// and 2 for the two SIM slots. CertificatesInDevice is filled later by the scan loop;
        /// until then CanDownloadOrDeleteFiles and AreModelAndResultEqual treat it as null.
        /// </summary>
        public override void RunTimeConstructor()
        {
            _commandExecutor = ResourceLocator.Find<CommandExecutor>(nameof(CommandExecutor));
            _currentDevice = ResourceLocator.Find<CurrentDevice>(nameof(CurrentDevice));

            Sim1Model = new SimPinModel(1);
            Sim2Model = new SimPinModel(2);
            KeywordModel = new KeywordModel();
            CertificateFilesModel = new CertificateFilesModel();
        }
        /// <summary>
        /// Fills the models with sample values for the designer. No CurrentDevice and no
        /// CertificateFilesModel are created on this path.
        /// </summary>
        public override void DesignTimeConstructor()
        {
            _commandExecutor = ResourceLocator.Find<CommandExecutor>(nameof(CommandExecutor));
            Sim1Model = new SimPinModel(1);
            Sim2Model = new SimPinModel(2);
            KeywordModel = new KeywordModel();
            
            Sim1Model.SimStatus = SimStatus.PinNeed;
            Sim1Model.EnterPin = "rrrr";
            Sim1Model.EnablePin = "5555";
            Sim1Model.Active = true;
            Sim1Model.ShowError = true;
            Sim1Model.Message = "Error";
            Sim1Model.RetryLeft = 2;

            Sim2Model.Active = false;
            Sim2Model.SimStatus = SimStatus.Absent;
            Sim2Model.EnterPin = "rrrr";
            Sim2Model.EnablePin = "5555";
            Sim2Model.Active = false;
            Sim2Model.ShowError = true;
            Sim2Model.Message = "Error";
            Sim2Model.RetryLeft = 2;

            CurrentSimPinModel = Sim1Model;
            
            KeywordModel.KeywordSupported = true;
        }

        /// <summary>
        /// Uses the active slot, checking Sim1 first and then Sim2, and returns false when neither
        /// is active. It requires a non-empty PIN and RetryLeft above 1. For example, with
        /// RetryLeft 1 the command is disabled even though one attempt remains on the device.
        /// </summary>
        private bool EnterPinCanExecute()
        {
            SimPinModel model;

            if (Sim1Model.Active)
            {
                model = Sim1Model;
            }
            else if (Sim2Model.Active)
            {
                model = Sim2Model;
            }
            else
            {
                return false;
            }

            return !string.IsNullOrEmpty(model.EnterPin) && model.RetryLeft > 1;
        }

        /// <summary>
        /// Same slot choice and retry rule as EnterPinCanExecute, applied to the EnablePin field.
        /// </summary>
        private bool EnablePinCanExecute()
        {
            SimPinModel model;

            if (Sim1Model.Active)
            {
                model = Sim1Model;
            }
            else if (Sim2Model.Active)
            {
                model = Sim2Model;
            }
            else
            {
                return false;
            }

            return !string.IsNullOrEmpty(model.EnablePin) && model.RetryLeft > 1;
        }

        /// <summary>
        /// Same slot choice and retry rule as EnterPinCanExecute, applied to the DisablePin field.
        /// </summary>
        private bool DisablePinCanExecute()
        {
            SimPinModel model;

            if (Sim1Model.Active)
            {
                model = Sim1Model;
            }
            else if (Sim2Model.Active)
            {
                model = Sim2Model;
            }
            else
            {
                return false;
            }

            return !string.IsNullOrEmpty(model.DisablePin) && model.RetryLeft > 1;
        }

        /// <summary>
        /// Same slot choice and retry rule, but both ChangePin1 and ChangePin2 must be filled in.
        /// </summary>
        private bool ChangePinCanExecute()
        {
            SimPinModel model;

            if (Sim1Model.Active)
            {
                model = Sim1Model;
            }
            else if (Sim2Model.Active)
            {
                model = Sim2Model;
            }
            else
            {
                return false;
            }

            return !string.IsNullOrEmpty(model.ChangePin1) && !string.IsNullOrEmpty(model.ChangePin2) && model.RetryLeft > 1;
        }

        /// <summary>
        /// True only when the list exists and at least one item is checked. An empty list gives
        /// false.
        /// </summary>
        private bool CanDownloadOrDeleteFiles()
        {
            if (CertificateFilesModel.CertificatesInDevice != null)
            {
                return CertificateFilesModel.CertificatesInDevice.Any(file => file.IsChecked);
            }
            return false;
        }

        public AsyncCommand EnterPinAsyncCommand { get; private set; }
        /// <summary>
        /// Sends the PIN, then polls device info every 100 ms for up to 150 rounds, about 15
        /// seconds, so the new SIM status shows up while the device is still processing the PIN.
        /// The delay receives the token, so cancelling the command ends the wait.
        /// </summary>
        private async Task OnEnterPinAsyncCommand(CancellationToken cancellationToken)
        {
            var result = await SimPinOperation(SimPinOperationCode.EnterPin, CurrentSimPinModel.EnterPin, null, cancellationToken);

            // Nothing is polled when the operation result is a failure; SimPinOperation has
            // already shown the error.
            if (result.IsFailure)
            {
                return;
            }

            for (var i = 0; i < 150; i++)
            {
                await TaskEx.Delay(100, cancellationToken);
                var resultInfo = await _commandExecutor.OnGetDeviceInfo(cancellationToken);

                // A failed read is skipped but still counts as one of the 150 rounds.
                if (resultInfo.IsFailure)
                {
                    continue;
                }

                // The slot number comes from the SimPinModel constructor, 1 or 2. Any value other
                // than 1 is read as slot two.
                if (CurrentSimPinModel.Sim == 1)
                {
                    CurrentSimPinModel.SimStatus = (SimStatus)resultInfo.Value.Sim1Status;
                }
                else
                {
                    CurrentSimPinModel.SimStatus = (SimStatus)resultInfo.Value.Sim2Status;
                }

                // These are the active SIM's values. They belong to CurrentSimPinModel because the
                // scan loop always points it at the active slot.
                CurrentSimPinModel.SimLockEnabled = resultInfo.Value.ActiveSimLockEnabled;
                CurrentSimPinModel.RetryLeft = resultInfo.Value.ActiveSimRetryLeft;

                // Entering and Init are treated as in-progress states. Any other status ends
                // polling early; for example, PinNeed after a wrong PIN stops at once.
                if (CurrentSimPinModel.SimStatus != SimStatus.Entering && CurrentSimPinModel.SimStatus != SimStatus.Init)
                {
                    break;
                }
            }
        }

        public AsyncCommand EnablePinProtectionAsyncCommand { get; private set; }
        private async Task OnEnablePinProtectionAsyncCommand(CancellationToken cancellationToken)
        {
            // Sends EnablePin as the current PIN with no new PIN.
            await SimPinOperation(SimPinOperationCode.EnablePinProtection, CurrentSimPinModel.EnablePin, null, cancellationToken);
        }

        public AsyncCommand DisablePinProtectionAsyncCommand { get; private set; }
        private async Task OnDisablePinProtectionAsyncCommand(CancellationToken cancellationToken)
        {
            // Sends DisablePin as the current PIN with no new PIN.
            await SimPinOperation(SimPinOperationCode.DisablePinProtection, CurrentSimPinModel.DisablePin, null, cancellationToken);
        }

        public AsyncCommand ChangePinAsyncCommand { get; private set; }
        private async Task OnChangePinAsyncCommand(CancellationToken cancellationToken)
        {
            // ChangePin1 goes as the current PIN and ChangePin2 as the new PIN.
            await SimPinOperation(SimPinOperationCode.ChangePin, CurrentSimPinModel.ChangePin1, CurrentSimPinModel.ChangePin2, cancellationToken);
        }

        public AsyncCommand ToggleActiveSimAsyncCommand { get; private set; }
        private async Task OnToggleActiveSimAsyncCommand(CancellationToken cancellationToken)
        {
            // Sends no PINs. The switched slot shows only when the scan loop next reads ActiveSim,
            // which happens sooner because SimPinOperation sets _skipWaiting.
            await SimPinOperation(SimPinOperationCode.ToggleActiveSim, null, null, cancellationToken);
        }

        public AsyncCommand SetKeywordAsyncCommand { get; private set; }
        private async Task OnSetKeywordAsyncCommand(CancellationToken cancellationToken)
        {
            KeywordModel.Reset();

            // Sends the keyword and its repeat together. ResultSuccess in the reply decides
            // between the success and failure message. On success the keyword is also stored on
            // the shared CurrentDevice.
            await _commandExecutor
                .SetKeyword(KeywordModel.SetKeywordText, KeywordModel.SetKeywordTextRepeat, cancellationToken)
                .OnSuccess(info =>
                {
                    if (info.ResultSuccess)
                    {
                        KeywordModel.ShowSuccess = true;
                        KeywordModel.Message = Jalterex.Wpf.Localization.LanguageDictionary.Current.Translate("label.keyword_set", null, "Keyword set");
                        _currentDevice.Keyword = KeywordModel.SetKeywordText;
                    }
                    else
                    {
                        KeywordModel.ShowError = true;
                        KeywordModel.Message = Jalterex.Wpf.Localization.LanguageDictionary.Current.Translate("label.failed_to_set_keyword", null, "Failed to set keyword");
                    }

                    // Status flags and the input fields are updated after any reply, whether or
                    // not it succeeded. On a failed request the inputs are kept so the user can
                    // retry.
                    KeywordModel.IsAuthorized = info.IsAuthorized;
                    KeywordModel.IsLocked = info.IsLocked;
                    KeywordModel.IsSecured = info.IsSecured;
                    KeywordModel.RetryLeft = info.RetryLeft;
                    KeywordModel.SetKeywordText = string.Empty;
                    KeywordModel.SetKeywordTextRepeat = string.Empty;
                })
                .OnFailure(() =>
                {
                    KeywordModel.ShowError = true;
                    KeywordModel.Message = Jalterex.Wpf.Localization.LanguageDictionary.Current.Translate("label.unknown_error", null, "Unknown error");
                });
        }

        public AsyncCommand RemoveKeywordAsyncCommand { get; private set; }
        private async Task OnRemoveKeywordAsyncCommand(CancellationToken cancellationToken)
        {
            KeywordModel.Reset();

            // Removing takes two requests. First the entered keyword is sent as both old and new
            // keyword, which leaves it unchanged, and RemoveKeyword, which takes no keyword, is
            // only sent if that change succeeds.
            var keywordResult = await _commandExecutor.ChangeKeyword(KeywordModel.RemoveKeyword, KeywordModel.RemoveKeyword, cancellationToken);

            if (keywordResult.IsFailure)
            {
                KeywordModel.ShowError = true;
                KeywordModel.Message = Jalterex.Wpf.Localization.LanguageDictionary.Current.Translate("label.failed_to_remove_keyword", null, "Failed to remove keyword");

                return;
            }

            // The request went through but the device rejected the change, so the removal is not
            // attempted.
            if (!keywordResult.Value.ResultSuccess)
            {
                KeywordModel.ShowError = true;
                KeywordModel.Message = Jalterex.Wpf.Localization.LanguageDictionary.Current.Translate("label.failed_to_remove_keyword", null, "Failed to remove keyword");

                return;
            }

            await _commandExecutor
                .RemoveKeyword(cancellationToken)
                .OnSuccess(info =>
                {
                    if (info.ResultSuccess)
                    {
                        KeywordModel.ShowSuccess = true;
                        KeywordModel.Message = Jalterex.Wpf.Localization.LanguageDictionary.Current.Translate("label.keyword_removed", null, "Keyword removed");
                        // The shared CurrentDevice keyword is cleared only when the device
                        // confirms removal.
                        _currentDevice.Keyword = string.Empty;
                    }
                    else
                    {
                        KeywordModel.ShowError = true;
                        KeywordModel.Message = Jalterex.Wpf.Localization.LanguageDictionary.Current.Translate("label.failed_to_remove_keyword", null, "Failed to remove keyword");
                    }

                    KeywordModel.IsAuthorized = info.IsAuthorized;
                    KeywordModel.IsLocked = info.IsLocked;
                    KeywordModel.IsSecured = info.IsSecured;
                    KeywordModel.RetryLeft = info.RetryLeft;
                    // The input is cleared only here. The two early returns above keep it so the
                    // user can correct it.
                    KeywordModel.RemoveKeyword = string.Empty;
                })
                .OnFailure(() =>
                {
                    KeywordModel.ShowError = true;
                    KeywordModel.Message = Jalterex.Wpf.Localization.LanguageDictionary.Current.Translate("label.unknown_error", null, "Unknown error");
                });
        }

        public AsyncCommand ChangeKeywordAsyncCommand { get; private set; }
        private async Task OnChangeKeywordAsyncCommand(CancellationToken cancellationToken)
        {
            KeywordModel.Reset();

            // Sends the old and new keyword. On success CurrentDevice receives the new keyword,
            // and both inputs are cleared after any reply.
            await _commandExecutor
                .ChangeKeyword(KeywordModel.ChangeOldKeyword, KeywordModel.ChangeNewKeyword, cancellationToken)
                .OnSuccess(info =>
                {
                    if (info.ResultSuccess)
                    {
                        KeywordModel.ShowSuccess = true;
                        KeywordModel.Message = Jalterex.Wpf.Localization.LanguageDictionary.Current.Translate("label.keyword_changed", null, "Keyword changed");
                        _currentDevice.Keyword = KeywordModel.ChangeNewKeyword;
                    }
                    else
                    {
                        KeywordModel.ShowError = true;
                        KeywordModel.Message = Jalterex.Wpf.Localization.LanguageDictionary.Current.Translate("label.failed_to_change_keyword", null, "Failed to change keyword");
                    }

                    KeywordModel.IsAuthorized = info.IsAuthorized;
                    KeywordModel.IsLocked = info.IsLocked;
                    KeywordModel.IsSecured = info.IsSecured;
                    KeywordModel.RetryLeft = info.RetryLeft;
                    KeywordModel.ChangeOldKeyword = string.Empty;
                    KeywordModel.ChangeNewKeyword = string.Empty;
                })
                .OnFailure(() =>
                {
                    KeywordModel.ShowError = true;
                    KeywordModel.Message = Jalterex.Wpf.Localization.LanguageDictionary.Current.Translate("label.unknown_error", null, "Unknown error");
                });
        }

        public AsyncCommand UploadCertificateFilesAsyncCommand { get; set; }
        /// <summary>
        /// Lets the user pick several files and uploads them all in one request. They appear in the
        /// device list only after the scan loop next lists certificate files.
        /// </summary>
        private async Task OnUploadCertificateFiles(CancellationToken cancellationToken)
        {
            Log.Info("Will be uploading certificate files to device");
            var fileOpenDialog = new OpenFileDialog
            {
                Filter = "Certificate files (*.pem, *.pem.crt, *.key) | *.pem; *.pem.crt; *.key;",
                InitialDirectory = @"C:\",
                Title = "Select certificate files that will be uploaded to device",
                Multiselect = true
            };

            // ShowDialog returns bool?, so this check treats a null result like true; only an
            // explicit false skips the upload.
            if ((fileOpenDialog.ShowDialog() != false))
            {
                // The in-progress notification carries the command itself, so listeners can tell
                // which command is running.
                Messenger.Instance.Send(CommandExecutionNotificationEventArgs.FilesUploading(UploadCertificateFilesAsyncCommand));
                var uploadResult = await _commandExecutor.UploadCertificateFilesToDevice(fileOpenDialog.FileNames, cancellationToken);

                if (uploadResult.IsFailure)
                {
                    Log.Error($"Failed to upload certificate files. {uploadResult.Error}");
                    Messenger.Instance.Send(MessageNotificationEventArgs.Failure(uploadResult.Error));

                    return;
                }

                Log.Info("Finished uploading certificate files");
                Messenger.Instance.Send(MessageNotificationEventArgs.Success($"Certificate files were successfully uploaded to the device"));
            }
        }

        public AsyncCommand DownloadCertificateFilesAsyncCommand { get; set; }
        private async Task OnDownloadCertificateFiles(CancellationToken cancellationToken)
        {
            Log.Info("Will be downloading selected certificate files.");
            
            // Uses the saved setting when it is non-empty, otherwise a folder under the
            // application base directory. For example, a base directory C:\App\ gives
            // C:\App\Downloaded certificate files.
            CertificateFilesModel.DownloadedCertificateFilesSaveDir = string.IsNullOrEmpty(Settings.Default.DownloadedCertificatesSaveDir)
                    ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Downloaded certificate files")
                    : Settings.Default.DownloadedCertificatesSaveDir;

            // ToList takes a copy of the selection now, before any await, so the scan loop
            // replacing CertificatesInDevice later cannot change what gets downloaded.
            var pathList = CertificateFilesModel.CertificatesInDevice.Where(file => file.IsChecked).Select(file => file.FullPath).ToList();

            try
            {
                // CreateDirectory does nothing when the folder already exists. Any exception is
                // reported and the download is abandoned.
                Directory.CreateDirectory(CertificateFilesModel.DownloadedCertificateFilesSaveDir);
            }
            catch (Exception exception)
            {
                Log.Error($"Can't create directory", exception);
                Messenger.Instance.Send(MessageNotificationEventArgs.Failure($"Can't create directory. {exception}"));

                return;
            }

            // Built from the device type, IMEI and save folder. It supplies the working
            // OutputDirectory and the ZipPath the result is packed into.
            var export = new CertificateFilesExport(_currentDevice.FmType, _currentDevice.Imei,
                CertificateFilesModel.DownloadedCertificateFilesSaveDir);

            try
            {
                Directory.CreateDirectory(export.OutputDirectory);
            }
            catch (Exception exception)
            {
                Log.Error($"Can't create directory", exception);
                Messenger.Instance.Send(MessageNotificationEventArgs.Failure($"Can't create directory. {exception}"));

                return;
            }

            Messenger.Instance.Send(CommandExecutionNotificationEventArgs
                .FilesDownloading(DownloadCertificateFilesAsyncCommand));
            
            
            // Downloads into OutputDirectory. On success the folder is packed into ZipPath and
            // then deleted recursively, so only the archive remains in the save folder.
            var responseDownloadExistingCertificates = await _commandExecutor.DownloadCertificateFilesFromDevice(pathList, export.OutputDirectory, cancellationToken);

            if (responseDownloadExistingCertificates.IsSuccess)
            {
                FileStore.Instance.CompressFolder(export.ZipPath, null, export.OutputDirectory);
                Directory.Delete(export.OutputDirectory, true);
                Log.Info("Selected certificate files were successfully downloaded");
                Messenger.Instance.Send(
                    MessageNotificationEventArgs.Success("Selected files were successfully downloaded."));
            }
            else
            {
                Log.Error($"Failed to download selected certificate files. {responseDownloadExistingCertificates.Error}");
                Messenger.Instance.Send(MessageNotificationEventArgs.Failure(responseDownloadExistingCertificates.Error));
            }

        }

        public AsyncCommand DeleteCertificateFilesAsyncCommand { get; set; }
        private async Task OnDeleteCertificateFiles(CancellationToken cancellationToken)
        {
            Log.Info("Will be deleting selected certificate files");

            // This query is deferred: it reads the IsChecked flags when DeleteFilesFromDevice
            // enumerates it, not at this point.
            var fileListToRemove = CertificateFilesModel.CertificatesInDevice.Where(file => file.IsChecked).Select(file => file.FullPath);

            Messenger.Instance.Send(CommandExecutionNotificationEventArgs
                .FilesDeleting(DeleteCertificateFilesAsyncCommand));
            
            var responseDeleteFiles = await _commandExecutor.DeleteFilesFromDevice(fileListToRemove, cancellationToken);

            if (responseDeleteFiles.IsSuccess)
            {
                Log.Info("Selected certificate files were successfuly deleted");
                Messenger.Instance.Send(MessageNotificationEventArgs.Success("Selected files were successfully deleted"));
                // Removes the deleted items from the local list straight away instead of waiting
                // for the scan loop to list them again.
                UpdateModelAfterDeletion();
            }
            else
            {
                Log.Error($"Failed to delete selected certificate files. {responseDeleteFiles.Error}");
                Messenger.Instance.Send(MessageNotificationEventArgs.Failure(responseDeleteFiles.Error));
            }
        }

        private void UpdateModelAfterDeletion()
        {
            // ToList is needed because removing items from the ObservableCollection while
            // enumerating a query over it would throw InvalidOperationException.
            var mustBeRemoved = CertificateFilesModel.CertificatesInDevice.Where(file => file.IsChecked).ToList();

            foreach (var file in mustBeRemoved)
            {
                CertificateFilesModel.CertificatesInDevice.Remove(file);
            }
        }

        /// <summary>
        /// Shared by the five PIN and SIM commands. It returns a failure at once when no slot is
        /// current. Otherwise it clears old feedback and sends the request; the device's result
        /// text becomes the message, and its Success flag picks the success or error display.
        /// </summary>
        private async Task<Result> SimPinOperation(SimPinOperationCode operationCode, string currentPin, string newPin, CancellationToken cancellationToken)
        {
            if (CurrentSimPinModel == null)
            {
                return Result.Fail("Sim is not active");
            }

            CurrentSimPinModel.ShowError = false;
            CurrentSimPinModel.ShowSuccess = false;
            CurrentSimPinModel.Message = null;

            var operationResult = await _commandExecutor
                .OnSimPinOperationAsyncCommand(operationCode, currentPin, newPin, cancellationToken)
                .OnSuccess(info =>
                {
                    CurrentSimPinModel.Message = info.Result;

                    if (info.Success)
                    {
                        CurrentSimPinModel.ShowSuccess = true;
                    }
                    else
                    {
                        CurrentSimPinModel.ShowError = true;
                    }
                })
                .OnFailure(() =>
                {
                    // Shown when the request itself fails, as opposed to the device rejecting the
                    // PIN.
                    CurrentSimPinModel.Message = Jalterex.Wpf.Localization.LanguageDictionary.Current.Translate("label.internal_error", null, "Internal error");
                    CurrentSimPinModel.ShowError = true;
                });

            // On failure the PIN inputs are left in place so the user can retry.
            if (operationResult.IsFailure)
            {
                return operationResult;
            }

            // Every PIN field is cleared, not only the one used, so no entered PIN stays on screen
            // after an operation.
            CurrentSimPinModel.EnablePin = string.Empty;
            CurrentSimPinModel.DisablePin = string.Empty;
            CurrentSimPinModel.EnterPin = string.Empty;
            CurrentSimPinModel.ChangePin1 = string.Empty;
            CurrentSimPinModel.ChangePin2 = string.Empty;

            // Cuts the scan loop's pause short so the new SIM state is read within about a second.
            _skipWaiting = true;

            return Result.Ok();
        }

        /// <summary>
        /// Clears SIM feedback each time the tab is shown. The loop is started only when there is
        /// no source or the previous one was cancelled, so calling this again while a loop runs
        /// leaves it alone. The returned task is not awaited; the loop runs on its own until it is
        /// cancelled or breaks.
        /// </summary>
        public override void OnChangedInit()
        {
            Sim1Model.ShowError = false;
            Sim1Model.ShowSuccess = false;
            Sim1Model.Message = null;
            Sim2Model.ShowError = false;
            Sim2Model.ShowSuccess = false;
            Sim2Model.Message = null;

            if (_cancellationTokenSource == null || (_cancellationTokenSource != null && _cancellationTokenSource.IsCancellationRequested))
            {
                _cancellationTokenSource = new CancellationTokenSource();
                InfiniteScan(_cancellationTokenSource.Token);
            }
        }
        /// <summary>
        /// After this the source reports IsCancellationRequested, so the next OnChangedInit creates
        /// a new source and a new loop.
        /// </summary>
        public override void OnChangeCleanup()
        {
            _cancellationTokenSource?.Cancel();
        }

        /// <summary>
        /// Each pass reads device info, updates SIM status and the active slot, refreshes keyword
        /// status if supported, then lists certificate files. It pauses up to five seconds between
        /// passes, or 30 seconds after a failed read, and keeps going until the token is cancelled.
        /// </summary>
        private async Task InfiniteScan(CancellationToken cancellationToken)
        {
            Log.Info("Retrieving device info (security tab).");

            while (!cancellationToken.IsCancellationRequested)
            {
                var infoResult = await _commandExecutor.OnGetDeviceInfo(cancellationToken);

                if (infoResult.IsFailure)
                {
                    Log.Error("Failed to retrieve device info (security tab). Retrying in 30 seconds");

                    try
                    {
                        // The delay receives the token, so cancelling during the 30-second retry
                        // wait lands in the catch and ends the loop.
                        await TaskEx.Delay(30000, cancellationToken);
                    }
                    catch (Exception infoResultEx)
                    {
                        Log.Error("Security error.", infoResultEx);
                        break;
                    }

                    continue;
                }

                Sim1Model.SimStatus = (SimStatus)infoResult.Value.Sim1Status;
                Sim2Model.SimStatus = (SimStatus)infoResult.Value.Sim2Status;

                // The previously current slot is reset first, so after a switch the old slot no
                // longer shows Active, retries or lock. When the slot has not changed, its values
                // are overwritten just below.
                if (CurrentSimPinModel != null)
                {
                    CurrentSimPinModel.Active = false;
                    CurrentSimPinModel.RetryLeft = 0;
                    CurrentSimPinModel.SimLockEnabled = false;
                }

                // ActiveSim 0 selects Sim1Model. Any other value selects Sim2Model; for example,
                // ActiveSim 1 makes slot two current.
                if (infoResult.Value.ActiveSim == 0)
                {
                    Sim1Model.Active = true;
                    Sim1Model.RetryLeft = infoResult.Value.ActiveSimRetryLeft;
                    Sim1Model.SimLockEnabled = infoResult.Value.ActiveSimLockEnabled;
                    CurrentSimPinModel = Sim1Model;
                    Sim2Model.Active = false;
                }
                else
                {
                    Sim2Model.Active = true;
                    Sim2Model.RetryLeft = infoResult.Value.ActiveSimRetryLeft;
                    Sim2Model.SimLockEnabled = infoResult.Value.ActiveSimLockEnabled;
                    CurrentSimPinModel = Sim2Model;
                    Sim1Model.Active = false;
                }

                // Keyword status is requested only when the device reports support. A failed
                // status request is ignored and the previous flags stay.
                KeywordModel.KeywordSupported = infoResult.Value.KeywordSupported;

                if (KeywordModel.KeywordSupported)
                {
                    await _commandExecutor
                        .GetKeywordStatus(cancellationToken)
                        .OnSuccess(keywordInfo =>
                        {
                            KeywordModel.IsAuthorized = keywordInfo.IsAuthorized;
                            KeywordModel.IsLocked = keywordInfo.IsLocked;
                            KeywordModel.IsSecured = keywordInfo.IsSecured;
                            KeywordModel.RetryLeft = keywordInfo.RetryLeft;
                        });
                }

                Log.Info("Trying to list existing certificate files that are in device");
                var responseExistingCertFiles = await _commandExecutor.ListExistingCertificateFiles(cancellationToken);

                if (responseExistingCertFiles.IsFailure)
                {
                    Log.Error("Failed");
                    // ContinueWith runs whether the delay finishes or is cancelled, so
                    // cancellation does not throw here; the while condition then ends the loop.
                    await TaskEx.Delay(30000, cancellationToken)
                        .ContinueWith(task => Log.Info("Canceled during execution"));
                    continue;
                }

                // Rebuilding creates new item objects, so it is skipped when the paths match; the
                // existing items and their IsChecked flags then stay as they are.
                if (!AreModelAndResultEqual(responseExistingCertFiles.Value.Select(file => file.Path)))
                {
                    CertificateFilesModel.CertificatesInDevice = PopulateCertFileModel(responseExistingCertFiles.Value);
                }

                try
                {
                    // Up to five one-second waits. _skipWaiting is checked before each one, so a
                    // PIN operation takes effect within about a second.
                    for (var i = 0; i < 5; i++)
                    {
                        if (_skipWaiting)
                        {
                            break;
                        }

                        await TaskEx.Delay(1000, cancellationToken);
                    }

                    // Cleared after the pause whether or not it was cut short, so one operation
                    // shortens only one pause.
                    _skipWaiting = false;
                }
                catch (Exception ex)
                {
                    // A cancelled delay during the pause ends up here and stops the loop.
                    Log.Error("Security error.", ex);
                    break;
                }
            }
        }

        /// <summary>
        /// Builds a new collection in device order. Each item gets its position from a byte counter
        /// starting at 0, so three files get 0, 1 and 2, and a 257th file would wrap back to 0. The
        /// name is the last path segment from Path.GetFileName, and the type label comes from
        /// CertificatesUtils.
        /// </summary>
        private ObservableCollection<ExistingCertFileInDevice> PopulateCertFileModel(IEnumerable<CertificateInDeviceInfo> existingCertificateFiles)
        {
            var certFileInDeviceList = new ObservableCollection<ExistingCertFileInDevice>();
            byte counter = 0;
            foreach (var file in existingCertificateFiles)
            {
                var fileType = CertificatesUtils.GetSimplifiedNameFromType(file.Type);
                var fileName = Path.GetFileName(file.Path);

                certFileInDeviceList.Add(new ExistingCertFileInDevice(counter, fileType, fileName, file.Path, file.Type));
                counter++;
            }
            return certFileInDeviceList;
        }

        /// <summary>
        /// Returns false while the model list is null, which forces the first population. Otherwise
        /// SequenceEqual compares paths in order, so the same paths in a different order count as
        /// different and cause a rebuild. An empty device list matches an empty model list.
        /// </summary>
        private bool AreModelAndResultEqual(IEnumerable<string> certFilesInDevice)
        {
            if (CertificateFilesModel.CertificatesInDevice == null)
            {
                return false;
            }

            var modelList = CertificateFilesModel.CertificatesInDevice.Select(file => file.FullPath);
            return modelList.SequenceEqual(certFilesInDevice);
        }
    }
}
