using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FMB.Portation;
using SerialPortWrapper;
using UI.Core;
using UI.Core.Config;
using UI.Core.Factory;
using UI.Core.Factory.DynamicProperties;
using Xunit;

namespace FMB.Configurator.Tests
{
    /// <summary>
    /// Load from and save to the device, reset to defaults and the keyword that guards them, through an executor of its own
    /// against the device stand-in, whose table is seeded from the shipped FMB920 spec.
    /// </summary>
    public class ConfigurationJobTests
    {
        private static readonly CancellationToken None = CancellationToken.None;

        [Fact]
        public async Task LoadFromDeviceReturnsTheDevicesTableSeededFromTheSpec()
        {
            using (var device = Device())
            {
                var executor = await ConnectExecutor(device);
                var read = await executor.OnReadConfigurationAsyncCommand(None);

                Assert.True(read.IsSuccess, read.Error);
                Assert.Equal(device.Device.Parameters.OrderBy(x => x.Key), read.Value.Select(x => new KeyValuePair<int, string>(x.Id, (string)x.Value)));
                // explicit id, I/O item, data acquisition (Home moving send period), second geozone's max speed, its SMS text
                Assert.Equal(new[] { "my.server.com", "10", "120", "90", "" },
                    new[] { 2004, 50025, 10055, 20031, 8026 }.Select(id => (string)read.Value.Single(x => x.Id == id).Value));
            }
        }

        [Fact]
        public async Task SaveToDeviceChangesExactlyTheEditedIdsAndALaterLoadReturnsThem()
        {
            using (var device = Device())
            {
                var executor = await ConnectExecutor(device);
                var edits = new Dictionary<int, object> { [2004] = "fleet.example.com:7001", [2005] = (ushort)7001, [10000] = 600u, [20006] = 54.6872 };
                var stored = await executor.OnStoreConfigurationAsyncCommand(edits, None);
                var read = await executor.OnReadConfigurationAsyncCommand(None);

                Assert.True(stored.IsSuccess, stored.Error);
                Assert.Equal(edits.Keys.OrderBy(x => x), device.Device.Parameters.Where(x => device.Device.DefaultParameters[x.Key] != x.Value).Select(x => x.Key).OrderBy(x => x));
                Assert.Equal(new[] { "fleet.example.com:7001", "7001", "600", "54.6872" }, edits.Keys.Select(id => (string)read.Value.Single(x => x.Id == id).Value));
            }
        }

        [Fact]
        public async Task ValueOutOfRangeOrUnknownIdFailsWithTheSetParametersAnswerAndStoresNothing()
        {
            using (var device = Device())
            {
                var executor = await ConnectExecutor(device);
                foreach (var refused in new[] { new Dictionary<int, object> { [2005] = 7001, [103] = 3001 }, new Dictionary<int, object> { [4242] = 1 }, new Dictionary<int, object> { [102] = 1.5 } })
                {
                    var stored = await executor.OnStoreConfigurationAsyncCommand(refused, None);
                    Assert.Equal("SETPARAM_RESULT does not match", stored.Error);
                }
                Assert.True((await executor.OnStoreConfigurationAsyncCommand(new Dictionary<int, object> { [103] = 3000 }, None)).IsSuccess);

                Assert.Equal("7000", device.Device.Parameters[2005]);
                Assert.Equal("3000", device.Device.Parameters[103]);
                Assert.Contains("cfg_setparam:2005:7001;103:3001", device.Device.ReceivedCommands);
            }
        }

        [Fact]
        public async Task ResetRestoresTheSpecDefaults()
        {
            using (var device = Device())
            {
                var executor = await ConnectExecutor(device);
                Assert.True((await executor.OnStoreConfigurationAsyncCommand(new Dictionary<int, object> { [102] = 1, [7600] = "01A2B3C4" }, None)).IsSuccess);
                var reset = await executor.OnResetToDefaultAsyncCommand(None);
                var read = await executor.OnReadConfigurationAsyncCommand(None);

                Assert.True(reset.IsSuccess, reset.Error);
                Assert.Equal(device.Device.DefaultParameters.OrderBy(x => x.Key), device.Device.Parameters.OrderBy(x => x.Key));
                Assert.Equal("0", read.Value.Single(x => x.Id == 102).Value);
            }
        }

