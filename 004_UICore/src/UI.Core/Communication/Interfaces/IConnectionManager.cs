/*
 * Declares the operations a device connection offers: connecting by a target string, configuration
 * read and store, status queries, keyword, unlock and SIM PIN handling, record, file and dump
 * transfer, Bluetooth control, accelerometer and log capture, output toggling and reboot. Every
 * Task-returning member takes a CancellationToken and reports its outcome through a Result or
 * Result<T>, except UpdateFirmware, which returns FirmwareUpdateResult. UpdateProtocolVersion and
 * UpdateStatusProtocolFeatures are the only synchronous members and return nothing. Some results
 * feed later calls: the FileUploadInfo from NotifyDeviceWithUploading is an argument of
 * HandleFileDataSending.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.IO;
using System.Text;
using System.Threading;
using Jalterex.Firmware.Configuration;
using SerialPortWrapper.Response;
using Jalterex.Firmware.Conventions;
using Jalterex.Firmware.Events;
using Jalterex.Functional;
using UI.Core.Communication.Commands.BluetoothControlCommands;
using UI.Core.Communication.Models.FileManagement;
using UI.Core.Communication.Responses.AdvancedResponses.Parsers;
using UI.Core.Conventions;
using UI.Core.Helpers.Enums;
using System.Collections.Concurrent;
using Jalterex.Firmware;

namespace UI.Core.Communication.Interfaces
{
    public interface IConnectionManager
    {
        bool Connected { get; }

        event TransmissionEventHandler OnTransmissionStateChanged;

        Task<Result> Connect(string target, CancellationToken cancellationToken);

        Task<Result<DeviceInfo>> GetDeviceInfo(CancellationToken cancellationToken);

        Task<Result<DeviceInfo>> GetDeviceInfoFromPort(string target, CancellationToken cancellationToken);

        Task<Result> Disconnect(string target, CancellationToken cancellationToken);

        Task<Result<List<ResponseValue>>> ReadConfiguration(CancellationToken cancellationToken);

        /// <summary>
        /// Keys are ints and values plain objects, so the interface itself checks no value types.
        /// </summary>
        Task<Result> StoreConfiguration(Dictionary<int, object> propertyEntries, CancellationToken cancellationToken);

        Task<Result> ResetToDefault(CancellationToken token);

        Task<FirmwareUpdateResult> UpdateFirmware(FirmwareConfiguration firmwareConfiguration, CancellationToken cancellationToken);

        Task<Result<List<ResponseValue>>> GetInternalDeviceStatus(CancellationToken cancellationToken);

        Task<Result<List<ResponseValue>>> GetIoDeviceStatus(CancellationToken cancellationToken);

        Task<Result<List<ResponseValue>>> GetObdDeviceStatus(CancellationToken cancellationToken);

        Task<Result<List<ResponseValue>>> GetLvcanDeviceStatus(CancellationToken cancellationToken);

        Task<Result> ResetSentData(CancellationToken cancellationToken);

        Task<Result> ResetReceivedData(CancellationToken token);

        Task<Result> ResetSentSms(CancellationToken token);

        Task<Result> ResetReceivedSms(CancellationToken token);

        /// <summary>
        /// All three strings are passed for every operation code; the signature does not say which
        /// ones a given SimPinOperationCode uses.
        /// </summary>
        Task<Result<SimOperationInfo>> SimPinOperation(string port, SimPinOperationCode operationCode, string currentPin, string newPin, CancellationToken cancellationToken);

        Task<Result<KeywordInfo>> SetKeyword(string keyword, string keywordRepeat, CancellationToken cancellationToken);

        Task<Result<KeywordInfo>> EnterKeyword(string keyword, CancellationToken cancellationToken);

        Task<Result<KeywordInfo>> GetKeywordStatus(CancellationToken cancellationToken);

        /// <summary>
        /// Overload taking the target explicitly and a disableLog switch; the other overload takes
        /// neither.
        /// </summary>
        Task<Result<KeywordInfo>> GetKeywordStatus(string target, bool disableLog, CancellationToken cancellationToken);

        Task<Result<KeywordInfo>> RemoveKeyword(CancellationToken cancellationToken);

        Task<Result<KeywordInfo>> ChangeKeyword(string oldKeyword, string newKeyword, CancellationToken cancellationToken);

        Task<Result<string>> GetUnlockCode(string target, CancellationToken cancellationToken);

        Task<Result<KeywordInfo>> UnlockDevice(string code, CancellationToken cancellationToken);

        /// <summary>
        /// Returns a Result with no value; fileInfo is the only place in the signature where read
        /// records could go.
        /// </summary>
        Task<Result> ReadRecords(string imei, FileInfo fileInfo, CancellationToken token);

        Task<Result> FormatMicroSd(CancellationToken cancellationToken);

        Task<Result<List<CertificateInDeviceInfo>>> ListExistingCertificateFiles(CancellationToken cancellationToken);

        /// <summary>
        /// Returns the ids as one raw byte array with no id size in the signature, so splitting it
        /// is left to the caller.
        /// </summary>
        Task<Result<byte[]>> GetSenorsIds(SensorType sensorType, CancellationToken cancellationToken);

        /// <summary>
        /// Each of the eleven Bluetooth methods from here to ClearPairedByAddress matches one
        /// member of BtScan, BtPair or BtCtrl, and all return BluetoothControlInfo.
        /// </summary>
        Task<Result<BluetoothControlInfo>> EnableDiscoverable(CancellationToken cancellationToken);

        Task<Result<BluetoothControlInfo>> StartScan(CancellationToken cancellationToken);

        Task<Result<BluetoothControlInfo>> StopScan(CancellationToken cancellationToken);

        Task<Result<BluetoothControlInfo>> GetScanState(CancellationToken cancellationToken);

        Task<Result<BluetoothControlInfo>> GetDiscoveredList(CancellationToken cancellationToken);

        Task<Result<BluetoothControlInfo>> GetPairedList(CancellationToken cancellationToken);

        Task<Result<BluetoothControlInfo>> StartPairing(string address, CancellationToken cancellationToken);

        Task<Result<BluetoothControlInfo>> GetPairingStatus(CancellationToken cancellationToken);

        Task<Result<BluetoothControlInfo>> EnterPin(string pin, CancellationToken cancellationToken);

        Task<Result<BluetoothControlInfo>> ClearAllPairedList(CancellationToken cancellationToken);

        Task<Result<BluetoothControlInfo>> ClearPairedByAddress(string address, CancellationToken cancellationToken);

        void UpdateProtocolVersion(System.Version protocolVersion);

        /// <summary>
        /// StatusProtocolFeatures is a ulong flags enum, so one value can carry several features at
        /// once.
        /// </summary>
        void UpdateStatusProtocolFeatures(StatusProtocolFeatures statusProtocolFeatures);

        Task<Result<List<ResponseValue>>> DiscoverBleDevices(CancellationToken cancellationToken);

        Task<Result<List<ResponseValue>>> GetBleServices(byte[] address, CancellationToken cancellationToken);

        /// <summary>
        /// The timeout is a TimeSpan, while StartCaptureAcc takes its capture time as a bare int
        /// whose unit the signature does not give.
        /// </summary>
        Task<Result<StringBuilder>> CaptureLog(System.TimeSpan logCaptureTimeout, CancellationToken cancellationToken);

        Task<Result> StartCaptureAcc(int accCaptureTime, CancellationToken cancellationToken);

        Task<Result> StopCaptureAcc(CancellationToken cancellationToken);

        /// <summary>
        /// Of the accelerometer members only this one returns data, as a list of AccResult, using
        /// the imei and a log directory.
        /// </summary>
        Task<Result<List<AccResult>>> UploadAccData(string imei, string logDir, CancellationToken cancellationToken);

        /// <summary>
        /// Same signatures as IToggle's members, but this interface does not extend IToggle; a
        /// class must list both interfaces for one method to serve both.
        /// </summary>
        Task<Result> ToggleOnDout(int id, CancellationToken cancellationToken);

        Task<Result> ToggleOffDout(int id, CancellationToken cancellationToken);

        Task<Result<FileUploadInfo>> NotifyDeviceWithUploading(string filePath, CancellationToken cancellationToken);

        Task<Result> HandleFileDataSending(byte[] fileBytes, FileUploadInfo uploadInfo, CancellationToken cancellationToken);

        /// <summary>
        /// The optional flag follows the token, so positional calls must pass the token first;
        /// leaving it out means false.
        /// </summary>
        Task<Result<DownloadItem>> DownloadFileFromPath(string filePath, CancellationToken cancellationToken, bool shouldReceiveAdditionalResponses = false);

        Task<Result> DeleteFilesFromDevice(string path, CancellationToken cancellationToken);

        Task<Result<FileDumpStructure>> GetDumpFilesStructure(CancellationToken cancellationToken);

        /// <summary>
        /// Asks for a chunk by its int number and returns a DownloadChunk; SendDownloadCompletedAck
        /// below reports the outcome as a bool.
        /// </summary>
        Task<Result<DownloadChunk>> CaptureDump(int missingChunk, CancellationToken cancellationToken);

        Task<Result> SendDownloadCompletedAck(bool isSuccess, CancellationToken cancellationToken);

        Task<Result> Reboot(CancellationToken cancellationToken);
    }
}
