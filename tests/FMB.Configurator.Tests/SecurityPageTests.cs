/*
 * Drives SecurityViewModel against StandInDevice: SIM PIN entry, setting, changing and removing a
 * keyword, and uploading, listing, downloading and deleting certificates. Each test opens the page
 * on the shared CommandExecutor from ResourceLocator, lets one refresh round run, then calls the
 * page's commands, reads its models and disconnects at the end. A temporary folder per test
 * instance holds the certificate files written for upload and is deleted with its contents on
 * Dispose.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using FMB.Configurator.Security;
using SerialPortWrapper;
using UI.Core;
using UI.Core.Helpers;
using Xunit;

namespace FMB.Configurator.Tests
{
    /// <summary>
    /// Names the collection the test class joins; DisableParallelization keeps it from running
    /// beside other collections.
    /// </summary>
    [CollectionDefinition(nameof(SecurityPageTests), DisableParallelization = true)]
    public class SecurityPageCollection
    {
    }

    /// <summary>
    /// The security page's view model (it loads under Mono: its models are plain ones) on the program's CommandExecutor, the one
    /// ResourceLocator gives, connected to the device stand-in. Alone in its collection: it connects that shared executor.
    /// The page is shown for one refresh round (SIM, keyword, certificates), then left, so the refresh does not run beside the commands.
    /// </summary>
    [Collection(nameof(SecurityPageTests))]
    public class SecurityPageTests : IDisposable
    {
        private static readonly CancellationToken None = CancellationToken.None;
        /// <summary>
        /// The GUID makes the folder unique to each test instance.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "fmb-security-" + Guid.NewGuid().ToString("N"));

        public SecurityPageTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        [Fact]
        public async Task AWrongSimPinCostsARetryAndTheRightOneUnlocksTheSim()
        {
            using (var device = new StandInDevice())
            {
                // The SIM starts locked with a known PIN, so a wrong entry and a right one can be
                // compared.
                device.Device.Sim1State = "PinNeed";
                device.Device.Sim1Pin = "1234";
                var page = await OpenPage(device);
                var sim = page.CurrentSimPinModel;
                // Captured before any entry; the assert expects SIM 1, PinNeed and 3 retries.
                var before = (sim.Sim, sim.SimStatus, sim.RetryLeft);

                sim.EnterPin = "1111";
                await page.EnterPinAsyncCommand.ExecuteAsync(null);
                // After the wrong PIN, the retries drop from 3 to 2, the message gives the count,
                // and the entry field is cleared.
                var wrong = (sim.ShowError, sim.Message, sim.SimStatus, sim.RetryLeft, sim.EnterPin);
                sim.EnterPin = "1234";
                await page.EnterPinAsyncCommand.ExecuteAsync(null);
                await ClosePage();

                Assert.Equal((1, SimStatus.PinNeed, 3), before);
                Assert.Equal((true, "Wrong PIN. 2 attempts left", SimStatus.PinNeed, 2, string.Empty), wrong);
                Assert.True(sim.ShowSuccess);
                Assert.Equal("Ready", sim.SimStatus.Name);
                // The right PIN restores the count to 3 and sets the device's own state to Ready.
                Assert.Equal(3, sim.RetryLeft);
                Assert.Equal("Ready", device.Device.Sim1State);
            }
        }

        [Fact]
        public async Task AKeywordIsSetChangedOnlyWithTheRightOneAndRemoved()
        {
            using (var device = new StandInDevice())
            {
                var page = await OpenPage(device);
                var keyword = page.KeywordModel;
                // The program's CurrentDevice is read beside the device to check that its copy of
                // the keyword follows each change.
                var current = ResourceLocator.Find<UI.Core.Device.CurrentDevice>("CurrentDevice");
                var before = (keyword.KeywordSupported, keyword.IsSecured);

                keyword.SetKeywordText = "secret1";
                keyword.SetKeywordTextRepeat = "secret1";
                await page.SetKeywordAsyncCommand.ExecuteAsync(null);
                // After setting, the page is secured and authorized, and both the device and
                // CurrentDevice hold secret1.
                var set = (keyword.ShowSuccess, keyword.IsSecured, keyword.IsAuthorized, device.Device.Keyword, current.Keyword);
                keyword.ChangeOldKeyword = "wrong";
                keyword.ChangeNewKeyword = "secret2";
                await page.ChangeKeywordAsyncCommand.ExecuteAsync(null);
                // The wrong old keyword leaves the device's keyword as it was, with 4 retries
                // left.
                var refused = (keyword.ShowError, keyword.RetryLeft, device.Device.Keyword);
                keyword.ChangeOldKeyword = "secret1";
                keyword.ChangeNewKeyword = "secret2";
                await page.ChangeKeywordAsyncCommand.ExecuteAsync(null);
                // The right old keyword gives 5 retries and moves both copies to secret2.
                var changed = (keyword.ShowSuccess, keyword.RetryLeft, device.Device.Keyword, current.Keyword);
                keyword.RemoveKeyword = "secret2";
                await page.RemoveKeywordAsyncCommand.ExecuteAsync(null);
                await ClosePage();

                Assert.Equal((true, false), before);
                Assert.Equal((true, true, true, "secret1", "secret1"), set);
                Assert.Equal((true, 4, "secret1"), refused);
                Assert.Equal((true, 5, "secret2", "secret2"), changed);
                Assert.True(keyword.ShowSuccess);
                Assert.False(keyword.IsSecured);
                Assert.Equal(string.Empty, device.Device.Keyword);
                Assert.Equal(string.Empty, current.Keyword);
            }
        }

        [Fact]
        public async Task UploadedCertificatesAreListedTheCheckedOnesDownloadedIntoTheZipAndDeleted()
        {
            using (var device = new StandInDevice())
            {
                var page = await OpenPage(device);
                var executor = ResourceLocator.Find<CommandExecutor>(nameof(CommandExecutor));
                // Taken before the upload; the assert expects 0, so the first refresh listed no
                // certificates.
                var empty = page.CertificateFilesModel.CertificatesInDevice.Count;

                // What the page does with the files its open-file dialog (WPF) returns.
                string[] files = { Certificate("root.pem", "CERTIFICATE"), Certificate("client.key", "RSA PRIVATE KEY") };
                var uploaded = await executor.UploadCertificateFilesToDevice(files, None);
                Assert.True(uploaded.IsSuccess, uploaded.Error);
                // The page is shown again for one refresh round, which must list the two uploaded
                // files, then left.
                page.OnChangedInit();
                await Until(() => page.CertificateFilesModel.CertificatesInDevice.Count == 2);
                page.OnChangeCleanup();
                var rows = page.CertificateFilesModel.CertificatesInDevice;
                // Each row is flattened to type, name and path; the assert expects root.pem as
                // Root certificate and client.key as Private key, both under /cert/.
                var listed = rows.Select(row => row.Type + ":" + row.Name + ":" + row.FullPath).ToList();

                // With no row checked, delete cannot run.
                bool couldDelete = page.DeleteCertificateFilesAsyncCommand.CanExecute(null);
                rows[0].IsChecked = rows[1].IsChecked = true;
                // Both checked rows are downloaded into one zip.
                await page.DownloadCertificateFilesAsyncCommand.ExecuteAsync(null);
                // Unchecking the second row leaves only root.pem to delete.
                rows[1].IsChecked = false;
                bool canDelete = page.DeleteCertificateFilesAsyncCommand.CanExecute(null);
                await page.DeleteCertificateFilesAsyncCommand.ExecuteAsync(null);
                var left = await executor.ListExistingCertificateFiles(None);
                // Deleting root.pem a second time must fail, with the device returning code 3.
                var deletedAgain = await executor.DeleteFilesFromDevice(new[] { "/cert/root.pem" }, None);
                await ClosePage();

                Assert.Equal(0, empty);
                Assert.Equal(new[] { "Root certificate:root.pem:/cert/root.pem", "Private key:client.key:/cert/client.key" }, listed);
                Assert.False(couldDelete);
                Assert.True(canDelete);
                Assert.Equal(new[] { "client.key" }, rows.Select(row => row.Name));
                Assert.True(left.IsSuccess, left.Error);
                Assert.Equal(new[] { "/cert/client.key" }, left.Value.Select(file => file.Path));
                Assert.Contains("Incorrect return code value. Expected 0, received: 3", deletedAgain.Error);
                // The page keeps the folder it saved into; it must hold exactly one zip, whose
                // entries match the uploaded files' text.
                string downloaded = page.CertificateFilesModel.DownloadedCertificateFilesSaveDir;
                using (var zip = ZipFile.OpenRead(Directory.GetFiles(downloaded, "*.zip").Single()))
                {
                    Assert.Equal(files.Select(File.ReadAllText), new[] { "root.pem", "client.key" }.Select(name => new StreamReader(zip.GetEntry(name).Open()).ReadToEnd()));
                }
                // That folder lies outside _folder, so it is removed here.
                Directory.Delete(downloaded, true);
            }
        }

        // Shows the page, as the menu does, on the program's executor connected to the device, until its first refresh has
        // listed the certificates, then leaves it.
        private static async Task<SecurityViewModel> OpenPage(StandInDevice device)
        {
            // Makes sure the Messenger runs before the page and the executor use it.
            MessengerThread.Run(() => { });
            var executor = ResourceLocator.Find<CommandExecutor>(nameof(CommandExecutor));
            var connected = await executor.OnConnectAsyncCommand(device.Address, ConnectionType.BLUETOOTH, None);
            Assert.True(connected.IsSuccess, connected.Error);

            var page = new SecurityViewModel();
            page.OnChangedInit();
            // The certificate list stays null until the first refresh sets it.
            await Until(() => page.CertificateFilesModel.CertificatesInDevice != null);
            // Stops the refresh, so the commands that follow are the only traffic on the link.
            page.OnChangeCleanup();
            return page;
        }

        private static Task ClosePage()
        {
            // Disconnecting the shared executor lets the next test connect it to its own device.
            return ResourceLocator.Find<CommandExecutor>(nameof(CommandExecutor)).OnDisconnectAsyncCommand(None);
        }

        private static async Task Until(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                // The condition is polled every 20 ms, and the wait fails after 20 s.
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(20), "Timed out");
                await Task.Delay(20);
            }
        }

        // A small PEM file: the header, a base64 line and the footer.
        private string Certificate(string name, string label)
        {
            // The base64 line encodes the file name plus 300 'x' characters, so each file has
            // distinct text to compare after the download.
            string text = "-----BEGIN " + label + "-----\n" + Convert.ToBase64String(Encoding.ASCII.GetBytes(name + new string('x', 300))) + "\n-----END " + label + "-----\n";
            string path = Path.Combine(_folder, name);
            File.WriteAllText(path, text);
            return path;
        }
    }
}
