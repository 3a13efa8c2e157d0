/*
 * Parameter identifiers for file management requests stored as short, plus two byte enums named
 * for the Upload and Download parameters. Their numbering differs: the root certificate is 0x00 in
 * the upload enum but 0x02 in the download one.
 */
namespace UI.Core.Helpers.Enums.FileManagement
{
    public enum FileManagementRequestParameter : short
    {
        RequestingPath = 0x0001,

        FileSize = 0x0002,

        NumberOfExpectedPackets = 0x0003,

        PayloadChunckSize = 0x0004,

        FileCrc = 0x0005,

        Upload = 0x0006,

        Download = 0x0007
    }

    public enum FileManagementRequestParameterUploadValue : byte
    {
        RootCert = 0x00,

        DeviceCert = 0x01,

        PrivateKey = 0x02,
    }

    public enum FileManagementRequestParameterDownloadValue : byte
    {
        All = 0x00,

        ContinuousLog = 0x01,

        RootCertificate = 0x02,

        DeviceCertificate = 0x03,

        DevicePrivateKey = 0x04,
    }
}
