/*
 * Runs firmware updates against StandInDevice and checks the result, the image the device ends up
 * holding and the version it reports. FirmwareFile writes a temporary container whose header
 * carries the version, the device and spec ids and the image length. The device's CorruptBlockOnce
 * and LoseBlockOnce flags disturb one transfer block to test resending. Progress is watched
 * through FirmwareUpdatedEventArgs sent on the Messenger, so MessengerThread must start the
 * Messenger before the executor is used. One test drives FirmwareUpdater directly on a TCP stream
 * instead of through the executor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Jalterex.Firmware;
using Jalterex.Firmware.Configuration;
using Jalterex.Firmware.Conventions;
using Jalterex.Firmware.Operations;
using SerialPortWrapper;
using UI.Core;
using UI.Core.Communication.Events;
using UI.Core.Conventions;
using UI.Core.EventMessenger;
using Xunit;

namespace FMB.Configurator.Tests
{
    // A CommandExecutor of its own per test (not the shared ResourceLocator one), since other test classes run in parallel.
    public class FirmwareUpdateTests
    {
        /// <summary>
        /// Differs from 03.27.07, the version the device starts with, so a successful update shows
        /// in the reported version.
        /// </summary>
        private static readonly Version NewVersion = new Version(3, 28, 1);

        [Fact]
        public async Task UpdateGoesFromInitializingToEndAndTheDeviceThenReportsTheContainersVersion()
        {
            using (var device = new StandInDevice())
            using (var firmware = new FirmwareFile(NewVersion, device.Device.DeviceId, device.Device.SpecId))
            {
                var executor = await Connect(device);
                var events = new List<FirmwareUpdatedEventArgs>();
                // The subscription runs on the Messenger's thread, and the received events are
                // collected into a list.
                MessengerThread.Run(() => Messenger.Instance.Subscribe<FirmwareUpdatedEventArgs>(typeof(FirmwareUpdateTests), e => events.Add(e)));
                FirmwareUpdateResult result;
                try
                {
                    result = await executor.OnUpdateFirmwareAsyncCommand(firmware.Configuration, CancellationToken.None);
                }
                finally
                {
                    // Runs after the events sent before it.
                    MessengerThread.Run(() => Messenger.Instance.UnSubscribe<FirmwareUpdatedEventArgs>(typeof(FirmwareUpdateTests)));
                }

                Assert.Equal(FirmwareUpdateResultType.Ok, result.FirmwareUpdateResultType);
                Assert.Equal(firmware.Image, device.Device.FirmwareImage);
                // Consecutive repeats are collapsed, so a state sent many times counts once, while
                // a return to an earlier state would still show.
                var states = events.Select(e => e.FirmwareUpdateState).Where((s, i) => i == 0 || s != events[i - 1].FirmwareUpdateState).ToArray();
                Assert.Equal(new[]
                {
                    FirmwareUpdateState.Initializing, FirmwareUpdateState.UartMode, FirmwareUpdateState.TransmittionStart,
                    FirmwareUpdateState.Transmiting, FirmwareUpdateState.TransmittionEnd, FirmwareUpdateState.Rebooting, FirmwareUpdateState.End,
                }, states);
                // The asserted values match progress counted in blocks of three, truncated to
                // whole percents: 100*1/3 = 33, 100*2/3 = 66, 100*3/3 = 100.
                Assert.Equal(new[] { 33, 66, 100 }, events.Where(e => e.FirmwareUpdateState == FirmwareUpdateState.Transmiting).Select(e => e.Transmited));
                Assert.All(events, e => Assert.Equal(device.Address, e.PortName));
                // Reconnects through the overload that takes no address; the device must then
                // report the container's version.
                Assert.True((await executor.OnConnectAsyncCommand(CancellationToken.None, true)).IsSuccess);
                var info = await executor.OnGetDeviceInfo(CancellationToken.None);
                Assert.True(info.IsSuccess, info.Error);
                Assert.Equal("03.28.01", info.Value.FirmwareVersion);
            }
        }

        [Fact]
        public async Task ContainerForAnotherDeviceIsRefusedAtValidation()
        {
            using (var device = new StandInDevice())
            using (var firmware = new FirmwareFile(NewVersion, 120, device.Device.SpecId))
            {
                var executor = await Connect(device);

                var result = await executor.OnUpdateFirmwareAsyncCommand(firmware.Configuration, CancellationToken.None);

                Assert.Equal(FirmwareUpdateResultType.FirmwareNotAccepted, result.FirmwareUpdateResultType);
                Assert.Equal(Transmission.WrongDeviceId, result.InternalResult);
                // The device never got the command to enter UART boot mode, so the refusal came
                // before any transfer and 03.27.07 remains.
                Assert.DoesNotContain(".run_uart_boot_mode", device.Device.ReceivedCommands);
                var info = await executor.OnGetDeviceInfo(CancellationToken.None);
                Assert.True(info.IsSuccess, info.Error);
                Assert.Equal("03.27.07", info.Value.FirmwareVersion);
            }
        }

        [Theory]
        [InlineData(0)] // answered NAK where ACK 'C' is awaited
        [InlineData(2)]
        public async Task BlockCorruptedOnceIsSentAgainAndTheUpdateCompletes(int block)
        {
            using (var device = new StandInDevice())
            using (var firmware = new FirmwareFile(NewVersion, device.Device.DeviceId, device.Device.SpecId))
            {
                var executor = await Connect(device);
                device.Device.CorruptBlockOnce = block;

                var result = await executor.OnUpdateFirmwareAsyncCommand(firmware.Configuration, CancellationToken.None);

                Assert.Equal(FirmwareUpdateResultType.Ok, result.FirmwareUpdateResultType);
                // The expected YMODEM log: header block 00, data blocks 01 to 03, EOT and the
                // closing block 00, each acknowledged.
                var blocks = new List<string> { "YMODEM:00:ACK", "YMODEM:01:ACK", "YMODEM:02:ACK", "YMODEM:03:ACK", "YMODEM:EOT", "YMODEM:00:ACK" };
                // The NAK for the corrupted block goes just before its acknowledged resend: at
                // index 2 for block 2, and at the front for block 0.
                blocks.Insert(block, string.Format("YMODEM:{0:D2}:NAK", block));
                Assert.Equal(blocks, device.Device.ReceivedCommands.Where(c => c.StartsWith("YMODEM:")));
                Assert.Equal(firmware.Image, device.Device.FirmwareImage);
                Assert.Equal("03.28.01", device.Device.FirmwareVersion);
            }
        }

        [Fact]
        public async Task BlockLostOnAStreamThatIgnoresCancellationIsSentAgainAndItsAckIsTaken()
        {
            using (var device = new StandInDevice())
            using (var firmware = new FirmwareFile(NewVersion, device.Device.DeviceId, device.Device.SpecId))
            using (var client = new TcpClient("127.0.0.1", device.Device.Port))
            {
                device.Device.LoseBlockOnce = 1;
                // The updater works on a plain network stream here, without the executor or
                // BlueToothManager.
                var updater = new FirmwareUpdater(firmware.Configuration, client.GetStream(), DeviceType.Tms);

                // Validate must pass before Update is called, and neither is given a token that
                // cancels.
                Assert.Equal(FirmwareUpdateResultType.Ok, (await updater.Validate(CancellationToken.None)).FirmwareUpdateResultType);
                var result = await updater.Update(CancellationToken.None);

                Assert.Equal(FirmwareUpdateResultType.Ok, result.FirmwareUpdateResultType);
                Assert.Equal(firmware.Image, device.Device.FirmwareImage);
            }
        }

        [Fact]
        public async Task AnUpdateThatCannotStartLeavesTheLinkToTheNextCall()
        {
            using (var device = new StandInDevice())
            using (var firmware = new FirmwareFile(NewVersion, device.Device.DeviceId, device.Device.SpecId))
            {
                var executor = await Connect(device);
                // With no current version set, the update throws an ArgumentException before any
                // transfer.
                firmware.Configuration.CurrentFirmwareVersion = null; // the device's version not read yet

                await Assert.ThrowsAnyAsync<ArgumentException>(() => executor.OnUpdateFirmwareAsyncCommand(firmware.Configuration, CancellationToken.None));
                var info = executor.OnGetDeviceInfo(CancellationToken.None);

                // If the device-info read hangs, WhenAny returns the 10 s delay instead and the
                // assert fails rather than waiting forever.
                Assert.Same(info, await Task.WhenAny(info, Task.Delay(10000)));
                var read = await info;
                Assert.True(read.IsSuccess, read.Error);
            }
        }

        private static async Task<CommandExecutor> Connect(StandInDevice device)
        {
            // The first Run starts the dispatcher thread that initializes the Messenger; later
            // calls only run the empty action.
            MessengerThread.Run(() => { }); // the Messenger the executor reports progress to, started as App.OnStartup does
            var executor = new CommandExecutor();
            var connected = await executor.OnConnectAsyncCommand(device.Address, ConnectionType.BLUETOOTH, CancellationToken.None);
            Assert.True(connected.IsSuccess, connected.Error);
            return executor;
        }

        /// <summary>A firmware container (*.e.XIM, the format ContainerLoader reads) with a 3000-byte image: three 1 KiB blocks.</summary>
        private sealed class FirmwareFile : IDisposable
        {
            public FirmwareFile(Version version, int deviceId, int specId)
            {
                // The formula makes the image the same on every run, so it can be compared byte
                // for byte with what the device stored.
                Image = Enumerable.Range(0, 3000).Select(i => (byte)(i * 7 + i / 256)).ToArray();
                // The ASCII magic XIM1, then major, minor and build as one byte each, the device
                // id and spec id as two big-endian bytes each, and the image length as four
                // big-endian bytes; the image follows directly.
                var header = new byte[]
                {
                    (byte)'X', (byte)'I', (byte)'M', (byte)'1', (byte)version.Major, (byte)version.Minor, (byte)version.Build,
                    (byte)(deviceId >> 8), (byte)deviceId, (byte)(specId >> 8), (byte)specId,
                    (byte)(Image.Length >> 24), (byte)(Image.Length >> 16), (byte)(Image.Length >> 8), (byte)Image.Length,
                };
                // A GUID name keeps tests that run in parallel from sharing a file.
                Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".e.XIM");
                File.WriteAllBytes(Path, header.Concat(Image).ToArray());
                Configuration = new FirmwareConfiguration(Path);
            }

            public byte[] Image { get; }

            public string Path { get; }

            public FirmwareConfiguration Configuration { get; }

            public void Dispose()
            {
                // Removes the container when the using block ends, whatever the test's outcome.
                File.Delete(Path);
            }
        }
    }
}
