/*
 * Forwards each user command to one connection manager chosen at connect time, and adds the parts
 * that span several device calls. These are multi-file uploads, downloads and deletions that stop
 * at the first failure, log and accelerometer captures with a per-second countdown, and saving the
 * configuration to a file. Progress reaches the interface through Messenger events, and firmware
 * and records transfer states are translated into the interface's own event types. The manager and
 * the port are shared state: a connect must come before any other command, because every
 * forwarding call goes to the manager that connect created.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using FMB.Portation;
using Jalterex.Firmware.Configuration;
using Jalterex.Firmware.Conventions;
using Jalterex.Firmware.Events;
using Jalterex.Functional;
using SerialPortWrapper;
using SerialPortWrapper.Response;
using UI.Core.Communication;
using UI.Core.Communication.ConnectionManagers;
using UI.Core.Communication.Events;
using UI.Core.Communication.Interfaces;
using UI.Core.Communication.Models.FileManagement;
using UI.Core.Communication.Responses.AdvancedResponses.Parsers;
using UI.Core.Conventions;
using UI.Core.DeviceDataExport;
using UI.Core.EventMessenger;
using UI.Core.Events;
using UI.Core.Factory;
using UI.Core.Helpers.Extensions;

namespace UI.Core
{
    /// <summary>
    /// Runs the program's device commands on the connection manager of the current connection:
    /// <see cref="SerialPortManager"/> for a cable (COM) port, <see cref="BlueToothManager"/> for a Bluetooth address.
    /// </summary>
    public class CommandExecutor : ICommunication, ISecurity, IDeviceInfo, IBluetoothDiscoverable, IInternalStatus
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Created anew by each OnConnectAsyncCommand(port, type, ct); only
        /// OnDisconnectAsyncCommand and OnRebootAsyncCommand check it for null before use.
        /// </summary>
        private IConnectionManager _connectionManager;
        /// <summary>
        /// The COM port name or Bluetooth address of the current connection, passed to connect,
        /// disconnect and SIM calls and stamped on every firmware event.
        /// </summary>
        private string _port;

        /// <summary>
        /// Raised only while OnReadRecordsAsyncCommand is running, from the records states relayed
        /// through Messenger.
        /// </summary>
        public event ReadRecordsEventHandler OnReadRecords;

        /// <summary>
        /// Connects to the device on <paramref name="port"/> (a COM port, or a Bluetooth address), leaving the previous connection.
        /// </summary>
        public async Task<Result> OnConnectAsyncCommand(string port, ConnectionType connectionType, CancellationToken cancellationToken)
        {
            // The previous manager is disconnected first and its result is ignored, so a failed
            // disconnect does not block the new connection; on the first call there is no manager
            // and this returns Ok.
            await OnDisconnectAsyncCommand(cancellationToken);
            _port = port;
            // BLUETOOTH selects the Bluetooth manager; every other connection type gets the serial
            // one.
            _connectionManager = connectionType == ConnectionType.BLUETOOTH ? (IConnectionManager)new BlueToothManager() : new SerialPortManager();
            // Subscribed before connecting, so firmware states from this manager reach
            // OnFirmwareTransmissionStateChanged for as long as it is in use.
            _connectionManager.OnTransmissionStateChanged += OnFirmwareTransmissionStateChanged;
            return await OnConnectAsyncCommand(cancellationToken, false);
        }

        /// <summary>
        /// Connects to the port of the current connection; <paramref name="reconnect"/> first closes what is left of the link (the device rebooted).
        /// </summary>
        public async Task<Result> OnConnectAsyncCommand(CancellationToken cancellationToken, bool reconnect)
        {
            // A reconnect after a reboot first closes the stale link on the same port; the outcome
            // of that close is ignored, and only the new connect's result is returned.
            if (reconnect)
            {
                await _connectionManager.Disconnect(_port, cancellationToken);
            }
            Log.InfoFormat("Connecting to {0}", _port);
            return await _connectionManager.Connect(_port, cancellationToken);
        }

        public async Task<Result> OnDisconnectAsyncCommand(CancellationToken cancellationToken)
        {
            // Nothing connected yet counts as success, so the connect path above can call this
            // unconditionally.
            if (_connectionManager == null)
            {
                return Result.Ok();
            }
            Log.InfoFormat("Disconnecting from {0}", _port);
            return await _connectionManager.Disconnect(_port, cancellationToken);
        }

        /// <summary>
        /// Reboots the device: it drops the link and answers again after a while (then OnConnectAsyncCommand(ct, true)).
        /// </summary>
        public Task<Result> OnRebootAsyncCommand(CancellationToken cancellationToken)
        {
            if (_connectionManager == null)
            {
                // Unlike the plain forwarders, a reboot with no manager fails with a Result
                // instead of throwing.
                return Task.FromResult(Result.Fail("Not connected"));
            }
            Log.InfoFormat("Rebooting the device on {0}", _port);
            return _connectionManager.Reboot(cancellationToken);
        }

        public Task<Result<DeviceInfo>> OnGetDeviceInfo(CancellationToken cancellationToken)
        {
            // The device info includes the IMEI that OnReadRecordsAsyncCommand passes to
            // ReadRecords.
            return _connectionManager.GetDeviceInfo(cancellationToken);
        }

        public Task<Result<List<ResponseValue>>> OnReadConfigurationAsyncCommand(CancellationToken cancellationToken)
        {
            return _connectionManager.ReadConfiguration(cancellationToken);
        }

        public Task<Result> OnStoreConfigurationAsyncCommand(Dictionary<int, object> propertyEntries, CancellationToken cancellationToken)
        {
            return _connectionManager.StoreConfiguration(propertyEntries, cancellationToken);
        }

        public Task<Result> OnResetToDefaultAsyncCommand(CancellationToken cancellationToken)
        {
            return _connectionManager.ResetToDefault(cancellationToken);
        }

        /// <summary>
        /// Writes the current values (PropertyVault) with the spec id, version and hardware version of the current configuration to
        /// <paramref name="filePath"/> as loading a configuration file reads it back: XML for *.config, else "id:value;" entries.
        /// </summary>
        public Task<Result> OnStoreConfigurationToFileAsyncCommand(string filePath, CancellationToken cancellationToken)
        {
            // Two lookups are chained: if either the configuration provider or the reading of the
            // current values fails, that failure becomes the result and the file is not touched.
            // Items are sorted by id, and values are written with the invariant culture, so 2.5 is
            // stored as '2.5' whatever the user's locale.
            Result<ConfigurationPortation> portation = ConfigurationProvider.Instance.Provide()
                .OnSuccess(configuration => PropertyVault.Default.GetCurrentValues().OnSuccess(values => new ConfigurationPortation
                {
                    SpecId = configuration.SpecId,
                    Version = configuration.Version,
                    HwVersion = configuration.HwVersion,
                    ConfigurationPortationItems = values.OrderBy(x => x.Key)
                        .Select(x => new ConfigurationPortationItem { Id = x.Key, Value = Convert.ToString(x.Value, CultureInfo.InvariantCulture) }).ToList(),
                }));
            // The extension test is ordinal and case-sensitive: 'settings.config' is written as
            // XML, but 'settings.CONFIG' or any other name goes to the 'id:value;' format. Both
            // writers run before the already completed task is returned.
            return Task.FromResult(portation.Match(
                value => string.Equals(Path.GetExtension(filePath), ".config", StringComparison.Ordinal)
                    ? FileStore.Instance.XmlSerialize(value, filePath)
                    : FileStore.Instance.SemiColonSeparatedSerialize(value, filePath),
                error => Result.Fail(error)));
        }

        /// <summary>
        /// Reads the device's records into <paramref name="fileInfo"/>, raising <see cref="OnReadRecords"/> as the transfer goes.
        /// </summary>
        public async Task<Result> OnReadRecordsAsyncCommand(FileInfo fileInfo, CancellationToken cancellationToken)
        {
            // Records progress comes through Messenger, not through the manager's event. The
            // handler is therefore subscribed for the length of this call and removed in finally,
            // even when reading fails or throws.
            Messenger.Instance.Subscribe<TransmissionEventArgs>(GetType(), OnRecordsTransmissionStateChanged);
            try
            {
                // The IMEI from the device info is passed to ReadRecords; if the info request
                // fails, no records are read and that failure is returned.
                return await _connectionManager.GetDeviceInfo(cancellationToken)
                    .OnSuccess(info => _connectionManager.ReadRecords(info.Imei, fileInfo, cancellationToken));
            }
            finally
            {
                Messenger.Instance.UnSubscribe<TransmissionEventArgs>(GetType());
            }
        }

        public async Task<FirmwareUpdateResult> OnUpdateFirmwareAsyncCommand(FirmwareConfiguration firmwareConfiguration, CancellationToken cancellationToken)
        {
            // The final Messenger event is End on success, or the description attribute of the
            // failure type otherwise; intermediate states arrive through
            // OnFirmwareTransmissionStateChanged during this await.
            FirmwareUpdateResult result = await _connectionManager.UpdateFirmware(firmwareConfiguration, cancellationToken);
            Messenger.Instance.Send(result.FirmwareUpdateResultType == FirmwareUpdateResultType.Ok
                ? new FirmwareUpdatedEventArgs(_port, FirmwareUpdateState.End)
                : new FirmwareUpdatedEventArgs(_port, result.FirmwareUpdateResultType.GetAttributeOfTypeDescription()));
            return result;
        }

        public Task<Result<KeywordInfo>> SetKeyword(string keyword, string keywordRepeat, CancellationToken cancellationToken)
        {
            return _connectionManager.SetKeyword(keyword, keywordRepeat, cancellationToken);
        }

        public Task<Result<KeywordInfo>> ChangeKeyword(string oldKeyword, string newKeyword, CancellationToken cancellationToken)
        {
            return _connectionManager.ChangeKeyword(oldKeyword, newKeyword, cancellationToken);
        }

        public Task<Result<KeywordInfo>> EnterKeyword(string keyword, CancellationToken cancellationToken)
        {
            return _connectionManager.EnterKeyword(keyword, cancellationToken);
        }

        public Task<Result<KeywordInfo>> RemoveKeyword(CancellationToken cancellationToken)
        {
            return _connectionManager.RemoveKeyword(cancellationToken);
        }

        public Task<Result<KeywordInfo>> GetKeywordStatus(CancellationToken cancellationToken)
        {
            return _connectionManager.GetKeywordStatus(cancellationToken);
        }

        public Task<Result<SimOperationInfo>> OnSimPinOperationAsyncCommand(SimPinOperationCode operationCode, string currentPin, string newPin, CancellationToken cancellationToken)
        {
            // Of the calls forwarded here, this is the only one that also passes the port.
            return _connectionManager.SimPinOperation(_port, operationCode, currentPin, newPin, cancellationToken);
        }

        public async Task<Result> UploadCertificateFilesToDevice(string[] filePaths, CancellationToken cancellationToken)
        {
            // Files are uploaded in order. The counter is 1-based, so the second of three files is
            // announced as 2 of 3 before its upload starts.
            for (int i = 0; i < filePaths.Length; i++)
            {
                string filePath = filePaths[i];
                Messenger.Instance.Send(new CertificatesUploadingFileEventArgs(i + 1, filePaths.Length));
                // The device is told about the file first, and the upload information it returns
                // drives the sending of the whole file, which is read into memory at once. The
                // first failure ends the loop; files already sent are not undone.
                Result result = await _connectionManager.NotifyDeviceWithUploading(filePath, cancellationToken)
                    .OnSuccess(uploadInfo => _connectionManager.HandleFileDataSending(File.ReadAllBytes(filePath), uploadInfo, cancellationToken));
                if (result.IsFailure)
                {
                    return result;
                }
            }
            return Result.Ok();
        }

        public Task<Result> DownloadCertificateFilesFromDevice(List<string> filePaths, string outputDirectory, CancellationToken cancellationToken)
        {
            // Certificates use the same per-file download path as dump files.
            return DownloadFiles(filePaths, outputDirectory, cancellationToken);
        }

        /// <summary>
        /// Downloads the device's dump files into the export's output directory (the statuses page's dump capture).
        /// </summary>
        public async Task<Result> DownloadDumpFilesFromDevice(DumpExport dumpExport, CancellationToken cancellationToken)
        {
            // The structure lists the dump folder and its file names; if it cannot be fetched,
            // that failure is returned before any folder is created.
            Result<FileDumpStructure> structure = await _connectionManager.GetDumpFilesStructure(cancellationToken);
            if (structure.IsFailure)
            {
                return structure;
            }
            Directory.CreateDirectory(dumpExport.OutputDirectory);
            // Root and name are joined with exactly one slash: '/dump/' or '/dump' with 'a.bin'
            // both give '/dump/a.bin'.
            List<string> filePaths = structure.Value.FileNames.ConvertAll(name => structure.Value.RootDirectory.TrimEnd('/') + "/" + name);
            return await DownloadFiles(filePaths, dumpExport.OutputDirectory, cancellationToken);
        }

        private async Task<Result> DownloadFiles(List<string> filePaths, string outputDirectory, CancellationToken cancellationToken)
        {
            for (int i = 0; i < filePaths.Count; i++)
            {
                // Each file is announced before it starts, with a 1-based index. The first failed
                // file stops the rest, and files already written stay in the output directory.
                Messenger.Instance.Send(new DownloadFileEventArgs(i + 1, filePaths.Count));
                Result result = await DownloadFile(filePaths[i], outputDirectory, cancellationToken);
                if (result.IsFailure)
                {
                    return result;
                }
            }
            return Result.Ok();
        }

        // One file: its chunks as the device sends them, the missing ones asked again, the completion status, then the file.
        private async Task<Result> DownloadFile(string filePath, string outputDirectory, CancellationToken cancellationToken)
        {
            // The download item starts with the chunks still to fetch, and DownloadChunks fills
            // them in. A failure in either step is returned before the completion status is sent.
            Result<DownloadItem> download = await _connectionManager.DownloadFileFromPath(filePath, cancellationToken)
                .OnSuccess(downloadItem => DownloadChunks(downloadItem, cancellationToken));
            if (download.IsFailure)
            {
                return download;
            }
            // The device is told whether the file arrived intact even when it did not; only after
            // that status is acknowledged is an invalid file reported.
            Result completed = await _connectionManager.SendDownloadCompletedAck(download.Value.IsValid, cancellationToken);
            if (completed.IsFailure)
            {
                return completed;
            }
            if (!download.Value.IsValid)
            {
                return Result.Fail($"{filePath} was not downloaded intact: its size or CRC does not match the device's");
            }
            // Only an intact file is written. It is named by the last segment of the device path,
            // so '/dump/a.bin' becomes 'a.bin' in the output directory, replacing any file of that
            // name.
            File.WriteAllBytes(Path.Combine(outputDirectory, Path.GetFileName(filePath)), download.Value.FileBytes);
            return Result.Ok();
        }

        private async Task<Result<DownloadItem>> DownloadChunks(DownloadItem downloadItem, CancellationToken cancellationToken)
        {
            // Each missing chunk is asked for once, in the item's order. The first chunk that
            // cannot be captured fails the whole file, and no retry is made here.
            foreach (int chunk in downloadItem.MissingChunks)
            {
                Result<DownloadChunk> result = await _connectionManager.CaptureDump(chunk, cancellationToken);
                if (result.IsFailure)
                {
                    return Result.Fail<DownloadItem>(result.Error);
                }
                downloadItem.AddChunck(result.Value);
            }
            return Result.Ok(downloadItem);
        }

        public async Task<Result> DeleteFilesFromDevice(IEnumerable<string> filePaths, CancellationToken cancellationToken)
        {
            foreach (string filePath in filePaths)
            {
                // The event is sent before each deletion; deletion stops at the first failure,
                // leaving the remaining paths untouched.
                Messenger.Instance.Send(new DeleteFileEventArgs(filePath));
                Result result = await _connectionManager.DeleteFilesFromDevice(filePath, cancellationToken);
                if (result.IsFailure)
                {
                    return result;
                }
            }
            return Result.Ok();
        }

        public Task<Result<List<CertificateInDeviceInfo>>> ListExistingCertificateFiles(CancellationToken cancellationToken)
        {
            return _connectionManager.ListExistingCertificateFiles(cancellationToken);
        }

        /// <summary>
        /// This call and the Bluetooth discovery and pairing commands below pass straight to the
        /// manager and return its BluetoothControlInfo unchanged.
        /// </summary>
        public Task<Result<BluetoothControlInfo>> EnableDiscoverable(CancellationToken cancellationToken)
        {
            return _connectionManager.EnableDiscoverable(cancellationToken);
        }

        public Task<Result<BluetoothControlInfo>> StartScan(CancellationToken cancellationToken)
        {
            return _connectionManager.StartScan(cancellationToken);
        }

        public Task<Result<BluetoothControlInfo>> StopScan(CancellationToken cancellationToken)
        {
            return _connectionManager.StopScan(cancellationToken);
        }

        public Task<Result<BluetoothControlInfo>> GetScanState(CancellationToken cancellationToken)
        {
            return _connectionManager.GetScanState(cancellationToken);
        }

        public Task<Result<BluetoothControlInfo>> GetDiscoveredList(CancellationToken cancellationToken)
        {
            return _connectionManager.GetDiscoveredList(cancellationToken);
        }

        public Task<Result<BluetoothControlInfo>> GetPairedList(CancellationToken cancellationToken)
        {
            return _connectionManager.GetPairedList(cancellationToken);
        }

        public Task<Result<BluetoothControlInfo>> StartPairing(string address, CancellationToken cancellationToken)
        {
            return _connectionManager.StartPairing(address, cancellationToken);
        }

        public Task<Result<BluetoothControlInfo>> GetPairingStatus(CancellationToken cancellationToken)
        {
            return _connectionManager.GetPairingStatus(cancellationToken);
        }

        public Task<Result<BluetoothControlInfo>> EnterPin(string pin, CancellationToken cancellationToken)
        {
            return _connectionManager.EnterPin(pin, cancellationToken);
        }

        public Task<Result<BluetoothControlInfo>> ClearAllPairedList(CancellationToken cancellationToken)
        {
            return _connectionManager.ClearAllPairedList(cancellationToken);
        }

        public Task<Result<BluetoothControlInfo>> ClearPairedByAddress(string address, CancellationToken cancellationToken)
        {
            return _connectionManager.ClearPairedByAddress(address, cancellationToken);
        }

        public Task<Result<List<ResponseValue>>> DiscoverBleDevices(CancellationToken cancellationToken)
        {
            return _connectionManager.DiscoverBleDevices(cancellationToken);
        }

        public Task<Result<List<ResponseValue>>> GetBleServices(byte[] address, CancellationToken cancellationToken)
        {
            return _connectionManager.GetBleServices(address, cancellationToken);
        }

        public Task<Result<List<ResponseValue>>> OnGetIoStatus(CancellationToken cancellationToken)
        {
            return _connectionManager.GetIoDeviceStatus(cancellationToken);
        }

        public Task<Result<List<ResponseValue>>> OnGetObdStatus(CancellationToken cancellationToken)
        {
            return _connectionManager.GetObdDeviceStatus(cancellationToken);
        }

        public Task<Result<List<ResponseValue>>> OnGetLvcanStatus(CancellationToken cancellationToken)
        {
            return _connectionManager.GetLvcanDeviceStatus(cancellationToken);
        }

        /// <summary>
        /// The ids of the sensors of <paramref name="sensorType"/> the device sees (the LLS controls offer them).
        /// </summary>
        public Task<Result<byte[]>> OnGetSensorsIds(Helpers.Enums.SensorType sensorType, CancellationToken cancellationToken)
        {
            return _connectionManager.GetSenorsIds(sensorType, cancellationToken);
        }

        public Task<Result<List<ResponseValue>>> OnGetInternalStatus(CancellationToken cancellationToken)
        {
            return _connectionManager.GetInternalDeviceStatus(cancellationToken);
        }

        public void UpdateProtocolVersion(Version protocolVersion)
        {
            // These settings go only to the current manager; a later connect creates a new manager
            // that has not received them.
            _connectionManager.UpdateProtocolVersion(protocolVersion);
        }

        public void UpdateStatusProtocolFeatures(StatusProtocolFeatures statusProtocolFeatures)
        {
            _connectionManager.UpdateStatusProtocolFeatures(statusProtocolFeatures);
        }

        public Task<Result> ResetSentData(CancellationToken cancellationToken)
        {
            return _connectionManager.ResetSentData(cancellationToken);
        }

        public Task<Result> ResetReceivedData(CancellationToken cancellationToken)
        {
            return _connectionManager.ResetReceivedData(cancellationToken);
        }

        public Task<Result> ResetSentSms(CancellationToken cancellationToken)
        {
            return _connectionManager.ResetSentSms(cancellationToken);
        }

        public Task<Result> ResetReceivedSms(CancellationToken cancellationToken)
        {
            return _connectionManager.ResetReceivedSms(cancellationToken);
        }

        public Task<Result> FormatMicroSd(CancellationToken cancellationToken)
        {
            return _connectionManager.FormatMicroSd(cancellationToken);
        }

        public Task<Result> ToggleOnDout(int id, CancellationToken cancellationToken)
        {
            return _connectionManager.ToggleOnDout(id, cancellationToken);
        }

        public Task<Result> ToggleOffDout(int id, CancellationToken cancellationToken)
        {
            return _connectionManager.ToggleOffDout(id, cancellationToken);
        }

        /// <summary>
        /// Captures the device's log for <paramref name="captureTime"/> into the export's log file, counting the seconds left down
        /// (<see cref="CaptureLogEventArgs"/>).
        /// </summary>
        public async Task<Result> CaptureLog(LogExport logExport, TimeSpan captureTime, CancellationToken cancellationToken)
        {
            // The capture task is started but not awaited, so the countdown runs while the capture
            // is in progress.
            Task<Result<StringBuilder>> capture = _connectionManager.CaptureLog(captureTime, cancellationToken);
            // The countdown ends when the time is up, the capture finishes or the token is
            // cancelled; awaiting the capture afterwards then yields its result or its failure.
            await CountDown(capture, captureTime, cancellationToken);
            Result<StringBuilder> log = await capture;
            if (log.IsFailure)
            {
                return log;
            }
            // The folder is created before writing, so a capture into a new export location does
            // not fail on a missing directory.
            Directory.CreateDirectory(logExport.OutputDirectory);
            // An existing file at LogPath is overwritten.
            File.WriteAllText(logExport.LogPath, log.Value.ToString());
            return Result.Ok();
        }

        /// <summary>
        /// Records the accelerometer for <paramref name="captureTime"/> seconds (counted down as the log capture) and writes the samples,
        /// "x;y;z" a line, into an <see cref="AccelerometerExport"/> under <paramref name="directory"/>; gives the file's path.
        /// </summary>
        public async Task<Result<string>> CaptureAccelerometer(string fmType, string imei, string directory, int captureTime, CancellationToken cancellationToken)
        {
            // The export supplies both the folder passed to UploadAccData and the file path the
            // samples are written to.
            var export = new AccelerometerExport(fmType, imei, directory);
            Result started = await _connectionManager.StartCaptureAcc(captureTime, cancellationToken);
            if (started.IsFailure)
            {
                return Result.Fail<string>(started.Error);
            }
            // Between the start and stop calls, only a delay of captureTime seconds is awaited.
            // Cancelling the token ends that delay early, and the stop command is still sent
            // afterwards.
            await CountDown(Task.Delay(TimeSpan.FromSeconds(captureTime), cancellationToken), TimeSpan.FromSeconds(captureTime), cancellationToken);
            Result stopped = await _connectionManager.StopCaptureAcc(cancellationToken);
            if (stopped.IsFailure)
            {
                return Result.Fail<string>(stopped.Error);
            }
            // Samples are fetched only after the capture is stopped. Any failure on start, stop or
            // upload is returned as a failed Result<string>, and no file is written.
            Result<List<AccResult>> samples = await _connectionManager.UploadAccData(imei, export.OutputDirectory, cancellationToken);
            if (samples.IsFailure)
            {
                return Result.Fail<string>(samples.Error);
            }
            // Only the given directory is created; the samples file goes to the export's LogPath.
            Directory.CreateDirectory(directory);
            // Formatted with the invariant culture, so any decimals use '.' regardless of the
            // user's locale; one line is written per sample, in the order received.
            File.WriteAllLines(export.LogPath, samples.Value.Select(sample => string.Format(CultureInfo.InvariantCulture, "{0};{1};{2}", sample.X, sample.Y, sample.Z)));
            return Result.Ok(export.LogPath);
        }

        // One CaptureLogEventArgs a second, with the whole seconds left, until the time is up or the capture has ended.
        private static async Task CountDown(Task capture, TimeSpan captureTime, CancellationToken cancellationToken)
        {
            // Whole seconds are rounded up, so 2.5 s sends 3, 2 and 1, about a second apart. The
            // loop stops early once the capture completes or the token is cancelled.
            for (int left = (int)Math.Ceiling(captureTime.TotalSeconds); left > 0 && !capture.IsCompleted && !cancellationToken.IsCancellationRequested; left--)
            {
                Messenger.Instance.Send(new CaptureLogEventArgs(left));
                // WhenAny returns when either the capture ends or a second passes; a cancelled
                // delay completes this wait without throwing.
                await Task.WhenAny(capture, Task.Delay(1000, cancellationToken));
            }
        }

        private void OnFirmwareTransmissionStateChanged(object sender, TransmissionEventArgs args)
        {
            // Several transfer states collapse into one interface state; states not listed here
            // send no event.
            switch (args.TransmissionState)
            {
                case TransmissionState.Initializing:
                case TransmissionState.TransmissionValidated:
                case TransmissionState.TransmissionAccepted:
                case TransmissionState.TransmissionUartCkecked:
                    Messenger.Instance.Send(new FirmwareUpdatedEventArgs(_port, FirmwareUpdateState.Initializing));
                    break;
                case TransmissionState.UARTBootModeEntered:
                    Messenger.Instance.Send(new FirmwareUpdatedEventArgs(_port, FirmwareUpdateState.UartMode));
                    break;
                case TransmissionState.PacketsBuilded:
                case TransmissionState.TransmissionStarted:
                    Messenger.Instance.Send(new FirmwareUpdatedEventArgs(_port, FirmwareUpdateState.TransmittionStart));
                    break;
                case TransmissionState.TransmissionProgressChanged:
                    // Progress carries the number from the event args rather than a fixed state.
                    Messenger.Instance.Send(new FirmwareUpdatedEventArgs(_port, args.Progress));
                    break;
                case TransmissionState.TransmissionDataTransmited:
                case TransmissionState.TransmissionEnded:
                    Messenger.Instance.Send(new FirmwareUpdatedEventArgs(_port, FirmwareUpdateState.TransmittionEnd));
                    break;
                // FileTransmitted is shown as Rebooting; the End event comes from
                // OnUpdateFirmwareAsyncCommand after the update returns.
                case TransmissionState.FileTransmitted:
                    Messenger.Instance.Send(new FirmwareUpdatedEventArgs(_port, FirmwareUpdateState.Rebooting));
                    break;
            }
        }

        private void OnRecordsTransmissionStateChanged(TransmissionEventArgs args)
        {
            // Maps records transfer states onto ReadRecordsEventArgs. Counts and progress are
            // passed on as the args' Progress value, and other states are dropped.
            switch (args.TransmissionState)
            {
                case TransmissionState.Started:
                    RaiseReadRecords(new ReadRecordsEventArgs(ReadRecordsState.Initializing));
                    break;
                case TransmissionState.Progress:
                    RaiseReadRecords(new ReadRecordsEventArgs(ReadRecordsState.TotalRecordsCount, args.Progress));
                    break;
                case TransmissionState.ProgressSkipped:
                    RaiseReadRecords(new ReadRecordsEventArgs(ReadRecordsState.CorruptedRecordsCount, args.Progress));
                    break;
                case TransmissionState.ProgressUpdated:
                    RaiseReadRecords(new ReadRecordsEventArgs(ReadRecordsState.Transmiting, args.Progress));
                    break;
                case TransmissionState.Stopped:
                    RaiseReadRecords(new ReadRecordsEventArgs(ReadRecordsState.TransmittionEnd));
                    break;
            }
        }

        private void RaiseReadRecords(ReadRecordsEventArgs args)
        {
            // With no subscriber the event is null and nothing is raised.
            OnReadRecords?.Invoke(this, args);
        }
    }
}
