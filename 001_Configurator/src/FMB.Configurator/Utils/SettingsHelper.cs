using System.Collections.Generic;
using System.Linq;
using FMB.Configurator.Properties;

namespace FMB.Configurator.Utils
{
    /// <summary>
    /// The program's user settings, and those kept for each configuration version (software version, hardware
    /// version, spec id): what to load when that configuration opens, and from which file.
    /// </summary>
    public static class SettingsHelper
    {
        /// <summary>
        /// One Settings instance per key, cached for the program's life and guarded by a lock on
        /// the dictionary itself.
        /// </summary>
        private static readonly Dictionary<string, Settings> VersionSettings = new Dictionary<string, Settings>();

        /// <summary>
        /// Loads the version's saved settings, carried over from the previous program version after an upgrade.
        /// </summary>
        public static void ReloadUserSettings(string softwareVersion, string hardwareVersion, int specId)
        {
            // Reload rereads the stored values, dropping unsaved changes held in the cached
            // instance.
            var settings = GetSettings(softwareVersion, hardwareVersion, specId);
            settings.Reload();
            // This reads the program's flag, which Upgrade clears. It must run before Upgrade, or
            // the version's settings are never carried over.
            if (Settings.Default.UpgradeRequired)
            {
                settings.Upgrade();
                settings.Save();
            }
        }

        /// <summary>
        /// Carries the program's settings over from the previous program version, once after an upgrade.
        /// </summary>
        public static void Upgrade()
        {
            if (!Settings.Default.UpgradeRequired)
                return;

            Settings.Default.Upgrade();
            Settings.Default.UpgradeRequired = false;
            Settings.Default.Save();
        }

        public static ReloadType GetReloadType(string softwareVersion, string hardwareVersion, int specId)
        {
            // The cast is unchecked: a stored number outside 0..2 gives a ReloadType with no named
            // member.
            return (ReloadType)GetSettings(softwareVersion, hardwareVersion, specId).LoadDefaultConfigurationState;
        }

        public static string GetReloadFileName(string softwareVersion, string hardwareVersion, int specId)
        {
            return GetSettings(softwareVersion, hardwareVersion, specId).LoadDefaultConfigurationFilePath;
        }

        public static void SetReload(string softwareVersion, string hardwareVersion, int specId, ReloadType reloadType, string fileName)
        {
            var settings = GetSettings(softwareVersion, hardwareVersion, specId);
            settings.LoadDefaultConfigurationState = (int)reloadType;
            settings.LoadDefaultConfigurationFilePath = fileName;
            settings.Save();
        }

        private static Settings GetSettings(string softwareVersion, string hardwareVersion, int specId)
        {
            // Every character that is not a letter or digit becomes '_'. Hardware "FMB1.2",
            // software "03.27", spec 5 gives "FMB1_2_03_27_5". Versions differing only in such
            // characters share a key.
            var key = new string($"{hardwareVersion}_{softwareVersion}_{specId}".Select(x => char.IsLetterOrDigit(x) ? x : '_').ToArray());
            lock (VersionSettings)
            {
                if (!VersionSettings.TryGetValue(key, out var settings))
                {
                    settings = new Settings { SettingsKey = key };
                    VersionSettings.Add(key, settings);
                }
                return settings;
            }
        }
    }
}
