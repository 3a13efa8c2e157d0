/*
 * Drives the device statuses page with one background loop: OnChangedInit starts it only for an
 * online device, and OnChangeCleanup cancels it. Each pass reads the internal statuses into the
 * model's keyed dictionary, then rebuilds the sockets and digital outputs from that same reply. It
 * then reads the I/O, OBD and LV-CAN values and keeps only those that no internal status claims. A
 * failed internal-status read skips the rest of the pass and waits 30 s instead of 5 s. The user
 * commands share one failure path, Failed, which logs and shows the error; resets and the SD
 * format reread the statuses at once on success.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using FMB.Configurator.DeviceInternalStatuses.Sockets;
using FMB.Configurator.DeviceInternalStatuses.Sockets.Model;
using FMB.Configurator.Properties;
using Jalterex.Functional;
using Jalterex.WPF.Base;
using log4net;
using MathNet.Numerics;
using Microsoft.Win32;
using Newtonsoft.Json;
using SerialPortWrapper.Response;
using UI.Core;
using UI.Core.Communication.Events;
using UI.Core.Config;
using UI.Core.Conventions;
using UI.Core.Device;
using UI.Core.DeviceDataExport;
using UI.Core.EventMessenger;
using UI.Core.Helpers.Enums;

namespace FMB.Configurator.DeviceInternalStatuses
{
    /// <summary>
    /// The connected device's statuses page: while it is shown and the device is online it reads the internal statuses, sockets, I/O,
    /// OBD and LV-CAN values again and again; it resets the counters, formats the SD card, switches the digital outputs, captures the
    /// log, the dump files and the accelerometer, exports the statuses to JSON and calibrates an LLS fuel sensor.
    /// </summary>
    public class DeviceInternalStatusesViewModel : ViewModel
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Id of the internal status whose string value holds one '0' or '1' character per digital
        /// output; UpdateDouts parses it.
        /// </summary>
        private const ushort DoutKey = 0x30F;
        /// <summary>
        /// Pause between passes in milliseconds: 5 s after a successful read, 30 s (RetryPeriod)
        /// after a failed internal-status read.
        /// </summary>
        private const int RefreshPeriod = 5000;
        private const int RetryPeriod = 30000;
        /// <summary>
        /// Display texts for an output's state; OnToggleDout also compares against On, so a state
        /// with any other text counts as off.
        /// </summary>
        private const string On = "On";
        private const string Off = "Off";

        /// <summary>
        /// Found under the resource key CommandExecutor and used through IInternalStatus for every
        /// device read and command here.
        /// </summary>
        private readonly IInternalStatus _commandExecutor;
        private readonly CurrentDevice _currentDevice;
        /// <summary>
        /// Rebuilds the socket models from each internal-status reply.
        /// </summary>
        private readonly MapSocketModel _socketMapper = new MapSocketModel();
        /// <summary>
        /// Non-null only while a loop started by OnChangedInit runs; its token is what stops that
        /// loop.
        /// </summary>
        private CancellationTokenSource _refresh;
        /// <summary>
        /// Id-to-name cache, built once by IoName on first use and kept for the life of this
        /// instance.
        /// </summary>
        private Dictionary<int, string> _ioNames;
        private DeviceInternalStatusesModel _model;

        /// <summary>
        /// The four counter resets share Reset, which rereads the statuses after success; the
        /// open-folder commands open whatever directory the last successful capture stored.
        /// </summary>
        public DeviceInternalStatusesViewModel()
        {
            _commandExecutor = ResourceLocator.Find<CommandExecutor>("CommandExecutor");
            _currentDevice = ResourceLocator.Find<CurrentDevice>(nameof(CurrentDevice));
            Model = new DeviceInternalStatusesModel { Sockets = new ObservableCollection<SocketsModelBase>() };
            Douts = new ObservableCollection<Dout>();

            ResetSentDataAsyncCommand = new AsyncCommand(ct => Reset(_commandExecutor.ResetSentData, ct));
            ResetReceivedDataAsyncCommand = new AsyncCommand(ct => Reset(_commandExecutor.ResetReceivedData, ct));
            ResetSentSmsAsyncCommand = new AsyncCommand(ct => Reset(_commandExecutor.ResetSentSms, ct));
            ResetReceivedSmsAsyncCommand = new AsyncCommand(ct => Reset(_commandExecutor.ResetReceivedSms, ct));
            FormatSdCardCommand = new RelayCommand(OnFormatSdCard);
            ToggleDoutCommand = new RelayCommand<Dout>(OnToggleDout);
            CaptureLogAsyncCommand = new AsyncCommand(OnCaptureLog);
            CaptureDumpAsyncCommand = new AsyncCommand(OnCaptureDump);
            CaptureAccAsyncCommand = new AsyncCommand(OnCaptureAcc);
            OpenLogCaptureDirCommand = new RelayCommand(() => OpenFolder(Model.LogCaptureDir));
            OpenDumpCaptureDirCommand = new RelayCommand(() => OpenFolder(Model.DumpCaptureDir));
            OpenAccCaptureDirCommand = new RelayCommand(() => OpenFolder(Model.AccCaptureDir));
            ExportStatusesCommand = new RelayCommand(OnExportStatuses);
            CalculateLlsCoefficientsCommand = new RelayCommand(OnCalculateLlsCoefficients);
        }

        public DeviceInternalStatusesModel Model
        {
            get { return _model; }
            set { SetProperty(ref _model, value); }
        }

        /// <summary>
        /// The digital outputs (status 0x30F), each switched with <see cref="ToggleDoutCommand"/>.
        /// </summary>
        public ObservableCollection<Dout> Douts { get; }

        public AsyncCommand ResetSentDataAsyncCommand { get; }
        public AsyncCommand ResetReceivedDataAsyncCommand { get; }
        public AsyncCommand ResetSentSmsAsyncCommand { get; }
        public AsyncCommand ResetReceivedSmsAsyncCommand { get; }
        public RelayCommand FormatSdCardCommand { get; }
        public RelayCommand<Dout> ToggleDoutCommand { get; }
        public AsyncCommand CaptureLogAsyncCommand { get; }
        public AsyncCommand CaptureDumpAsyncCommand { get; }
        public AsyncCommand CaptureAccAsyncCommand { get; }
        public RelayCommand OpenLogCaptureDirCommand { get; }
        public RelayCommand OpenDumpCaptureDirCommand { get; }
        public RelayCommand OpenAccCaptureDirCommand { get; }
        public RelayCommand ExportStatusesCommand { get; }
        public RelayCommand CalculateLlsCoefficientsCommand { get; }

        public override void OnChangedInit()
        {
            // A loop that is already running, or a configuration that is not online, means there
            // is nothing to start; this guard keeps two loops from polling at once.
            if (_refresh != null || _currentDevice.ConfigurationType != ConfigurationType.Online)
            {
                return;
            }

            _refresh = new CancellationTokenSource();
            RunRefresh(_refresh.Token);
        }

        public override void OnChangeCleanup()
        {
            // Cancelling ends the loop at its next await or loop check; clearing the field lets a
            // later OnChangedInit start a fresh loop.
            _refresh?.Cancel();
            _refresh = null;
        }

        /// <summary>
        /// The A0…A3 of A0 + A1·x + A2·x² + A3·x³, the fuel (user value) at the sensor's reading x (device value), fitted to the
        /// measurements by least squares; it takes four readings that differ.
        /// </summary>
        public static Result<double[]> FitLlsCoefficients(IEnumerable<LlsMeasurement> measurements)
        {
            // The sequence is materialized once because it is enumerated three times below.
            LlsMeasurement[] points = measurements.ToArray();
            // Distinct readings are counted, not points: readings 10, 10, 20, 30 give three and
            // fail, because a cubic needs four different x values.
            if (points.Select(point => point.DeviceValue).Distinct().Count() < 4)
            {
                return Result.Fail<double[]>("At least 4 measurements with different sensor values are needed");
            }
            // Fit.Polynomial with order 3 returns the coefficients lowest power first, matching
            // A0…A3; for (0,0), (1,1), (2,8), (3,27) it gives about 0, 0, 0, 1.
            return Result.Ok(Fit.Polynomial(points.Select(point => point.DeviceValue).ToArray(), points.Select(point => point.UserValue).ToArray(), 3));
        }

        /// <summary>
        /// The method is async void, so the loop runs detached from its caller; every exception
        /// must therefore be caught here, and cancellation is caught silently.
        /// </summary>
        private async void RunRefresh(CancellationToken cancellationToken)
        {
            try
            {
                // The LLS sensor list is read once per loop start; if the read fails, the model
                // keeps its earlier list.
                Result<byte[]> sensors = await _commandExecutor.OnGetSensorsIds(SensorType.LlsFuel, cancellationToken);
                if (sensors.IsSuccess)
                {
                    Model.LlsSensors = new ObservableCollection<LlsSensor>(sensors.Value.Select(id => new LlsSensor(id, "LLS " + id)));
                }

                while (!cancellationToken.IsCancellationRequested)
                {
                    Result refreshed = await Refresh(cancellationToken);
                    if (refreshed.IsFailure)
                    {
                        Log.WarnFormat("Failed to read the device's statuses, again in {0} s: {1}", RetryPeriod / 1000, refreshed.Error);
                    }
                    // Cancellation during this delay throws OperationCanceledException, which ends
                    // the loop through the catch below.
                    await TaskEx.Delay(refreshed.IsSuccess ? RefreshPeriod : RetryPeriod, cancellationToken);
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception exception)
            {
                Log.Error("The statuses refresh failed", exception);
            }
        }

        private async Task<Result> Refresh(CancellationToken cancellationToken)
        {
            // Everything below depends on this reply, so a failure is returned at once and the
            // caller waits the retry period.
            Result<List<ResponseValue>> statuses = await _commandExecutor.OnGetInternalStatus(cancellationToken);
            if (statuses.IsFailure)
            {
                return statuses;
            }
            foreach (ResponseValue value in statuses.Value)
            {
                // Values with ids the dictionary lacks are skipped here, but they still reach the
                // socket mapper and the protocol update below.
                UpdateStatus(value);
            }
            Model.Sockets = _socketMapper.Map(statuses.Value);
            _currentDevice.UpdateStatusProtocol(statuses.Value, _commandExecutor);
            // A null or non-string value becomes an empty string, which removes every output.
            UpdateDouts(Model.InternalStatuses[DoutKey].Value as string ?? string.Empty);
            Model.ShowStatuses = true;

            // A failed I/O read leaves the previous I/O list in place.
            Result<List<ResponseValue>> io = await _commandExecutor.OnGetIoStatus(cancellationToken);
            if (io.IsSuccess)
            {
                Model.IoItemStatuses = ToStatuses(io.Value, InternalStatusGroup.IoInfo);
            }

            var external = new List<ResponseValue>();
            // OBD is read first, then LV-CAN; a source that fails is skipped, so the list holds
            // only the sources that answered.
            foreach (Func<CancellationToken, Task<Result<List<ResponseValue>>>> read in new Func<CancellationToken, Task<Result<List<ResponseValue>>>>[] { _commandExecutor.OnGetObdStatus, _commandExecutor.OnGetLvcanStatus })
            {
                Result<List<ResponseValue>> values = await read(cancellationToken);
                if (values.IsSuccess)
                {
                    external.AddRange(values.Value);
                }
            }
            // This list is always replaced, so if both reads fail it becomes empty.
            Model.IoItemExternalStatuses = ToStatuses(external, InternalStatusGroup.ObdLvcanInfo);
            // The optional reads never make the pass fail.
            return Result.Ok();
        }

        // A value whose key the model knows goes to its status; false for the others.
        private bool UpdateStatus(ResponseValue value)
        {
            InternalStatus status;
            // The id is cast to ushort because the dictionary uses that key type.
            if (!Model.InternalStatuses.TryGetValue((ushort)value.Id, out status))
            {
                return false;
            }
            status.Value = value.Value;
            // An internal status is shown once any value has arrived for it.
            status.Visibility = Visibility.Visible;
            return true;
        }

        // The I/O, OBD and LV-CAN values the internal statuses do not hold, named as the configuration names its I/O elements.
        private ObservableCollection<InternalStatus> ToStatuses(IEnumerable<ResponseValue> values, InternalStatusGroup group)
        {
            // UpdateStatus runs inside the filter, so a value that matches an internal status
            // updates that status and is left out of this list; the rest become new statuses of
            // the given group.
            return new ObservableCollection<InternalStatus>(values.Where(value => !UpdateStatus(value)).Select(value => new InternalStatus(IoName(value.Id), value.Value, group)));
        }

        private string IoName(int id)
        {
            // Built on the first lookup from the current configuration's I/O items; a
            // configuration error caches an empty map, so ids then show as plain numbers.
            if (_ioNames == null)
            {
                // When several items share an IoId, the first item's name wins.
                _ioNames = ConfigurationProvider.Instance.GetCurrentConfiguration().Match(
                    configuration => configuration.GeneratedViewsList.OfType<IoConfiguration>().SelectMany(io => io.IoItems)
                        .GroupBy(item => item.IoId).ToDictionary(items => items.Key, items => items.First().Name),
                    error => new Dictionary<int, string>());
            }
            string name;
            return _ioNames.TryGetValue(id, out name) ? name : id.ToString();
        }

        // One output per character of the status, '1' when it is on.
        private void UpdateDouts(string states)
        {
            // Trailing outputs are removed first so the indices stay aligned; for example, "101"
            // after "1011" drops output 3 and sets outputs 0, 1 and 2 to On, Off and On.
            while (Douts.Count > states.Length)
            {
                Douts.RemoveAt(Douts.Count - 1);
            }
            for (int i = 0; i < states.Length; i++)
            {
                if (i == Douts.Count)
                {
                    // Outputs are created as needed, with Id equal to their character position.
                    Douts.Add(new Dout { Id = i });
                }
                Douts[i].State = states[i] == '1' ? On : Off;
            }
        }

        private async void OnToggleDout(Dout dout)
        {
            // Any state other than On is treated as off, so the request turns the output on.
            bool on = dout.State != On;
            Result toggled = on
                ? await _commandExecutor.ToggleOnDout(dout.DisplayId, CancellationToken.None)
                : await _commandExecutor.ToggleOffDout(dout.DisplayId, CancellationToken.None);
            if (!Failed(toggled, "Failed to switch DOUT" + dout.DisplayId))
            {
                // The local state changes only on success; the next refresh overwrites it with
                // what the device reports.
                dout.State = on ? On : Off;
            }
        }

        private async Task Reset(Func<CancellationToken, Task<Result>> reset, CancellationToken cancellationToken)
        {
            // A successful reset rereads the statuses at once, so the counters show their new
            // values before the next 5 s pass; the result of that refresh is ignored.
            if (!Failed(await reset(cancellationToken), "Failed to reset"))
            {
                await Refresh(cancellationToken);
            }
        }

        private void OnFormatSdCard()
        {
            // Formatting runs only from the Yes callback, without cancellation; No does nothing.
            Messenger.Instance.Send(CallbackNotificationEventArgs.YesNo("Do you really want to format the SD card? Its files will be lost.", "Format SD card",
                async answer => await Reset(_commandExecutor.FormatMicroSd, CancellationToken.None), () => { }));
        }

        private async Task OnCaptureLog(CancellationToken cancellationToken)
        {
            // The capture is announced together with its command before it starts.
            Messenger.Instance.Send(CommandExecutionNotificationEventArgs.LogCapture(CaptureLogAsyncCommand));
            // Log and dump captures share one directory setting and differ only in their default
            // subfolder.
            var export = new LogExport(_currentDevice.FmType, _currentDevice.Imei, CaptureDirectory(Settings.Default.LogCaptureDumpDir, "Logs"));
            Result captured = await _commandExecutor.CaptureLog(export, TimeSpan.FromSeconds(Settings.Default.LogCaptureTime), cancellationToken);
            if (!Failed(captured, "Failed to capture the log"))
            {
                // The directory is stored only after success; the open-folder command then uses
                // it.
                Model.LogCaptureDir = export.OutputDirectory;
                Model.ShowLogOpen = true;
                Messenger.Instance.Send(MessageNotificationEventArgs.Success("The log was saved to " + export.LogPath));
            }
        }

        private async Task OnCaptureDump(CancellationToken cancellationToken)
        {
            Messenger.Instance.Send(CommandExecutionNotificationEventArgs.DumpCapture(CaptureDumpAsyncCommand));
            var export = new DumpExport(_currentDevice.FmType, _currentDevice.Imei, CaptureDirectory(Settings.Default.LogCaptureDumpDir, "Dumps"));
            Result downloaded = await _commandExecutor.DownloadDumpFilesFromDevice(export, cancellationToken);
            if (!Failed(downloaded, "Failed to download the dump files"))
            {
                Model.DumpCaptureDir = export.OutputDirectory;
                Model.ShowDumpOpen = true;
                Messenger.Instance.Send(MessageNotificationEventArgs.Success("The dump files were saved to " + export.OutputDirectory));
            }
        }

        private async Task OnCaptureAcc(CancellationToken cancellationToken)
        {
            Messenger.Instance.Send(CommandExecutionNotificationEventArgs.AccCapture(CaptureAccAsyncCommand));
            string directory = CaptureDirectory(Settings.Default.AccCaptureDir, "Accelerometer");
            // The returned text names where the data was saved and is shown in the message, while
            // the model keeps the directory.
            Result<string> captured = await _commandExecutor.CaptureAccelerometer(_currentDevice.FmType, _currentDevice.Imei, directory, Settings.Default.AccCaptureTime, cancellationToken);
            if (!Failed(captured, "Failed to capture the accelerometer"))
            {
                Model.AccCaptureDir = directory;
                Model.ShowAccOpen = true;
                Messenger.Instance.Send(MessageNotificationEventArgs.Success("The accelerometer data was saved to " + captured.Value));
            }
        }

        private static string CaptureDirectory(string setting, string defaultFolder)
        {
            // A null or empty setting falls back to a folder beside the executable, such as the
            // base directory plus Logs.
            return string.IsNullOrEmpty(setting) ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, defaultFolder) : setting;
        }

        private static void OpenFolder(string folder)
        {
            try
            {
                // Errors are only logged, not shown to the user.
                Process.Start(folder);
            }
            catch (Exception exception)
            {
                Log.Error("Failed to open " + folder, exception);
            }
        }

        private void OnExportStatuses()
        {
            // A mapping failure stops the export before any dialog opens.
            Result<Statuses> statuses = new StatusesMapper(Model.InternalStatuses, Model.IoItemStatuses, Model.IoItemExternalStatuses, Model.Sockets).GetStatuses();
            if (Failed(statuses, "Failed to export the statuses"))
            {
                return;
            }
            // The suggested file name joins the local time with underscores between its fields,
            // the device type and the IMEI.
            var dialog = new SaveFileDialog
            {
                Title = "Save statuses to file",
                Filter = "JSON (*.json)|*.json",
                FileName = string.Format("{0:yyyy_MM_dd_HH_mm_ss}_{1}_{2}_Statuses.json", DateTime.Now, _currentDevice.FmType, _currentDevice.Imei),
            };
            // ShowDialog returns bool?, so == true treats both cancel (false) and null as no save.
            if (dialog.ShowDialog() == true)
            {
                // An existing file is overwritten with indented JSON.
                File.WriteAllText(dialog.FileName, JsonConvert.SerializeObject(statuses.Value, Formatting.Indented));
            }
        }

        private void OnCalculateLlsCoefficients()
        {
            // Uses every measurement entered in the model; the rules for the fit are in
            // FitLlsCoefficients.
            Result<double[]> coefficients = FitLlsCoefficients(Model.LlsMeasurements);
            if (!Failed(coefficients, "Failed to calibrate the LLS sensor"))
            {
                // Indices 0 to 3 are the constant, linear, square and cube terms.
                Model.A0Coefficient = coefficients.Value[0];
                Model.A1Coefficient = coefficients.Value[1];
                Model.A2Coefficient = coefficients.Value[2];
                Model.A3Coefficient = coefficients.Value[3];
            }
        }

        // A failure is logged and shown; true then.
        private static bool Failed(Result result, string what)
        {
            if (result.IsSuccess)
            {
                return false;
            }
            // The log gets the context text, while the user sees only the error itself.
            Log.ErrorFormat("{0}: {1}", what, result.Error);
            Messenger.Instance.Send(MessageNotificationEventArgs.Failure(result.Error));
            return true;
        }
    }
}
