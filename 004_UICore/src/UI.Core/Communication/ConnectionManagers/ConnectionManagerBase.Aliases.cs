using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Jalterex.Functional;
using SerialPortWrapper.Response;
using UI.Core.Communication.Models.FileManagement;
using UI.Core.Communication.Responses.AdvancedResponses.Parsers;

namespace UI.Core.Communication.ConnectionManagers
{
    /// <summary>
    /// Members that other parts of this class and IConnectionManager call under one name while the work is done by a member of another name.
    /// </summary>
    public abstract partial class ConnectionManagerBase
    {
        /// <summary>
        /// Parsed the same way as a set-parameters reply: the first value is read as an int.
        /// </summary>
        private Result<int> ReadResponsePacket(ResponseBase response) => GetSetParametersValue(response);

        /// <summary>
        /// T must be KeywordInfo or SimOperationInfo. Any other T is parsed as SimOperationInfo,
        /// and the cast then throws InvalidCastException. An empty parse becomes a failure that
        /// names T.
        /// </summary>
        private Result<T> ReadCommandResultPacket<T>(ResponseBase response) where T : class
        {
            Maybe<object> info = typeof(T) == typeof(KeywordInfo)
                ? GetKeywordInfo(response).Map(value => (object)value)
                : GetSimOperationInfoValues(response).Map(value => (object)value);
            return info.Map(value => (T)value).ToResult($"Invalid {typeof(T).Name} response");
        }

        private Task<Result> DisconnectDevice() => Link.CloseConnection();

        // Files: the IConnectionManager members pass to the methods that speak the file-management protocol as the parsers read it;
        // the …Legacy methods send other requests, close the link after a transfer or leave the device's reply unread.
        public Task<Result<List<CertificateInDeviceInfo>>> ListExistingCertificateFiles(CancellationToken cancellationToken) => CertificateExistanceInDeviceAsync(cancellationToken);

        public Task<Result<FileUploadInfo>> NotifyDeviceWithUploading(string filePath, CancellationToken cancellationToken) => UploadFile(filePath, cancellationToken);

        public Task<Result> HandleFileDataSending(byte[] fileBytes, FileUploadInfo uploadInfo, CancellationToken cancellationToken) => UploadFilePayload(fileBytes, uploadInfo, cancellationToken);

        /// <summary>
        /// Additional responses are not read unless the caller asks for them.
        /// </summary>
        public Task<Result<DownloadItem>> DownloadFileFromPath(string filePath, CancellationToken cancellationToken, bool shouldReceiveAdditionalResponses = false) => DownloadTrace(filePath, cancellationToken, shouldReceiveAdditionalResponses);

        public Task<Result> DeleteFilesFromDevice(string path, CancellationToken cancellationToken) => DeleteFile(path, cancellationToken);
    }
}
