using System.Collections.ObjectModel;
using Jalterex.WPF.Base;

namespace FMB.Configurator.Security
{
    /// <summary>
    /// The certificate part of the security page: the certificate and key files in the device, and the folder the
    /// selected ones are downloaded to.
    /// </summary>
    public class CertificateFilesModel : Model
    {
        private ObservableCollection<ExistingCertFileInDevice> _certificatesInDevice;
        private string _downloadedCertificateFilesSaveDir;

        /// <summary>
        /// Stays null until the first listing. After that the whole list is replaced when the
        /// device's files change; only deletion removes single rows.
        /// </summary>
        public ObservableCollection<ExistingCertFileInDevice> CertificatesInDevice
        {
            get { return _certificatesInDevice; }
            set { SetProperty(ref _certificatesInDevice, value); }
        }

        /// <summary>
        /// Set again before every download, from the settings or the default folder.
        /// </summary>
        public string DownloadedCertificateFilesSaveDir
        {
            get { return _downloadedCertificateFilesSaveDir; }
            set { SetProperty(ref _downloadedCertificateFilesSaveDir, value); }
        }
    }
}
