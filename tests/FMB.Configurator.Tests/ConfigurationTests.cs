using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FMB.Portation;
using UI.Core;
using UI.Core.Communication.ConnectionManagers;
using Xunit;

namespace FMB.Configurator.Tests
{
    /// <summary>
    /// The shipped specs (copied from 001_Configurator/Configurations) and the configuration files.
    /// </summary>
    public class ConfigurationTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "fmb-configuration-" + Guid.NewGuid().ToString("N"));

        public ConfigurationTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        [Fact]
        public async Task ProviderSelectsTheShippedVersionOfTheDevice()
        {
            var provider = ConfigurationProvider.Instance;
            Assert.Equal(new[] { "FMB120 03.28.01 1", "FMB920 03.27.07 1" },
                provider.ExistingConfigurationVersions.Select(x => $"{x.HardwareVersion} {x.SoftwareVersion} {x.SpecId}"));

            using (var device = new StandInDevice())
            {
                var info = await new BlueToothManager().GetDeviceInfoFromPort(device.Address, CancellationToken.None);
                Assert.True(info.IsSuccess, info.Error);

                var version = provider.FindConfiguration(info.Value.HwVersion, info.Value.FirmwareVersion, info.Value.SpecId);
                Assert.True(version.IsSuccess, version.Error);
                Assert.Equal("FMB920", version.Value.FmType);
                Assert.Equal(device.Device.FirmwareVersion, version.Value.SoftwareVersion);
                Assert.Same(version.Value, provider.SelectConfiguration(version.Value.Identity).Value);
            }

            provider.UnSelectAllConfigurations();
            Assert.Equal("No configuration selected", provider.GetCurrentConfiguration().Error);
        }

        [Fact]
        public void ConfigurationFilesReadBackTheirValues()
        {
            var written = new ConfigurationPortation { SpecId = 1, Version = "03.27.07", HwVersion = "FMB920" };
            written.ConfigurationPortationItems.Add(new ConfigurationPortationItem { Id = 102, Value = "1" });
            written.ConfigurationPortationItems.Add(new ConfigurationPortationItem { Id = 2004, Value = "my.server.com:7000" });
            written.ConfigurationPortationItems.Add(new ConfigurationPortationItem { Id = 6000, Value = string.Empty });
            var xml = Path.Combine(_folder, "values.config");
            var semicolons = Path.Combine(_folder, "values.cfg");
            var typed = Path.Combine(_folder, "typed.cfg");
            File.WriteAllText(typed, "SpecId:1;Version:03.27.07;HwVersion:FMB920;\r\n102:1;\r\n2004:my.server.com:7000;\r\n6000:;\r\n");

            Assert.True(FileStore.Instance.XmlSerialize(written, xml).IsSuccess);
            Assert.True(FileStore.Instance.SemiColonSeparatedSerialize(written, semicolons).IsSuccess);
            foreach (var read in new[] { FileStore.Instance.XmlDeserialize<ConfigurationPortation>(xml),
                         FileStore.Instance.SemiColonSeparatedDeserialize(semicolons), FileStore.Instance.SemiColonSeparatedDeserialize(typed) })
            {
                Assert.True(read.IsSuccess, read.Error);
                Assert.Equal(Describe(written), Describe(read.Value));
            }
        }

        [Fact]
        public void FileOfAnUnknownSpecOrWithAMalformedEntryFails()
        {
            var unknownSpec = Path.Combine(_folder, "unknown.cfg");
            var malformed = Path.Combine(_folder, "malformed.cfg");
            File.WriteAllText(unknownSpec, "SpecId:7;Version:03.27.07;HwVersion:FMB920;102:1;");
            File.WriteAllText(malformed, "SpecId:1;102:1;sleep mode 1;103:5;");

            var file = FileStore.Instance.SemiColonSeparatedDeserialize(unknownSpec).Value;
            Assert.Equal("No configuration for FMB920 03.27.07 spec id 7",
                ConfigurationProvider.Instance.FindConfiguration(file.HwVersion, file.Version, file.SpecId).Error);
            Assert.Equal($"Malformed entry \"sleep mode 1\" in {malformed}", FileStore.Instance.SemiColonSeparatedDeserialize(malformed).Error);
        }

        private static string Describe(ConfigurationPortation portation)
        {
            return $"{portation.SpecId} {portation.Version} {portation.HwVersion} "
                   + string.Join(" ", portation.ConfigurationPortationItems.Select(x => $"{x.Id}={x.Value}"));
        }
    }
}
