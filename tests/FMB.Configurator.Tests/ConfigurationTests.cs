/*
 * Checks two failure messages: one for a file that parses but whose hardware version, firmware
 * version and spec id match no shipped configuration, and one for a file with an entry that has no
 * colon. Each test instance writes its files to a new temporary folder, and Dispose deletes that
 * folder.
 */
using System;
using System.IO;
using FMB.Portation;
using UI.Core;
using Xunit;

namespace FMB.Configurator.Tests
{
    /// <summary>
    /// The shipped specs (copied from 001_Configurator/Configurations) and the configuration files.
    /// </summary>
    public class ConfigurationTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so the GUID gives every test its own folder,
        /// and the recursive delete in Dispose removes whatever the test wrote there.
        /// </summary>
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
        public void FileOfAnUnknownSpecOrWithAMalformedEntryFails()
        {
            var unknownSpec = Path.Combine(_folder, "unknown.cfg");
            var malformed = Path.Combine(_folder, "malformed.cfg");
            File.WriteAllText(unknownSpec, "SpecId:7;Version:03.27.07;HwVersion:FMB920;102:1;");
            File.WriteAllText(malformed, "SpecId:1;102:1;sleep mode 1;103:5;");

            // Value is safe to take here because the unknown spec is still well formed; the
            // failure comes only from the configuration lookup.
            var file = FileStore.Instance.SemiColonSeparatedDeserialize(unknownSpec).Value;
            Assert.Equal("No configuration for FMB920 03.27.07 spec id 7",
                ConfigurationProvider.Instance.FindConfiguration(file.HwVersion, file.Version, file.SpecId).Error);
            // The error quotes the bad entry and gives the full path of the file.
            Assert.Equal($"Malformed entry \"sleep mode 1\" in {malformed}", FileStore.Instance.SemiColonSeparatedDeserialize(malformed).Error);
        }
    }
}
