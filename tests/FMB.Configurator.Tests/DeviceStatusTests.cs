/*
 * Drives StandInDevice over Bluetooth, through either a CommandExecutor or a bare
 * BlueToothManager, and compares what comes back with the values the device object holds. Each
 * test owns its device and connection inside a using block. It reads everything it needs before
 * disconnecting, so the asserts run on results already captured. The Value helper picks one
 * ResponseValue by id. The last test flips the device's BadCrcReplies and Silent flags between
 * calls to check the error message each kind of failure produces.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using SerialPortWrapper;
using SerialPortWrapper.Response;
using UI.Core;
using UI.Core.Communication;
using UI.Core.Communication.ConnectionManagers;
using UI.Core.Helpers.Enums;
using Xunit;

namespace FMB.Configurator.Tests
{
    /// <summary>
    /// Statuses, counters, outputs, sensors, the tracker's Bluetooth, BLE and capture over the advanced protocol, against the
    /// device stand-in: through CommandExecutor where it offers the member (it creates the BlueToothManager), else through a
    /// BlueToothManager connected as the executor connects it.
    /// </summary>
    public class DeviceStatusTests
    {
        /// <summary>
        /// Passed wherever a call needs a token but the test never cancels.
        /// </summary>
        private static readonly CancellationToken None = CancellationToken.None;

        [Fact]
        public async Task IoObdAndLvcanStatusesAreTheDevicesValues()
        {
            using (var device = new StandInDevice())
            {
                var executor = await ConnectExecutor(device);
                var io = await executor.OnGetIoStatus(None);
                var obd = await executor.OnGetObdStatus(None);
                var lvcan = await executor.OnGetLvcanStatus(None);
                await executor.OnDisconnectAsyncCommand(None);

                // All three reads are checked in one assert, and the message is the first non-null
                // error, so a failure shows which read failed.
                Assert.True(io.IsSuccess && obd.IsSuccess && lvcan.IsSuccess, io.Error ?? obd.Error ?? lvcan.Error);
                // Each value is compared by id with the dictionary the device answered from, so
                // the test holds no literal values.
                Assert.Equal(device.Device.IoStatus[50020], Value(io.Value, 50020));
                Assert.Equal(device.Device.ObdStatus[0x226], Value(obd.Value, 0x226));
                Assert.Equal(device.Device.LvcanStatus[61000], Value(lvcan.Value, 61000));
            }
        }

        [Fact]
        public async Task ResetCountersReadBackZeroAndFormattingEmptiesTheSdCard()
        {
            using (var device = new StandInDevice())
            {
                var manager = await Connect(device);
                // The four resets and the SD format share the Func<CancellationToken,
                // Task<Result>> shape, so they run in one loop in this order, and each must
                // succeed before the status is read.
                foreach (var reset in new Func<CancellationToken, Task<Jalterex.Functional.Result>>[] { manager.ResetSentData, manager.ResetReceivedData, manager.ResetSentSms, manager.ResetReceivedSms, manager.FormatMicroSd })
                {
                    var done = await reset(None);
                    Assert.True(done.IsSuccess, done.Error);
                }
                var status = await manager.GetInternalDeviceStatus(None);

                Assert.True(status.IsSuccess, status.Error);
                // The counters come back typed, the first two as uint and the last two as ushort,
                // so the boxed 0u and (ushort)0 are needed for Equal to match them.
                Assert.Equal(new object[] { 0u, 0u, (ushort)0, (ushort)0 }, new[] { 0x220, 0x221, 0x222, 0x223 }.Select(id => Value(status.Value, id)));
                Assert.Empty(device.Device.SdCardFiles);
                // Formatting is checked twice: on the device's file list, and on the status, where
                // ids 0x30A and 0x30B must now report the same value.
                Assert.Equal(Value(status.Value, 0x30B), Value(status.Value, 0x30A));
            }
        }

        [Fact]
        public async Task TrackersScanFindsItsNeighboursPairingWithAPinListsThemAndClearingEmptiesTheList()
        {
            using (var device = new StandInDevice())
            {
                var executor = await ConnectExecutor(device);
                // The first neighbour supplies the address to pair with, the name expected in the
                // paired list and the PIN that answers the prompt.
                var (address, name, pin) = device.Device.BluetoothNeighbours[0];
                // Value is cast to the concrete reply type, so a reply of another type throws
                // InvalidCastException and fails the test.
                Assert.True(((BluetoothControlInfoDefault)(await executor.EnableDiscoverable(None)).Value).Success);
                Assert.True(((BluetoothControlInfoDefault)(await executor.StartScan(None)).Value).Success);
                var scanning = (BluetoothControlInfoScanState)(await executor.GetScanState(None)).Value;
                var found = (BluetoothControlInfoDevList)(await executor.GetDiscoveredList(None)).Value;
                await executor.StopScan(None);
                var stopped = (BluetoothControlInfoScanState)(await executor.GetScanState(None)).Value;
                // The pairing state is read before and after the PIN is entered, and the asserts
                // expect 2 and then 4.
                await executor.StartPairing(address, None);
                var asking = (BluetoothControlInfoPairingState)(await executor.GetPairingStatus(None)).Value;
                var entered = (BluetoothControlInfoDefault)(await executor.EnterPin(pin, None)).Value;
                var pairedState = (BluetoothControlInfoPairingState)(await executor.GetPairingStatus(None)).Value;
                var paired = (BluetoothControlInfoDevList)(await executor.GetPairedList(None)).Value;
                var removed = (BluetoothControlInfoDefault)(await executor.ClearPairedByAddress(address, None)).Value;
                // After the removal by address, the neighbour is paired again so that
                // ClearAllPairedList has an entry to empty.
                await executor.StartPairing(address, None);
                await executor.EnterPin(pin, None);
                await executor.ClearAllPairedList(None);
                var cleared = (BluetoothControlInfoDevList)(await executor.GetPairedList(None)).Value;
                await executor.OnDisconnectAsyncCommand(None);

                Assert.True(scanning.Running);
                // The discovered list must map every neighbour's address to its name.
                Assert.Equal(device.Device.BluetoothNeighbours.ToDictionary(x => x.Address, x => x.Name), found.List);
                Assert.False(stopped.Running);
                Assert.Equal(2, asking.State);
                Assert.True(entered.Success);
                Assert.Equal(4, pairedState.State);
                Assert.Equal(new Dictionary<string, string> { [address] = name }, paired.List);
                Assert.True(removed.Success);
                Assert.Empty(cleared.List);
            }
        }

        [Fact]
        public async Task BleScanAndServicesAreTheDevicesSeenAndTheirUuids()
        {
            using (var device = new StandInDevice())
            {
                var executor = await ConnectExecutor(device);
                var seen = await executor.DiscoverBleDevices(None);
                var sensor = device.Device.BleDevices[0];
                // The seen values come as address, RSSI and name for each device in order, so the
                // first value is the first device's address bytes.
                var services = await executor.GetBleServices((byte[])seen.Value[0].Value, None);
                await executor.OnDisconnectAsyncCommand(None);

                Assert.True(seen.IsSuccess && services.IsSuccess, seen.Error ?? services.Error);
                Assert.Equal(device.Device.BleDevices.SelectMany(x => new object[] { x.Address, x.Rssi, x.Name }), seen.Value.Select(x => x.Value));
                // Each service is expected as a UUID tagged 4, followed by a UUID tagged 6 and a
                // properties value tagged 7 for each characteristic; the reply is flattened to key
                // and value in turn to compare.
                var expected = sensor.Services.SelectMany(service => new object[] { (ushort)4, service.Key }
                    .Concat(service.Value.SelectMany(c => new object[] { (ushort)6, c.Uuid, (ushort)7, c.Properties })));
                Assert.Equal(expected, services.Value.SelectMany(x => new[] { x.Key, x.Value }));
                // A fresh, unconnected BlueToothManager given an empty address returns "Invalid
                // command".
                Assert.Equal("Invalid command", (await new BlueToothManager().BleServicesRead(new byte[0], None)).Error);
            }
        }

        [Fact]
        public async Task BadCrcErrorResponseAndSilenceAreFailuresWithTheirMessages()
        {
            using (var device = new StandInDevice())
            {
                var manager = await Connect(device);
                // The flag is set around one call only, so the next call gets a valid frame again.
                device.Device.BadCrcReplies = true;
                var badCrc = await manager.GetIoDeviceStatus(None);
                device.Device.BadCrcReplies = false;
                // Output 9 is answered by the device with an error, and the failure carries the
                // device's own text.
                var refused = await manager.ToggleOnDout(9, None);
                device.Device.Silent = true;
                var watch = Stopwatch.StartNew();
                // The token cancels after 500 ms, and the 400 to 5000 ms range checks that the
                // call waited for it rather than failing at once or hanging.
                using (var cancellation = new CancellationTokenSource(500))
                {
                    var silence = await manager.GetIoDeviceStatus(cancellation.Token);

                    Assert.Equal("Failed to get IoInfoResponse", silence.Error);
                    Assert.InRange(watch.ElapsedMilliseconds, 400, 5000);
                }
                Assert.Equal("CRC of the IoInfoResponse frame is invalid", badCrc.Error);
                Assert.Equal("The device answered with an error unknown output 9", refused.Error);
            }
        }

        /// <summary>
        /// Connects a bare manager and fails the test with the connection error if it does not
        /// succeed.
        /// </summary>
        private static async Task<BlueToothManager> Connect(StandInDevice device)
        {
            var manager = new BlueToothManager();
            var connected = await manager.Connect(device.Address, None);
            Assert.True(connected.IsSuccess, connected.Error);
            return manager;
        }

        // An executor of its own: the located one is shared by the tests that run at the same time.
        private static async Task<CommandExecutor> ConnectExecutor(StandInDevice device)
        {
            var executor = new CommandExecutor();
            var connected = await executor.OnConnectAsyncCommand(device.Address, ConnectionType.BLUETOOTH, None);
            Assert.True(connected.IsSuccess, connected.Error);
            return executor;
        }

        /// <summary>
        /// Single throws when the id is absent or repeated, which fails the calling test.
        /// </summary>
        private static object Value(List<ResponseValue> values, int id)
        {
            return values.Single(x => x.Id == id).Value;
        }
    }
}
