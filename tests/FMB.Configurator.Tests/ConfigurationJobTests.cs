/*
 * Runs the configurator's device jobs end to end against a StandInDevice whose parameter table is
 * seeded from the FMB920 spec beside the test binaries. The first class connects a new
 * CommandExecutor, or a bare BlueToothManager, per test and checks store, read, refused sets,
 * reply parsing and a reset the device never answers. The second class works through the program's
 * shared singletons: its constructor plants a loaded spec and four properties in them and answers
 * dialog questions from a queue, and Dispose undoes each of these so the next test starts clean.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using FMB.Configurator.Command;
using FMB.Configurator.Utils;
using SerialPortWrapper;
using UI.Core;
using UI.Core.Communication.ConnectionManagers;
using UI.Core.Communication.Events;
using UI.Core.Communication.Responses;
using UI.Core.Config;
using UI.Core.Device;
using UI.Core.EventMessenger;
using UI.Core.Factory;
using UI.Core.Factory.DynamicProperties;
using Xunit;

namespace FMB.Configurator.Tests
{
    /// <summary>
    /// Save to the device and the values it refuses, through an executor of its own against the device stand-in, whose table
    /// is seeded from the shipped FMB920 spec.
    /// </summary>
    public class ConfigurationJobTests
    {
        /// <summary>
        /// No test cancels a job.
        /// </summary>
        private static readonly CancellationToken None = CancellationToken.None;

        [Fact]
        public async Task SaveToDeviceChangesExactlyTheEditedIdsAndALaterLoadReturnsThem()
        {
            using (var device = Device())
            {
                var executor = await ConnectExecutor(device);
                // The values carry the types the properties use (string, ushort, uint, double),
                // and each differs from its spec default.
                var edits = new Dictionary<int, object> { [2004] = "fleet.example.com:7001", [2005] = (ushort)7001, [10000] = 600u, [20006] = 54.6872 };
                var stored = await executor.OnStoreConfigurationAsyncCommand(edits, None);
                var read = await executor.OnReadConfigurationAsyncCommand(None);

                Assert.True(stored.IsSuccess, stored.Error);
                // Finds the changed ids by comparing the device table with DefaultParameters, so
                // an id the store touched beyond the four edits would also fail this.
                Assert.Equal(edits.Keys.OrderBy(x => x), device.Device.Parameters.Where(x => device.Device.DefaultParameters[x.Key] != x.Value).Select(x => x.Key).OrderBy(x => x));
                // A read returns every value as text, so 600u comes back as "600" and 54.6872 as
                // "54.6872", in the order of the edits' keys.
                Assert.Equal(new[] { "fleet.example.com:7001", "7001", "600", "54.6872" }, edits.Keys.Select(id => (string)read.Value.Single(x => x.Id == id).Value));
            }
        }

        [Fact]
        public async Task ValueOutOfRangeOrUnknownIdFailsWithTheSetParametersAnswerAndStoresNothing()
        {
            using (var device = Device())
            {
                var executor = await ConnectExecutor(device);
                // Three batches the device refuses: 103 at 3001 beside 2005 given as an int, an id
                // the table lacks, and a fraction for 102.
                foreach (var refused in new[] { new Dictionary<int, object> { [2005] = 7001, [103] = 3001 }, new Dictionary<int, object> { [4242] = 1 }, new Dictionary<int, object> { [102] = 1.5 } })
                {
                    var stored = await executor.OnStoreConfigurationAsyncCommand(refused, None);
                    Assert.Equal("SETPARAM_RESULT does not match", stored.Error);
                }
                // 3000 for the same id is accepted, so the first refusal came from the value 3001
                // and not from id 103.
                Assert.True((await executor.OnStoreConfigurationAsyncCommand(new Dictionary<int, object> { [103] = 3000 }, None)).IsSuccess);

                // 2005 keeps "7000" although its 7001 went out in the same command: a refused
                // batch stores none of its values.
                Assert.Equal("7000", device.Device.Parameters[2005]);
                Assert.Equal("3000", device.Device.Parameters[103]);
                // The batch did reach the device as one "cfg_setparam:id:value;..." line, so the
                // refusal is the device's answer and not a check made before sending.
                Assert.Contains("cfg_setparam:2005:7001;103:3001", device.Device.ReceivedCommands);
            }
        }

        [Fact]
        public async Task RepliesOutsideTheExpectedFormsFailAndACountLineBeforeTheClosingTagIsNoEntry()
        {
            using (var device = Device())
            {
                // A keyword on the device makes the read fail with an invalid response.
                device.Device.Keyword = "fleet01";
                var executor = await ConnectExecutor(device);
                Assert.Equal("Invalid configuration response", (await executor.OnReadConfigurationAsyncCommand(None)).Error);
            }
            // Only the two id:value lines become entries; the echo, the command, the cfg_info
            // line, cfg_count:2 and the closing tag do not, though cfg_count:2 also holds a colon.
            var dump = new ReadConfigurationResponse(Encoding.ASCII.GetBytes("<ECHO>:01\r01 readcfg\rcfg_info:count:2\r102:1\r103:45\rcfg_count:2\r<read_cfg>"));
            Assert.Equal(new[] { "102:1", "103:45" }, dump.GetResponseValues().Value.Select(x => x.ToString()));
            // An <ERROR> reply gives no value from either the set-parameters or the store parser.
            var error = Encoding.ASCII.GetBytes("<ERROR>:unknown command\r");
            Assert.False(new SetParametersResponse(error).GetResponseValues().HasValue || new StoreConfigurationResponse(error).GetResponseValues().HasValue);
        }

        [Fact]
        public async Task ResetToDefaultFailsWithinTheTimeoutWhenTheDeviceDoesNotAnswerTheStore()
        {
            using (var device = Device())
            {
                var executor = await ConnectExecutor(device);
                device.Device.Unanswered = "cfg_store";

                var reset = executor.OnResetToDefaultAsyncCommand(None);

                // Task.WhenAny gives the first task to finish; if the 45-second delay wins,
                // Assert.Same fails, so the reset must give up by itself before then.
                Assert.Same(reset, await Task.WhenAny(reset, Task.Delay(45000)));
                Assert.True((await reset).IsFailure);
            }
        }

        [Fact]
        public async Task SetParametersFailsWithTheSetParametersAnswerWhenTheDeviceSetsFewer()
        {
            using (var device = Device())
            {
                // The manager alone, without the executor, gives the same set-parameters error.
                var manager = new BlueToothManager();
                Assert.True((await manager.Connect(device.Address, None)).IsSuccess);

                var set = await manager.SetParametersAsync(new Dictionary<int, object> { [2005] = 7001, [103] = 3001 }, None);

                Assert.Equal("SETPARAM_RESULT does not match", set.Error);
            }
        }

        /// <summary>
        /// Each call makes a new device, so no two tests share its table or its received commands.
        /// </summary>
        internal static StandInDevice Device()
        {
            var device = new StandInDevice();
            device.Device.SpecFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Configurations", "FMB920_03.27.07_1.xml");
            return device;
        }

        /// <summary>
        /// Fails the test at once, with the connect error as its message, if the Bluetooth connect
        /// does not succeed.
        /// </summary>
        internal static async Task<CommandExecutor> ConnectExecutor(StandInDevice device)
        {
            var executor = new CommandExecutor();
            var connected = await executor.OnConnectAsyncCommand(device.Address, ConnectionType.BLUETOOTH, None);
            Assert.True(connected.IsSuccess, connected.Error);
            return executor;
        }
    }

    /// <summary>
    /// DisableParallelization keeps xUnit from running this collection beside any other, since the
    /// class below writes program-wide singletons; the name ties it to that class's [Collection]
    /// attribute.
    /// </summary>
    [CollectionDefinition(nameof(ConfigurationFileJobTests), DisableParallelization = true)]
    public class ConfigurationFileJobCollection
    {
    }

    /// <summary>
    /// The command bar's jobs (CommandViewModel, on the program's located executor) and save to file. Alone in its collection: the
    /// spec (ConfigurationProvider), the values (PropertyVault), the executor and the per-version settings are the program's
    /// singletons. The spec is handed to the provider as loaded, and the properties are made without UiControl: reading the spec
    /// file takes XmlSerializer over UiControl, whose WPF types Mono lacks. The dialogs' questions are answered on the Messenger.
    /// </summary>
    [Collection(nameof(ConfigurationFileJobTests))]
    public class ConfigurationFileJobTests : IDisposable
    {
        private static readonly CancellationToken None = CancellationToken.None;
        /// <summary>
        /// xUnit makes one instance per test, so each test gets its own temp file, which Dispose
        /// deletes.
        /// </summary>
        private readonly string _file = Path.Combine(Path.GetTempPath(), "fmb-values-" + Guid.NewGuid().ToString("N") + ".cfg");
        /// <summary>
        /// Answers taken in the order questions are asked; a question with the queue empty makes
        /// Dequeue throw inside the handler.
        /// </summary>
        private readonly Queue<bool> _answers = new Queue<bool>();
        private readonly List<string> _asked = new List<string>();
        /// <summary>
        /// One entry per notification, the message for a failure and null otherwise, so a test
        /// looks for the first non-null.
        /// </summary>
        private readonly List<string> _failures = new List<string>();
        private readonly StandInDevice _device = ConfigurationJobTests.Device();
        /// <summary>
        /// Located rather than constructed, so every test connects and Dispose disconnects the same
        /// instance.
        /// </summary>
        private readonly CommandExecutor _executor = ResourceLocator.Find<CommandExecutor>("CommandExecutor");
        private readonly CurrentDevice _current = ResourceLocator.Find<CurrentDevice>("CurrentDevice");
        private readonly PropertyVault _vault = PropertyVault.Default;
        private readonly CommandViewModel _commands;

        public ConfigurationFileJobTests()
        {
            // Sets the provider's private field directly instead of loading the spec file;
            // Keyword.ParameterId 900 is the id the keyword lines of the last test's files use.
            typeof(ConfigurationProvider).GetField("_configuration", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .SetValue(ConfigurationProvider.Instance, new Configuration { SpecId = 1, Version = "03.27.07", HwVersion = "FMB920", Keyword = new Keyword { ParameterId = 900 } });
            // The vault is a singleton and may still hold another test's properties.
            _vault.Clear();
            foreach (var property in new DynamicPropertyBase[]
                     {
                         new ByteDynamicProperty("0", 1, 0, 1) { Id = 102 }, new UInt16DynamicProperty("1", 1, 1, 3000) { Id = 103 },
                         new StringDynamicProperty("my.server.com", 55) { Id = 2004 }, new DoubleDynamicProperty("0", 1, -180, 180) { Id = 20006 },
                     })
            {
                _vault.DynamicProperties.Add(property.Id, property);
            }
            // Subscriptions are keyed by this class's type, and Dispose removes them by the same
            // key.
            MessengerThread.Run(() =>
            {
                Messenger.Instance.Subscribe<CallbackNotificationEventArgs>(GetType(), question =>
                {
                    _asked.Add(question.Header);
                    if (_answers.Dequeue()) { question.PositiveCallback(null); } else { question.NegativeCallback(); }
                });
                Messenger.Instance.Subscribe<MessageNotificationEventArgs>(GetType(), message => _failures.Add(message.NotificationType == NotificationType.Failure ? message.Message : null));
            });
            _commands = new CommandViewModel();
        }

        public void Dispose()
        {
            MessengerThread.Run(() =>
            {
                Messenger.Instance.UnSubscribe<CallbackNotificationEventArgs>(GetType());
                Messenger.Instance.UnSubscribe<MessageNotificationEventArgs>(GetType());
            });
            // Points this version's reload back at the device, since the file tests leave it on a
            // file that is deleted below.
            SettingsHelper.SetReload("03.27.07", "FMB920", 1, ReloadType.Device, null);
            // Dispose is synchronous, so the disconnect is waited for before the device it talks
            // to is disposed.
            _executor.OnDisconnectAsyncCommand(None).Wait();
            _current.Initialized = false;
            ConfigurationProvider.Instance.UnSelectAllConfigurations();
            _vault.Clear();
            _device.Dispose();
            File.Delete(_file);
        }

        [Fact]
        public async Task LoadOnOnlineReadsTheDeviceAndResetAnsweredYesRestoresAndReloadsTheDefaults()
        {
            // Non-default values on the device, so the loaded ones can be told from what the reset
            // brings back.
            await Connect(new Dictionary<int, object> { [102] = 1, [103] = 45 });
            await _commands.LoadOnlineDefaultValues();
            var loaded = Values();

            // One yes for the reset's single question.
            _answers.Enqueue(true);
            await _commands.ResetToDefaultAsyncCommand.ExecuteAsync(null);
            // The reload may end after the command's task, so the vault is polled until 102 is
            // back to 0.
            await Until(() => (byte)_vault.GetCurrentValues().Value[102] == 0);

            // 2004 was not stored, so it loads as "my.server.com", the text its vault property was
            // made with.
            Assert.Equal(new object[] { (byte)1, (ushort)45, "my.server.com" }, new object[] { loaded[102], loaded[103], loaded[2004] });
            Assert.True(_commands.AreParametersLoaded && _current.AreParametesLoaded);
            Assert.Equal(new[] { "Reset to default" }, _asked);
            // The whole device table is back at the spec defaults, not only the two stored ids.
            Assert.Equal(_device.Device.DefaultParameters.OrderBy(x => x.Key), _device.Device.Parameters.OrderBy(x => x.Key));
            Assert.Equal((ushort)1, Values()[103]);
        }

        [Fact]
        public async Task SaveToFileThenLoadFromFileGivesTheSameValues()
        {
            await Connect(new Dictionary<int, object> { [102] = 1, [103] = 45, [2004] = "fleet.example.com:7001", [20006] = 25.2797 });
            await _commands.LoadOnlineDefaultValues();
            var saved = Values();

            foreach (string file in new[] { _file, Path.ChangeExtension(_file, ".config") }) // "id:value;" entries, XML
            {
                var written = await ((ICommunication)_executor).OnStoreConfigurationToFileAsyncCommand(file, None);
                // With every property reset first, the comparison below can only pass if the load
                // took its values from the file.
                foreach (DynamicPropertyBase property in _vault.DynamicProperties.Values)
                {
                    property.ResetToDefault();
                }
                SettingsHelper.SetReload("03.27.07", "FMB920", 1, ReloadType.File, file);
                await _commands.LoadOnlineDefaultValues();

                Assert.True(written.IsSuccess, written.Error);
                Assert.Equal(saved.OrderBy(x => x.Key), Values().OrderBy(x => x.Key));
            }
            // Dispose deletes only _file, so the XML copy is removed here.
            File.Delete(Path.ChangeExtension(_file, ".config"));

            // SpecId, Version and HwVersion come first, then 102, 103, 2004 and 20006 as
            // "id:value;" with no escaping, so 2004's value keeps its own colon.
            Assert.Equal("SpecId:1;Version:03.27.07;HwVersion:FMB920;102:1;103:45;2004:fleet.example.com:7001;20006:25.2797;", File.ReadAllText(_file));
            // Spec, version and hardware match the planted configuration, so neither load asks
            // anything.
            Assert.Empty(_asked);
        }

        [Fact]
        public async Task FileOfAnotherSpecIsRefusedAnotherHardwareAsksFirstAndAnotherKeywordIsSetOrChangedWhenAnsweredYes()
        {
            await Connect(new Dictionary<int, object>());
            // An initialized device with an empty keyword, so a file carrying parameter 900
            // differs from it.
            _current.Initialized = true;
            _current.Keyword = string.Empty;

            // Another SpecId is refused with a failure message and no question, so nothing is
            // dequeued.
            await LoadFile("SpecId:2;Version:03.27.07;HwVersion:FMB920;102:1;");
            var afterOtherSpec = Values()[102];
            // No to the hardware question: the file's 102 is not taken.
            _answers.Enqueue(false);
            await LoadFile("SpecId:1;Version:03.27.07;HwVersion:FMB120;102:1;");
            var afterNo = Values()[102];
            // Two yeses in the order asked, hardware then keyword; this file's lines end in \r\n.
            _answers.Enqueue(true);
            _answers.Enqueue(true);
            await LoadFile("SpecId:1;Version:03.27.07;HwVersion:FMB120;\r\n102:1;\r\n900:fleet01;\r\n");
            // Same hardware, so only the keyword question comes, and fleet02 replaces the fleet01
            // the previous file set.
            _answers.Enqueue(true);
            await LoadFile("SpecId:1;Version:03.27.07;HwVersion:FMB920;900:fleet02;");

            Assert.Equal("Incompatible configuration", _failures.First(x => x != null));
            // 102 stays 0 after the refused and the declined file and becomes 1 only from the
            // accepted one.
            Assert.Equal(new object[] { (byte)0, (byte)0, (byte)1 }, new[] { afterOtherSpec, afterNo, Values()[102] });
            Assert.Equal(new[] { "Hardware mismatch", "Hardware mismatch", "Keyword mismatch", "Keyword mismatch" }, _asked);
            Assert.Equal("fleet02", _device.Device.Keyword);
        }

        private async Task Connect(Dictionary<int, object> stored)
        {
            Assert.True((await _executor.OnConnectAsyncCommand(_device.Address, ConnectionType.BLUETOOTH, None)).IsSuccess);
            // With an empty dictionary the || skips the store.
            Assert.True(stored.Count == 0 || (await _executor.OnStoreConfigurationAsyncCommand(stored, None)).IsSuccess);
        }

        // The load job as a configuration set to load from a file runs it when it opens.
        private Task LoadFile(string text)
        {
            File.WriteAllText(_file, text);
            SettingsHelper.SetReload("03.27.07", "FMB920", 1, ReloadType.File, _file);
            return _commands.LoadOnlineDefaultValues();
        }

        private Dictionary<int, object> Values()
        {
            return _vault.GetCurrentValues().Value;
        }

        /// <summary>
        /// Polls every 50 ms and fails the test once 20 seconds pass without the condition holding.
        /// </summary>
        private static async Task Until(Func<bool> condition)
        {
            var watch = System.Diagnostics.Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(20), "Timed out");
                await Task.Delay(50);
            }
        }
    }
}
