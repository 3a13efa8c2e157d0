/*
 * Exports certificate files under the name "Certificate_Files". LogPath returns only FormatedName,
 * a bare name with no directory or extension, unlike the other paths, which are rooted in
 * Directory.
 */
namespace UI.Core.DeviceDataExport
{
    /// <summary>
    /// A class that describes CertificateFiles model exports.
    /// </summary>
    public sealed class CertificateFilesExport : DeviceDataExportBase
    {
        public CertificateFilesExport(string fmType, string imei, string directory)
            : base(fmType, imei, directory)
        {
        }

        public override string DataName
        {
            get { return "Certificate_Files"; }
        }

        public override string LogPath
        {
            get { return FormatedName; }
        }
    }
}
