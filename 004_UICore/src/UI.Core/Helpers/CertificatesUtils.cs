using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Jalterex.Functional;
using UI.Core.Communication;
using UI.Core.Communication.Models.FileManagement;
using UI.Core.Helpers.Enums.FileManagement;

namespace UI.Core.Helpers
{
    /// <summary>
    /// Certificate and key files: their kind (by extension and PEM header) and the file-management requests that upload them
    /// or look for them on the device.
    ///   upload notification: FileManagement(UploadFile, RequestingPath = file name, FileSize u32, NumberOfExpectedPackets u32,
    ///                        PayloadChunckSize u16, FileCrc u16 (Crc16 of the file), Upload = FileManagementRequestParameterUploadValue)
    ///   download request:    FileManagement(DownloadFile, Download = FileManagementRequestParameterDownloadValue)
    /// </summary>
    public static class CertificatesUtils
    {
        private static readonly List<CertificateFileType> CertificateFileTypes = new List<CertificateFileType>
        {
            new CertificateFileType("-----BEGIN CERTIFICATE-----", "-----END CERTIFICATE-----", ".pem.crt", FileManagementRequestParameterUploadValue.DeviceCert),
            new CertificateFileType("-----BEGIN RSA PRIVATE KEY-----", "-----END RSA PRIVATE KEY-----", ".key", FileManagementRequestParameterUploadValue.PrivateKey),
            new CertificateFileType("-----BEGIN CERTIFICATE-----", "-----END CERTIFICATE-----", ".pem", FileManagementRequestParameterUploadValue.RootCert),
        };

        public static async Task<Result<CommandParametersInfo>> GenerateUploadNotificationParameters(string filePath, CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
            {
                return Result.Fail<CommandParametersInfo>($"File {filePath} does not exist");
            }

            var fileType = CertificateFileTypes.FirstOrDefault(type => filePath.EndsWith(type.Extension, StringComparison.OrdinalIgnoreCase));
            if (fileType == null)
            {
                return Result.Fail<CommandParametersInfo>($"{Path.GetFileName(filePath)} is not a certificate or key file");
            }

            byte[] bytes;
            using (var stream = File.OpenRead(filePath))
            {
                bytes = new byte[stream.Length];
                var read = 0;
                while (read < bytes.Length)
                {
                    read += await stream.ReadAsync(bytes, read, bytes.Length - read, cancellationToken).ConfigureAwait(false);
                }
            }

            var text = Encoding.ASCII.GetString(bytes);
            if (!text.Contains(fileType.Header) || !text.Contains(fileType.Footer))
            {
                return Result.Fail<CommandParametersInfo>($"{Path.GetFileName(filePath)} is not a valid {GetSimplifiedNameFromType(fileType.Type)} file");
            }

            var fileSize = (uint)bytes.Length;
            var chunkSize = FileUploadInfo.DefaultPayloadChunkSize;
            var packets = (fileSize + chunkSize - 1) / chunkSize;
            var fileManagement = new FileManagement(FileManagementCommand.UploadFile,
                new FileManagementParameter(FileManagementRequestParameter.RequestingPath, FileManagementParameterValue<string>.Create(Path.GetFileName(filePath))),
                new FileManagementParameter(FileManagementRequestParameter.FileSize, FileManagementParameterValue<uint>.Create(fileSize)),
                new FileManagementParameter(FileManagementRequestParameter.NumberOfExpectedPackets, FileManagementParameterValue<uint>.Create(packets)),
                new FileManagementParameter(FileManagementRequestParameter.PayloadChunckSize, FileManagementParameterValue<ushort>.Create(chunkSize)),
                new FileManagementParameter(FileManagementRequestParameter.FileCrc, FileManagementParameterValue<ushort>.Create(Crc16.ComputeChecksum(bytes))),
                new FileManagementParameter(FileManagementRequestParameter.Upload, FileManagementParameterValue<byte>.Create((byte)fileType.Type)));

            return Result.Ok(new CommandParametersInfo(packets, chunkSize, fileManagement, fileSize));
        }

        public static Task<FileManagement> GenerateDownloadRequestParameters(FileManagementRequestParameterDownloadValue downloadValue)
        {
            return Task.FromResult(new FileManagement(FileManagementCommand.DownloadFile,
                new FileManagementParameter(FileManagementRequestParameter.Download, FileManagementParameterValue<byte>.Create((byte)downloadValue))));
        }

        public static string GetSimplifiedNameFromType(FileManagementRequestParameterDownloadValue type)
        {
            switch (type)
            {
                case FileManagementRequestParameterDownloadValue.RootCertificate:
                    return "Root certificate";
                case FileManagementRequestParameterDownloadValue.DeviceCertificate:
                    return "Device certificate";
                case FileManagementRequestParameterDownloadValue.DevicePrivateKey:
                    return "Private key";
                default:
                    return type.ToString();
            }
        }

        private static string GetSimplifiedNameFromType(FileManagementRequestParameterUploadValue type)
        {
            switch (type)
            {
                case FileManagementRequestParameterUploadValue.RootCert:
                    return "root certificate";
                case FileManagementRequestParameterUploadValue.DeviceCert:
                    return "device certificate";
                default:
                    return "private key";
            }
        }
    }
}
