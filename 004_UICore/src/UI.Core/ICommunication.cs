using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Threading;
using Jalterex.Firmware.Configuration;
using Jalterex.Firmware.Conventions;
using Jalterex.Functional;
using SerialPortWrapper.Response;
using UI.Core.Communication;

namespace UI.Core
{
    /// <summary>
    /// OnGetDeviceInfo has the same signature as in IDeviceInfo, so one public method serves both
    /// interfaces.
    /// </summary>
    public interface ICommunication
    {
        /// <summary>
        /// reconnect tells a fresh connect from a repeat one.
        /// </summary>
        Task<Result> OnConnectAsyncCommand(CancellationToken cancellationToken, bool reconnect);
        Task<Result> OnDisconnectAsyncCommand(CancellationToken cancellationToken);
        Task<Result<DeviceInfo>> OnGetDeviceInfo(CancellationToken cancellationToken);
        Task<Result<List<ResponseValue>>> OnReadConfigurationAsyncCommand(CancellationToken cancellationToken);
        /// <summary>
        /// Entries are keyed by parameter id, like ResponseValue ids.
        /// </summary>
        Task<Result> OnStoreConfigurationAsyncCommand(Dictionary<int, object> propertyEntries, CancellationToken cancellationToken);
        Task<Result> OnResetToDefaultAsyncCommand(CancellationToken cancellationToken);
        Task<Result> OnStoreConfigurationToFileAsyncCommand(string filePath, CancellationToken cancellationToken);
        Task<Result> OnReadRecordsAsyncCommand(FileInfo fileInfo, CancellationToken cancellationToken);
        Task<FirmwareUpdateResult> OnUpdateFirmwareAsyncCommand(FirmwareConfiguration firmwareConfiguration, CancellationToken cancellationToken);
    }
}
