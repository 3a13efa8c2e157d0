using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;
using Jalterex.Functional;
using UI.Core.Communication;
using UI.Core.Communication.Models.FileManagement;
using UI.Core.Conventions;

namespace UI.Core
{
    /// <summary>
    /// SetKeyword and ChangeKeyword match ISecurity exactly, so one class implements both with one
    /// method each.
    /// </summary>
    public interface IDeviceInfo
    {
        Task<Result<DeviceInfo>> OnGetDeviceInfo(CancellationToken cancellationToken);
        Task<Result<KeywordInfo>> SetKeyword(string keyword, string keywordRepeat, CancellationToken cancellationToken);
        Task<Result<KeywordInfo>> ChangeKeyword(string oldKeyword, string newKeyword, CancellationToken cancellationToken);
        Task<Result<KeywordInfo>> RemoveKeyword(CancellationToken cancellationToken);
        Task<Result<KeywordInfo>> GetKeywordStatus(CancellationToken cancellationToken);
        Task<Result<SimOperationInfo>> OnSimPinOperationAsyncCommand(SimPinOperationCode operationCode, string currentPin, string newPin, CancellationToken cancellationToken);
        Task<Result> UploadCertificateFilesToDevice(string[] filePaths, CancellationToken cancellationToken);
        /// <summary>
        /// Takes a List, while DeleteFilesFromDevice accepts any IEnumerable.
        /// </summary>
        Task<Result> DownloadCertificateFilesFromDevice(List<string> filePaths, string outputDirectory, CancellationToken cancellationToken);
        Task<Result> DeleteFilesFromDevice(IEnumerable<string> filePaths, CancellationToken cancellationToken);
        Task<Result<List<CertificateInDeviceInfo>>> ListExistingCertificateFiles(CancellationToken cancellationToken);
    }
}
