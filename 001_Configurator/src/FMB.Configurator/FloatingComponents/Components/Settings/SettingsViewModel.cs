/*
 * The panel's fields live in Model. OnChangedInit copies the stored values into it, and OnSave
 * writes them back and then closes the panel. The reload choice is keyed by the open
 * configuration's version, hardware version and spec id, so it is read and written only when
 * Provide succeeds. With no configuration open, those two Model fields keep whatever they held
 * before and are not saved.
 */
using FMB.Configurator.Events;
using FMB.Configurator.Utils;
using Jalterex.Functional;
using Jalterex.WPF.Base;
using UI.Core;
using UI.Core.EventMessenger;

namespace FMB.Configurator.FloatingComponents.Components.Settings
{
    using Settings = FMB.Configurator.Properties.Settings;

    /// <summary>
    /// The settings panel: the capture folders and times and the certificates folder (Settings), and what to load when the
    /// open configuration's version opens again (SettingsHelper, per version). Read when the panel opens, written by Save.
    /// </summary>
    public class SettingsViewModel : ViewModel
    {
        public SettingsModel Model { get; private set; }

        public RelayCommand SaveCommand { get; private set; }

        public override void RunTimeConstructor()
        {
            // Model is created once and then reused each time OnChangedInit refills it.
            Model = new SettingsModel();
            SaveCommand = new RelayCommand(OnSave);
        }

        public override void OnChangedInit()
        {
            Model.LogCaptureDumpDir = Settings.Default.LogCaptureDumpDir;
            Model.LogCaptureTime = Settings.Default.LogCaptureTime;
            Model.AccCaptureDir = Settings.Default.AccCaptureDir;
            Model.AccCaptureTime = Settings.Default.AccCaptureTime;
            Model.DownloadedCertificatesSaveDir = Settings.Default.DownloadedCertificatesSaveDir;
            ConfigurationProvider.Instance.Provide().OnSuccess(configuration =>
            {
                // The reload type is held in Model as an int and cast back to ReloadType on save,
                // so both sides use the enum's numeric values.
                Model.LoadDefaultConfigurationState = (int)SettingsHelper.GetReloadType(configuration.Version, configuration.HwVersion, configuration.SpecId);
                Model.LoadDefaultConfigurationFilePath = SettingsHelper.GetReloadFileName(configuration.Version, configuration.HwVersion, configuration.SpecId);
            });
        }

        private void OnSave()
        {
            Settings.Default.LogCaptureDumpDir = Model.LogCaptureDumpDir;
            Settings.Default.LogCaptureTime = Model.LogCaptureTime;
            Settings.Default.AccCaptureDir = Model.AccCaptureDir;
            Settings.Default.AccCaptureTime = Model.AccCaptureTime;
            Settings.Default.DownloadedCertificatesSaveDir = Model.DownloadedCertificatesSaveDir;
            // Saving persists the application settings; the per-version reload choice is written
            // separately through SettingsHelper below.
            Settings.Default.Save();
            ConfigurationProvider.Instance.Provide().OnSuccess(configuration =>
                SettingsHelper.SetReload(configuration.Version, configuration.HwVersion, configuration.SpecId,
                    (ReloadType)Model.LoadDefaultConfigurationState, Model.LoadDefaultConfigurationFilePath));
            // The panel closes only after both stores have been written.
            Messenger.Instance.Send(new FloatingViewChangeEvent(FloatingComponentType.None));
        }
    }
}
