using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using FMB.Configurator.DeviceInternalStatuses;
using SerialPortWrapper;
using SerialPortWrapper.Response;
using UI.Core;
using UI.Core.DeviceDataExport;
using UI.Core.EventMessenger;
using UI.Core.Events;
using UI.Core.Helpers.Enums;
using Xunit;

namespace FMB.Configurator.Tests
{
    /// <summary>
    /// The statuses page's jobs against the device stand-in, through the CommandExecutor members the page calls: the page's model
    /// holds its statuses as InternalStatus, whose Visibility is a PresentationCore type Mono lacks, so the page itself is not built
    /// here. The LLS fit is the page's own (static) code.
    /// </summary>
    public class DeviceInternalStatusesTests : IDisposable
    {
        private static readonly CancellationToken None = CancellationToken.None;
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "fmb-statuses-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(_folder))
            {
                Directory.Delete(_folder, true);
            }
        }

        // The I/O, OBD and LV-CAN reads of a refresh: DeviceStatusTests.IoObdAndLvcanStatusesAreTheDevicesValues.
        [Fact]
        public async Task ARefreshReadsTheStatusesSocketsAndOutputsThePageShows()
        {
            using (var device = new StandInDevice())
            {
                var executor = await Connect(device);
                var statuses = await executor.OnGetInternalStatus(None);
                // The statuses are already read, so the test disconnects before the assertions.
                await executor.OnDisconnectAsyncCommand(None);

                Assert.True(statuses.IsSuccess, statuses.Error);
                Assert.Equal(device.Device.Imei, Value(statuses.Value, 0x301));
                // Ids are written in hex where the test uses them that way; 519 and 520 below are
                // decimal.
                Assert.Equal((device.Device.Latitude, device.Device.Longitude), (Value(statuses.Value, 0x109), Value(statuses.Value, 0x10A)));
                Assert.Equal((device.Device.OperatorCode, device.Device.SignalLevel), (Value(statuses.Value, 0x202), Value(statuses.Value, 0x203)));
                Assert.Equal(device.Device.SentData, Value(statuses.Value, 0x220));
                Assert.Equal(device.Device.ServerIp + ":" + device.Device.ServerPort, new IPAddress((uint)Value(statuses.Value, 519)) + ":" + Value(statuses.Value, 520));
                // "00" with no output switched on; after output 2 is switched on, the same id
                // reads "01".
                Assert.Equal("00", Value(statuses.Value, 0x30F));
                Assert.Equal(device.Device.StatusProtocolVersion, Value(statuses.Value, 0x30D));
                Assert.Equal(device.Device.StatusFeatures, Value(statuses.Value, 0x310));
            }
        }

        [Fact]
        public async Task SwitchingAnOutputOnAndOffChangesTheDevicesOutputAndSensorIdsAreTheDevicesSensors()
        {
            using (var device = new StandInDevice())
            {
                var executor = await Connect(device);
                var on = await executor.ToggleOnDout(2, None);
                var onState = (device.Device.DigitalOutputs[2].On, Value((await executor.OnGetInternalStatus(None)).Value, 0x30F), Value((await executor.OnGetIoStatus(None)).Value, 50060));
                var off = await executor.ToggleOffDout(2, None);
                var offState = (device.Device.DigitalOutputs[2].On, Value((await executor.OnGetIoStatus(None)).Value, 50060));
                var lls = await executor.OnGetSensorsIds(SensorType.LlsFuel, None);
                var dallas = await executor.OnGetSensorsIds(SensorType.DallasTemperature, None);

                Assert.True(on.IsSuccess && off.IsSuccess, on.Error ?? off.Error);
                // The values are cast to object because Value returns object; the expected types
                // are the string "01" and a byte 1.
                Assert.Equal((true, (object)"01", (object)(byte)1), onState);
                Assert.Equal((false, (object)(byte)0), offState);
                Assert.Equal(device.Device.LlsFuelSensorIds, lls.Value);
                Assert.Equal(device.Device.DallasTemperatureSensorIds, dallas.Value);
            }
        }

