/*
 * On construction, prepares the configuration transform and reloads user settings for every stored
 * configuration version, then upgrades them. Also exposes the app's assembly version and an
 * enabled flag.
 */
using System.Reflection;
using FMB.Configurator.Utils;
using Jalterex.WPF.Base;
using UI.Core;
using UI.Core.Config;

namespace FMB.Configurator
{
    public class MainWindowViewModel : ViewModel
    {
        private bool _isEnabled;

        public MainWindowViewModel()
        {
            _isEnabled = true;
            ConfigurationProvider.Instance.InitializeTransform();          

            var existingSpecIdsArray = ConfigurationProvider.Instance.ExistingConfigurationVersions;

            foreach (ExistingConfigurationVersion version in existingSpecIdsArray)
            {
                // A version with no Key is reloaded with spec ID 1.
                SettingsHelper.ReloadUserSettings(version.SoftwareVersion, version.HardwareVersion, version.Key?.SpecId ?? 1);
            }

            // Runs only after every stored version has been reloaded.
            SettingsHelper.Upgrade();
        }

        public string Version => Assembly.GetExecutingAssembly().GetName().Version.ToString();

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { SetProperty(ref _isEnabled, value); }
        }
    }
}
