using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SerialPortWrapper;
using UI.Core;
using UI.Core.Communication.Events;
using UI.Core.DeviceDataExport;
using UI.Core.EventMessenger;
using Xunit;

namespace FMB.Configurator.Tests
{
    /// <summary>
    /// Files on the device through CommandExecutor, as the security page, the statuses page and the command bar call it, against
    /// the device stand-in's file system and records.
    /// </summary>
    public class DeviceFilesTests : IDisposable
    {
        /// <summary>
        /// A shorter name for the token that is passed to every executor call.
        /// </summary>
        private static readonly CancellationToken None = CancellationToken.None;
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "fmb-files-" + Guid.NewGuid().ToString("N"));

        public DeviceFilesTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        [Fact]
        public async Task APacketTheDeviceMissedIsSentAgainAndTheUploadCompletes()
        {
            using (var device = new StandInDevice())
            {
                var executor = await Connect(device);
                string file = Certificate("device.pem.crt", "CERTIFICATE", 1800); // 8 packets of 250 bytes; an ACK after 4 and 8
                device.Device.LosePacketOnce = 2;

                var uploaded = await executor.UploadCertificateFilesToDevice(new[] { file }, None);

                Assert.True(uploaded.IsSuccess, uploaded.Error);
                Assert.Equal(File.ReadAllBytes(file), device.Device.Files["/cert/device.pem.crt"]);
                // Packet numbers are the eight hex characters after "FMBX:002A:". The ACK after
                // packet 4 reports that packet 2 is missing, so packet 2 is sent again before
                // packet 5, and all 8 packets are sent.
                Assert.Equal(new[] { 1, 2, 3, 4, 2, 5, 6, 7, 8 }, device.Device.ReceivedCommands.Where(c => c.StartsWith("FMBX:002A:")).Select(c => Convert.ToInt32(c.Substring(10, 8), 16)));
            }
        }

        [Fact]
        public async Task APacketMissedPastTheFirst255IsSentAgainAtTheNextAck()
        {
            using (var device = new StandInDevice())
            {
                var executor = await Connect(device);
                string file = Certificate("device.pem.crt", "CERTIFICATE", 66000); // 264 packets of 250 bytes
                // A loss past packet 255 checks that packet numbers above the range of one byte
                // are still resent.
                device.Device.LosePacketOnce = 258;

                var uploaded = await executor.UploadCertificateFilesToDevice(new[] { file }, None);

                Assert.True(uploaded.IsSuccess, uploaded.Error);
                Assert.Equal(File.ReadAllBytes(file), device.Device.Files["/cert/device.pem.crt"]);
                var packets = device.Device.ReceivedCommands.Where(c => c.StartsWith("FMBX:002A:")).Select(c => Convert.ToInt32(c.Substring(10, 8), 16));
                // With an ACK every four packets, the first ACK after the loss comes at 260 (4 ×
                // 65), so 258 is resent between 260 and 261.
                Assert.Equal(new[] { 259, 260, 258, 261 }, packets.SkipWhile(n => n != 259).Take(4));
            }
        }

        [Fact]
        public async Task DumpFilesAreSavedCompleteWithALostChunkAskedAgain()
        {
            using (var device = new StandInDevice())
            {
                var executor = await Connect(device);
                var chunks = new List<string>();
                MessengerThread.Run(() => Messenger.Instance.Subscribe<CaptureChunkEventArgs>(typeof(DeviceFilesTests), e => chunks.Add(e.CurrentChunk + "/" + e.TotalChunks)));
                device.Device.DamageChunkOnce = 3;
                var export = new DumpExport("FMB920", device.Device.Imei, _folder);

                var saved = await executor.DownloadDumpFilesFromDevice(export, None);
                MessengerThread.Run(() => Messenger.Instance.UnSubscribe<CaptureChunkEventArgs>(typeof(DeviceFilesTests)));

                Assert.True(saved.IsSuccess, saved.Error);
                // Both dump files must be saved, and no other files, with their names sorted for
                // the comparison.
                Assert.Equal(new[] { "modem.dmp", "trace.log" }, Directory.GetFiles(export.OutputDirectory).Select(Path.GetFileName).OrderBy(name => name));
                Assert.Equal(device.Device.Files["/dump/modem.dmp"], File.ReadAllBytes(Path.Combine(export.OutputDirectory, "modem.dmp")));
                Assert.Equal(device.Device.Files["/dump/trace.log"], File.ReadAllBytes(Path.Combine(export.OutputDirectory, "trace.log")));
                // The recorded command that asks for chunk 3 again.
                Assert.Contains("FMBX:002C:0200000003", device.Device.ReceivedCommands);
                // Only the first six progress events are checked; they must count from 1/6 to 6/6.
                Assert.Equal(Enumerable.Range(1, 6).Select(i => i + "/6"), chunks.Take(6));
            }
        }

        [Fact]
        public async Task ADownloadWhoseCrcDoesNotMatchFails()
        {
            using (var device = new StandInDevice())
            {
                var executor = await Connect(device);
                device.Device.FlashReadError = true;

                var downloaded = await executor.DownloadCertificateFilesFromDevice(new List<string> { "/dump/modem.dmp" }, _folder, None);

                Assert.True(downloaded.IsFailure);
                Assert.Contains("CRC", downloaded.Error);
                Assert.Contains("FMBX:002C:03", device.Device.ReceivedCommands);
                // A failed download must leave no file behind; this test writes nothing else to
                // the folder.
                Assert.Empty(Directory.GetFiles(_folder));
            }
        }

        /// <summary>
        /// Returns an executor that is already connected, and fails the test with the connection
        /// error if the connection does not succeed.
        /// </summary>
        private static async Task<CommandExecutor> Connect(StandInDevice device)
        {
            MessengerThread.Run(() => { }); // the Messenger the executor reports progress to, started as App.OnStartup does
            var executor = new CommandExecutor();
            var connected = await executor.OnConnectAsyncCommand(device.Address, ConnectionType.BLUETOOTH, None);
            Assert.True(connected.IsSuccess, connected.Error);
            return executor;
        }

        // A PEM file of about the given size: the header, base64 lines and the footer.
        private string Certificate(string name, string label, int size)
        {
            // Lines are added until the text reaches the size, so the file ends up a little
            // larger. For 1800: the header is 28 characters and each line is 65 (64 base64
            // characters and a newline), so 28 lines give 1848; with the 26-character footer the
            // file is 1874 bytes, which makes 8 packets of at most 250 bytes.
            var text = new StringBuilder("-----BEGIN " + label + "-----\n");
            for (int line = 0; text.Length < size; line++)
            {
                // The 48 bytes depend on the line number and on the name's length, so the lines
                // differ from each other and between files.
                text.Append(Convert.ToBase64String(Enumerable.Range(0, 48).Select(i => (byte)(i * 13 + line * 7 + name.Length)).ToArray())).Append('\n');
            }
            text.Append("-----END " + label + "-----\n");
            string path = Path.Combine(_folder, name);
            File.WriteAllText(path, text.ToString());
            return path;
        }
    }
}