        [Fact]
        public async Task ALogCaptureWritesTheDevicesLogLinesToTheExportFileCountingTheSecondsDown()
        {
            using (var device = new StandInDevice())
            {
                var executor = await Connect(device);
                var countdown = new List<int>();
                MessengerThread.Run(() => Messenger.Instance.Subscribe<CaptureLogEventArgs>(typeof(DeviceInternalStatusesTests), e => countdown.Add(e.TimeLeft)));
                var export = new LogExport("FMB920", device.Device.Imei, _folder);

                // A capture of 1.5 seconds is expected to report 2 and then 1 second left.
                var captured = await executor.CaptureLog(export, TimeSpan.FromSeconds(1.5), None);
                MessengerThread.Run(() => Messenger.Instance.UnSubscribe<CaptureLogEventArgs>(typeof(DeviceInternalStatusesTests)));

                Assert.True(captured.IsSuccess, captured.Error);
                Assert.Equal(device.Device.CapturedLog, File.ReadAllText(export.LogPath));
                Assert.Contains("[GSM] operator: " + device.Device.OperatorCode, File.ReadAllText(export.LogPath));
                Assert.Contains("[GPS] fix: 1", File.ReadAllText(export.LogPath));
                // When the capture ends, log capturing is switched off on the device.
                Assert.False(device.Device.LogCapturing);
                Assert.Equal(new[] { 2, 1 }, countdown);
            }
        }

        [Fact]
        public async Task AnAccelerometerCaptureWritesTheDevicesSamplesToTheExportFile()
        {
            using (var device = new StandInDevice())
            {
                var executor = await Connect(device);

                var captured = await executor.CaptureAccelerometer("FMB920", device.Device.Imei, _folder, 1, None);

                Assert.True(captured.IsSuccess, captured.Error);
                // The result is the path of the written file, which must be under the given
                // folder, with one "x;y;z" line for each sample.
                Assert.StartsWith(_folder, captured.Value);
                Assert.NotEmpty(device.Device.AccSamples);
                Assert.Equal(device.Device.AccSamples.Select(x => x.X + ";" + x.Y + ";" + x.Z), File.ReadAllLines(captured.Value));
            }
        }

        [Fact]
        public void TheLlsFitOfMeasurementsFromAKnownCubicGivesItsCoefficientsBack()
        {
            // Coefficients are in ascending powers: c0 + c1·x + c2·x² + c3·x³. At x = 120, for
            // example, this gives 2.5 + 90 − 43.2 + 34.56 = 83.86.
            double[] cubic = { 2.5, 0.75, -0.003, 0.00002 };
            var measurements = new[] { 0.0, 120, 250, 400, 610, 800, 1023 }
                .Select(x => new LlsMeasurement { DeviceValue = x, UserValue = cubic[0] + cubic[1] * x + cubic[2] * x * x + cubic[3] * x * x * x })
                .ToList();

            var fitted = DeviceInternalStatusesViewModel.FitLlsCoefficients(measurements);
            // Three points cannot determine four coefficients, so this fit must fail with the
            // message checked below.
            var tooFew = DeviceInternalStatusesViewModel.FitLlsCoefficients(measurements.Take(3));

            Assert.True(fitted.IsSuccess, fitted.Error);
            Assert.Equal(cubic.Length, fitted.Value.Length);
            for (int i = 0; i < cubic.Length; i++)
            {
                // The double third argument is an absolute tolerance, so each coefficient must
                // come back within 1e-9.
                Assert.Equal(cubic[i], fitted.Value[i], 1e-9);
            }
            Assert.Equal("At least 4 measurements with different sensor values are needed", tooFew.Error);
        }

        /// <summary>
        /// The same helper as in the file tests: it starts the messenger, connects over Bluetooth
        /// and fails the test with the connection error if the connection does not succeed.
        /// </summary>
        private static async Task<CommandExecutor> Connect(StandInDevice device)
        {
            MessengerThread.Run(() => { }); // the Messenger the executor reports progress to, started as App.OnStartup does
            var executor = new CommandExecutor();
            var connected = await executor.OnConnectAsyncCommand(device.Address, ConnectionType.BLUETOOTH, None);
            Assert.True(connected.IsSuccess, connected.Error);
            return executor;
        }

        private static object Value(List<ResponseValue> values, int id)
        {
            // Single throws if the id is missing or appears more than once, so either case fails
            // the calling test.
            return values.Single(x => x.Id == id).Value;
        }
    }
}