        [Fact]
        public async Task ASetKeywordLocksTheConfigurationUntilItIsEnteredAgain()
        {
            using (var device = Device())
            {
                var executor = await ConnectExecutor(device);
                var set = await executor.SetKeyword("fleet01", "fleet01", None);
                Assert.True(set.Value.ResultSuccess && set.Value.IsSecured && set.Value.IsAuthorized);

                await executor.OnConnectAsyncCommand(None, true);
                var locked = await executor.OnStoreConfigurationAsyncCommand(new Dictionary<int, object> { [2005] = 7001 }, None);
                var wrong = await executor.ChangeKeyword("fleet02", "fleet02", None);
                var entered = await executor.ChangeKeyword("fleet01", "fleet01", None);
                var stored = await executor.OnStoreConfigurationAsyncCommand(new Dictionary<int, object> { [2005] = 7001 }, None);

                Assert.Equal("SETPARAM_RESULT does not match", locked.Error);
                Assert.False(wrong.Value.ResultSuccess || wrong.Value.IsAuthorized);
                Assert.Equal(4, wrong.Value.RetryLeft);
                Assert.True(entered.Value.ResultSuccess && entered.Value.IsAuthorized && entered.Value.RetryLeft == 5);
                Assert.True(stored.IsSuccess, stored.Error);
                Assert.Equal("7001", device.Device.Parameters[2005]);
            }
        }

        internal static StandInDevice Device()
        {
            var device = new StandInDevice();
            device.Device.SpecFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Configurations", "FMB920_03.27.07_1.xml");
            return device;
        }

        internal static async Task<CommandExecutor> ConnectExecutor(StandInDevice device)
        {
            var executor = new CommandExecutor();
            var connected = await executor.OnConnectAsyncCommand(device.Address, ConnectionType.BLUETOOTH, None);
            Assert.True(connected.IsSuccess, connected.Error);
            return executor;
        }
    }

    [CollectionDefinition(nameof(ConfigurationFileJobTests), DisableParallelization = true)]
    public class ConfigurationFileJobCollection
    {
    }

    /// <summary>
    /// Save to file and the load job's reading of it. Alone in its collection: the spec (ConfigurationProvider) and the values
    /// (PropertyVault) are the program's singletons. The spec is handed to the provider as loaded: reading its file takes
    /// XmlSerializer over UiControl, whose WPF types Mono lacks; for the same reason the properties are made without UiControl.
    /// </summary>
    [Collection(nameof(ConfigurationFileJobTests))]
    public class ConfigurationFileJobTests : IDisposable
    {
        private readonly string _file = Path.Combine(Path.GetTempPath(), "fmb-values-" + Guid.NewGuid().ToString("N") + ".cfg");

        public void Dispose()
        {
            ConfigurationProvider.Instance.UnSelectAllConfigurations();
            PropertyVault.Default.Clear();
            File.Delete(_file);
        }

        [Fact]
        public async Task SaveToFileThenLoadFromFileGivesTheSameValues()
        {
            typeof(ConfigurationProvider).GetField("_configuration", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .SetValue(ConfigurationProvider.Instance, new Configuration { SpecId = 1, Version = "03.27.07", HwVersion = "FMB920" });
            var vault = PropertyVault.Default;
            foreach (var property in new DynamicPropertyBase[]
                     {
                         new ByteDynamicProperty("0", 1, 0, 1) { Id = 102 }, new UInt16DynamicProperty("1", 1, 1, 3000) { Id = 103 },
                         new StringDynamicProperty("my.server.com", 55) { Id = 2004 }, new DoubleDynamicProperty("0", 1, -180, 180) { Id = 20006 },
                     })
            {
                vault.DynamicProperties.Add(property.Id, property);
            }
            using (var device = ConfigurationJobTests.Device())
            {
                var executor = await ConfigurationJobTests.ConnectExecutor(device);
                Assert.True((await executor.OnStoreConfigurationAsyncCommand(new Dictionary<int, object> { [102] = 1, [103] = 45, [2004] = "fleet.example.com", [20006] = 25.2797 }, CancellationToken.None)).IsSuccess);
                await vault.UpdatePropertyVaultWithNewValues((await executor.OnReadConfigurationAsyncCommand(CancellationToken.None)).Value);
            }
            var saved = vault.GetCurrentValues().Value;

            var written = await ((ICommunication)new CommandExecutor()).OnStoreConfigurationToFileAsyncCommand(_file, CancellationToken.None);
            foreach (DynamicPropertyBase property in vault.DynamicProperties.Values)
            {
                property.ResetToDefault();
            }
            var read = FileStore.Instance.SemiColonSeparatedDeserialize(_file);
            vault.SetProperties(read.Value);

            Assert.True(written.IsSuccess, written.Error);
            Assert.Equal("SpecId:1;Version:03.27.07;HwVersion:FMB920;102:1;103:45;2004:fleet.example.com;20006:25.2797;", File.ReadAllText(_file));
            Assert.Equal(saved.OrderBy(x => x.Key), vault.GetCurrentValues().Value.OrderBy(x => x.Key));
        }
    }
}
