using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;
using Jalterex.Functional;
using SerialPortWrapper.Response;
using UI.Core.Conventions;
using UI.Core.DeviceDataExport;
using UI.Core.Helpers.Enums;

namespace UI.Core
{
    /// <summary>
    /// UpdateProtocolVersion and UpdateStatusProtocolFeatures are the only synchronous members.
    /// </summary>
    public interface IInternalStatus
    {
        Task<Result<List<ResponseValue>>> OnGetIoStatus(CancellationToken cancellationToken);
        Task<Result<List<ResponseValue>>> OnGetObdStatus(CancellationToken cancellationToken);
        Task<Result<List<ResponseValue>>> OnGetLvcanStatus(CancellationToken cancellationToken);
        Task<Result<List<ResponseValue>>> OnGetInternalStatus(CancellationToken cancellationToken);
        void UpdateProtocolVersion(Version protocolVersion);
        void UpdateStatusProtocolFeatures(StatusProtocolFeatures statusProtocolFeatures);
        Task<Result> ResetSentData(CancellationToken cancellationToken);
        Task<Result> ResetReceivedData(CancellationToken cancellationToken);
        Task<Result> ResetSentSms(CancellationToken cancellationToken);
        Task<Result> ResetReceivedSms(CancellationToken cancellationToken);
        Task<Result> FormatMicroSd(CancellationToken cancellationToken);
        Task<Result> ToggleOnDout(int id, CancellationToken cancellationToken);
        Task<Result> ToggleOffDout(int id, CancellationToken cancellationToken);
        /// <summary>
        /// Returns the raw id bytes, not parsed values.
        /// </summary>
        Task<Result<byte[]>> OnGetSensorsIds(SensorType sensorType, CancellationToken cancellationToken);
        Task<Result> CaptureLog(LogExport logExport, TimeSpan captureTime, CancellationToken cancellationToken);
        Task<Result> DownloadDumpFilesFromDevice(DumpExport dumpExport, CancellationToken cancellationToken);
        /// <summary>
        /// captureTime is a plain int, unlike CaptureLog's TimeSpan, and the signature fixes no
        /// unit.
        /// </summary>
        Task<Result<string>> CaptureAccelerometer(string fmType, string imei, string directory, int captureTime, CancellationToken cancellationToken);
    }
}
