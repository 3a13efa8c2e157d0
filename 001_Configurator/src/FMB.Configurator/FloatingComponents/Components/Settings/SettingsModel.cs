/*
 * Holds the configurator's settings: a default-configuration load state and file path, folders for
 * downloaded certificates, modem log captures and accelerometer captures, and time limits for the
 * two captures. Each property keeps its value in a private field and changes it only through the
 * inherited SetProperty, so every update goes through the base model's single update path.
 */
namespace FMB.Configurator.FloatingComponents.Components.Settings
{
    public class SettingsModel : Jalterex.WPF.Base.Model
    {
        /// <summary>
        /// A plain int with no range check, so any value is stored as given.
        /// </summary>
        private int _loadDefaultConfigurationState;

        public int LoadDefaultConfigurationState
        {
            get { return _loadDefaultConfigurationState; }
            set { SetProperty(ref _loadDefaultConfigurationState, value); }
        }
  
        private string _loadDefaultConfigurationFilePath;

        public string LoadDefaultConfigurationFilePath
        {
            get { return _loadDefaultConfigurationFilePath; }
            set { SetProperty(ref _loadDefaultConfigurationFilePath, value); }
        }

        /// <summary>
        /// Saved generated certificates dir
        /// </summary>
        private string _downloadedCertificatesSaveDir;

        public string DownloadedCertificatesSaveDir
        {
            get { return _downloadedCertificatesSaveDir; }
            set { SetProperty(ref _downloadedCertificatesSaveDir, value); }
        }

        /// <summary>
        /// Saved capture modem logs dir
        /// </summary>
        private string _logCaptureDir;

        /// <summary>
        /// The public name is LogCaptureDumpDir, but it reads and writes the same field as the log
        /// capture directory above.
        /// </summary>
        public string LogCaptureDumpDir
        {
            get { return _logCaptureDir; }
            set { SetProperty(ref _logCaptureDir, value); }
        }

        /// <summary>
        /// Capture log expiration timeout value
        /// </summary>
        private int _logCaptureTimeout;

        /// <summary>
        /// The timeout is taken without bounds or a unit check, so zero or negative values are kept
        /// as given.
        /// </summary>
        public int LogCaptureTime
        {
            get { return _logCaptureTimeout; }
            set { SetProperty(ref _logCaptureTimeout, value); }
        }

        private string _accCaptureDir;

        public string AccCaptureDir
        {
            get { return _accCaptureDir; }
            set { SetProperty(ref _accCaptureDir, value); }
        }

        /// <summary>
        /// Accelerometer capture time limit
        /// </summary>
        private int _accCaptureTimeout;

        public int AccCaptureTime
        {
            get { return _accCaptureTimeout; }
            set { SetProperty(ref _accCaptureTimeout, value); }
        }

    }
}
