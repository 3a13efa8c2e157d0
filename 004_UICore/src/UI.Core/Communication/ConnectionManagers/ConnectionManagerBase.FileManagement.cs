/*
 * Runs the connection manager's file-management and accelerometer-dump exchanges with the device
 * over the advanced command protocol. Each of the four operations takes the shared _semaphore
 * before it touches Link and releases it in a finally block, so these exchanges never overlap with
 * each other. Each one builds an AdvancedCommand through _commandFactory, writes it with
 * Link.WriteAsync, reads the replies with AdvancedReadInternal or GetAdditionalResponses, and
 * hands them to a dedicated parser. Errors travel as Result values: the first failed step skips
 * the rest of an OnSuccess chain, and its error is returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using SerialPortWrapper.Interfaces;
using Jalterex.Functional;
using UI.Core.Commands;
using UI.Core.Communication.Commands;
using UI.Core.Communication.Commands.AdvancedCommands;
using UI.Core.Communication.Commands.LegacyCommands;
using UI.Core.Communication.Interfaces;
using UI.Core.Communication.Models.FileManagement;
using UI.Core.Communication.Responses.AdvancedResponses;
using UI.Core.Communication.Responses.AdvancedResponses.Parsers;
using UI.Core.Communication.Responses.LegacyResponses;
using UI.Core.Helpers;
using UI.Core.Helpers.Enums;
using UI.Core.Helpers.Enums.FileManagement;
using Send = UI.Core.Communication.Commands.LegacyCommands.Send;
using WaitSignal = UI.Core.Communication.Responses.AdvancedResponses.WaitSignal;

namespace UI.Core.Communication.ConnectionManagers
{
    public abstract partial class ConnectionManagerBase : IConnectionManager
    {
        /// <summary>
        /// Sends GetAccResult and reads one reply, which is converted into a count of follow-up
        /// packets, then reads exactly that many packets before parsing them together. For example,
        /// a reply announcing 3 packets makes the loop read three more responses; a count of 0
        /// hands the parser an empty list.
        /// </summary>
        private async Task<Result<List<AccResult>>> GetAccelerometerRawDumpAsync(CancellationToken cancellationToken)
        {
            // Only the I/O calls receive cancellationToken, so waiting here for the lock cannot be
            // cancelled.
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                Result<AdvancedCommand> command = _commandFactory
                                                      .CreateCommand(
                                                          UI.Core.Helpers.Enums.AdvancedCommand.CommandId.GetAccResult)
                                                      .ToResult("Invalid command");
                // The write, the first read and the count conversion run as one chain, so a failed
                // write never reaches the read.
                var AccelerometerRawDumpResult = (await Link.WriteAsync(command.Value, cancellationToken)
                                                      .OnSuccess(() => AdvancedReadInternal(command.Value, cancellationToken))
                                                      .OnSuccess(response => response.ToAdditionalResponsesCount(UI.Core.Helpers.Enums.AdvancedCommand.ResponseId.Ack)).
                                                      ConfigureAwait(false));
                if (AccelerometerRawDumpResult.IsFailure)
                {
                    return Result.Fail<List<AccResult>>(AccelerometerRawDumpResult.Error);
                }
                // This count comes from the device and is not bounded here; it alone decides how
                // many reads the loop makes.
                int expectedPackets = AccelerometerRawDumpResult.Value;

                Log.DebugFormat("Expected packets: {0}", expectedPackets);
                var responses = new List<AdvancedResponse>();
                for (int i = 0; i < expectedPackets; i++)
                {
                    // Each packet is read by passing the same command to AdvancedReadInternal, and
                    // packets are appended in arrival order, which is the order the parser sees.
                    Task<Result<AdvancedResponse>> commandResult = AdvancedReadInternal(command.Value, cancellationToken);
                    var packetResult = await commandResult.OnSuccess(response => responses.Add(response)).ConfigureAwait(false);
                    // The first failed read ends the method, and any packets already collected are
                    // dropped.
                    if (packetResult.IsFailure)
                    {
                        return Result.Fail<List<AccResult>>(packetResult.Error);
                    }
                }
                // The parser decides how the packets combine into AccResult entries and may fail
                // on its own.
                return new AccResultParser(responses).GetValue();
            }
            finally
            {
                _semaphore.Release();
            }
        }


        #region FileManagement

        #region File

        /// <summary>
        /// Requests the structure of the dump files by sending a DownloadFile file-management
        /// message with a single Download parameter. The replies carrying
        /// FileManagementRequestResponse are gathered by GetAdditionalResponses and then decoded by
        /// CaptureDumpParser.
        /// </summary>
        public async Task<Result<FileDumpStructure>> GetDumpFilesStructure(CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                FileManagement fileManagementMessage = new FileManagement(
                    FileManagementCommand.DownloadFile,
                    new FileManagementParameter[]
                    {
                        new FileManagementParameter(FileManagementRequestParameter.Download, FileManagementParameterValue<byte>.Create(1))
                    });
                Result<AdvancedCommand> command = _commandFactory.CreateCommand(UI.Core.Helpers.Enums.AdvancedCommand.CommandId.FileManagementRequest, fileManagementMessage.ToBytes()).ToResult("Invalid command");

                // A failure while gathering replies returns before parsing, so the parser only
                // ever receives a complete set.
                Result<List<AdvancedResponse>> responses = await GetAdditionalResponses(command.Value, UI.Core.Helpers.Enums.AdvancedCommand.ResponseId.FileManagementRequestResponse, cancellationToken).ConfigureAwait(false);
                if (responses.IsFailure)
                {
                    return Result.Fail<FileDumpStructure>(responses.Error);
                }

                return new CaptureDumpParser(responses.Value).GetValue();
            }
            finally
            {
                _semaphore.Release();
            }
        }

        #endregion

        #region Capture

        /// <summary>
        /// Announces an upload to the device but sends no file content itself. The upload
        /// parameters are built from filePath, the request is written, one
        /// FileManagementRequestResponse is read, and UploadParser pulls a byte upload id out of
        /// it. The returned FileUploadInfo pairs that id with the path and the size.
        /// </summary>
        private async Task<Result<FileUploadInfo>> CaptureUploadAsync(string filePath, CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                var uploadNotificationCommandParameterResult = (await CommandParametersInfo.CreateUpload(filePath).ConfigureAwait(false));

                // Building the parameters is asynchronous and can fail; in that case nothing is
                // sent to the device.
                if (uploadNotificationCommandParameterResult.IsFailure)
                {
                    return Result.Fail<FileUploadInfo>(uploadNotificationCommandParameterResult.Error);
                }

                CommandParametersInfo uploadNotificationCommandParameter = uploadNotificationCommandParameterResult.Value;
                Result<AdvancedCommand> uploadNotificationCommand = _commandFactory
                    .CreateCommand(UI.Core.Helpers.Enums.AdvancedCommand.CommandId.FileManagementRequest, uploadNotificationCommandParameter.ToBytes())
                    .ToResult("Invalid command");
                Result<byte> uploadId = await Link.WriteAsync(uploadNotificationCommand.Value, cancellationToken)
                    .OnSuccess(() => AdvancedReadInternal(uploadNotificationCommand.Value, UI.Core.Helpers.Enums.AdvancedCommand.ResponseId.FileManagementRequestResponse, cancellationToken))
                    .OnSuccess(response => new UploadParser(response).GetValue())
                    .ConfigureAwait(false);

                if (uploadId.IsFailure)
                {
                    return Result.Fail<FileUploadInfo>(uploadId.Error);
                }

                // The size comes from the parameter object that was sent, so it matches what the
                // device was told.
                FileUploadInfo uploadInfo = new FileUploadInfo(filePath, uploadNotificationCommandParameter.FileSize, uploadId.Value);

                return Result.Ok(uploadInfo);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        #endregion

        #region Certificate

        /// <summary>
        /// Probes the device for three items in a fixed order: root certificate, device certificate
        /// and device private key. There is one request and reply per item, and an item counts as
        /// present only when the parser returns a non-empty name. The result lists the found items
        /// in that same order and is empty if none is present.
        /// </summary>
        private async Task<Result<List<CertificateInDeviceInfo>>> CertificateExistanceInDeviceAsync(CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                FileManagementRequestParameterDownloadValue[] certificateDownloadRequests = new[] { FileManagementRequestParameterDownloadValue.RootCertificate, FileManagementRequestParameterDownloadValue.DeviceCertificate, FileManagementRequestParameterDownloadValue.DevicePrivateKey };
                List<CertificateInDeviceInfo> certificatesFound = new List<CertificateInDeviceInfo>();

                foreach (var certificateDownloadRequest in certificateDownloadRequests)
                {
                    // Cancellation is checked once per item and reported as a failed Result rather
                    // than an exception. An exchange already in flight stops only through the
                    // token that is passed to the link calls.
                    if (cancellationToken.IsCancellationRequested)
                        return Result.Fail<List<CertificateInDeviceInfo>>("Operation was cancelled");

                    FileManagement fileManagementMessage = await CertificatesUtils.GenerateDownloadRequestParameters(certificateDownloadRequest).ConfigureAwait(false);
                    var downloadCommand = _commandFactory
                        .CreateCommand(UI.Core.Helpers.Enums.AdvancedCommand.CommandId.FileManagementRequest, fileManagementMessage.ToBytes())
                        .ToResult("Invalid command");

                    var certificateExistanceInDeviceResult = await Link.WriteAsync(downloadCommand.Value, cancellationToken)
                        .OnSuccess(() => AdvancedReadInternal(downloadCommand.Value, UI.Core.Helpers.Enums.AdvancedCommand.ResponseId.FileManagementRequestResponse, cancellationToken))
                        .OnSuccess(response => new CertificateExistanceInDeviceParser(response).GetValue())
                        .ConfigureAwait(false);

                    // One failed probe discards whatever the earlier probes found.
                    if (certificateExistanceInDeviceResult.IsFailure)
                    {
                        return Result.Fail<List<CertificateInDeviceInfo>>(certificateExistanceInDeviceResult.Error);
                    }

                    string certificateName = certificateExistanceInDeviceResult.Value;
                    // A null or empty name means the item is absent and is skipped without an
                    // error.
                    if (!string.IsNullOrEmpty(certificateName))
                    {
                        certificatesFound.Add(new CertificateInDeviceInfo(certificateName, certificateDownloadRequest));
                    }
                }

                return Result.Ok(certificatesFound);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        #endregion

        #endregion
    }
}
