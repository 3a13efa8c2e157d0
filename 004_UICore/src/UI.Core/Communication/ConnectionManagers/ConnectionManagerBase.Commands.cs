/*
 * Implements the device command set of the serial connection manager: each public method builds a
 * command, sends its bytes over Link and turns the reply into a Result or Maybe through a response
 * parser class. File upload walks the file in fixed-size chunks, takes packet numbers from
 * uploadInfo.CurrentPacket, records ACK/NACK state on each packet entry, resends a packet after a
 * CRC or missing-package NACK and closes the link at the end. Download (when additional responses
 * are requested) and BLE scan use a two-step exchange: the first reply announces how many
 * follow-up replies come, and those are then read one by one from the link's tail. Protocol
 * version and status features passed to the Update methods are forwarded to the shared command
 * factory.
 */
namespace UI.Core.Communication.ConnectionManagers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using log4net;
    using Models.FileManagement;
    using Parsers;
    using SerialPortWrapper.Interfaces;
    using Jalterex.Functional;
    using Jalterex.Functional.LocalResources;
    using Jalterex.WPF.Base.Extensions;
    using UI.Core.Communication.Commands.AdvancedCommands;
    using UI.Core.Communication.Commands;
    using UI.Core.Communication.Responses;
    using UI.Core.Communication.Responses.AdvancedResponses;
    using UI.Core.Communication.Responses.AdvancedResponses.Parsers;
    using UI.Core.Conventions;
    using UI.Core.Helpers;
    using UI.Core.Helpers.Enums;
    using UI.Core.Helpers.Enums.AdvancedCommand;
    using Utilities;
    using Helpers.Extensions;
    using SerialPortWrapper.Response;

    /// <summary>
    /// Base class of serial connection manager
    /// </summary>
    public abstract partial class ConnectionManagerBase : Core.Communication.Interfaces.IConnectionManager
    {
        /// <summary>
        /// Builds almost every command in this class; only SIM select and SIM PLMN come from static
        /// CommandFactory members, which cannot see the version and features stored in this
        /// instance.
        /// </summary>
        private readonly CommandFactory _commandFactory = new CommandFactory();
        private readonly AsyncSemaphore _semaphore = new AsyncSemaphore(1);

        #region Connection abstraction

        /// <summary>
        /// Starts as an empty handler, so upload progress can be raised through it without a null
        /// check.
        /// </summary>
        private Jalterex.Firmware.Events.TransmissionEventHandler _onTransmitted = (sender, args) => { };
        #endregion

        #region Sending

        /// <summary>
        /// Sends a file to the device
        /// </summary>
        /// <param name="fileBytes">Selected file bytes</param>
        /// <param name="uploadInfo">Information about file</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Result</returns>
        public async Task<Result> HandleFileDataSendingLegacy(byte[] fileBytes, FileUploadInfo uploadInfo, CancellationToken cancellationToken)
        {
            // The same default chunk size is used again for slicing and for resends, so packet
            // numbers and offsets always line up.
            var chunkSize = FileUploadInfo.DefaultPayloadChunkSize;

            // Offsets step by the chunk size: a 1000-byte file with 256-byte chunks gives offsets
            // 0, 256, 512 and 768, which is four packets. An empty array skips the loop and goes
            // straight to closing the link.
            for (var offset = 0; offset < fileBytes.Length; offset += chunkSize)
            {
                // The pre-increment advances the shared uploadInfo.CurrentPacket before each call,
                // so numbering continues from the value held on entry (1-based when it starts at
                // zero). The first failing packet returns at once, and the link is not closed
                // here.
                var sendPacketResult = await this.HandleUploadingAck(fileBytes, uploadInfo, ++uploadInfo.CurrentPacket, offset, cancellationToken);
                if (sendPacketResult.IsFailure)
                {
                    return sendPacketResult;
                }
            }

            // The link is closed only after every chunk succeeded; a close failure is rewrapped so
            // only its error text reaches the caller.
            var disconnectResult = await this.Link.CloseConnection();

            return disconnectResult.IsFailure
                ? Result.Fail(disconnectResult.Error)
                : Result.Ok();
        }

        /// <summary>
        /// Determines the number of bytes to take based on the total data length, current offset, and chunk size
        /// </summary>
        /// <param name="dataLength">Total length of the data</param>
        /// <param name="currentOffset">Current offset in the data</param>
        /// <param name="chunkSize">Size of each chunk</param>
        /// <returns>The number of bytes to take</returns>
        private static int DetermineBytesToTake(int dataLength, int currentOffset, int chunkSize)
        {
            // Clamps the last chunk. For 1000 bytes with chunk 256, offset 768 leaves 232, so 232
            // is returned; at offset 512, 488 remaining exceeds 256, so a full chunk is taken.
            // Callers must keep the offset below dataLength, or the count turns negative.
            var remainingBytes = dataLength - currentOffset;

            return remainingBytes <= chunkSize ? remainingBytes : chunkSize;
        }

        /// <summary>
        /// Sends a file with ACK/NACK mechanism for the specified packet number and offset
        /// </summary>
        /// <param name="fileBytes">Selected file bytes</param>
        /// <param name="uploadInfo">Upload information</param>
        /// <param name="packetNumber">Current packet number</param>
        /// <param name="offset">Current packet offset</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>A task representing the asynchronous operation with a <see cref="Result"/> object</returns>
        private async Task<Result> HandleUploadingAckLegacy(byte[] fileBytes, FileUploadInfo uploadInfo, int packetNumber, int offset, CancellationToken cancellationToken)
        {
            var bytesToTake = DetermineBytesToTake(fileBytes.Length, offset, FileUploadInfo.DefaultPayloadChunkSize);
            // The payload is copied into its own array, so the packet holds only this chunk's
            // bytes.
            var currentFileBytes = new byte[bytesToTake];
            Array.Copy(fileBytes, offset, currentFileBytes, 0, bytesToTake);
            // Progress is taken from the offset before this chunk is sent and truncated by the int
            // cast. Offset 768 of 1000 gives 76, so the first chunk reports 0 and no call reports
            // 100.
            var progressPercentage = (int)((double)offset / fileBytes.Length * 100);
            var transmitArgs = new Jalterex.Firmware.Events.TransmissionEventArgs(Jalterex.Firmware.Conventions.TransmissionState.TransmissionProgressChanged, Jalterex.Firmware.Conventions.TransmissionType.Download, progressPercentage);
            // Raised once per chunk before the send, so listeners see progress even when the send
            // then fails.
            this._onTransmitted(this, transmitArgs);
            // Requests an ACK for this packet; the returned ACK/NACK info drives the packet status
            // updates below.
            var sendPacketResult = await this.SendPacketToDevice(packetNumber, currentFileBytes, cancellationToken, true);
            // Packets is indexed from zero while packet numbers start at one, so packet 3 is entry
            // 2. The list must already hold an entry for every packet number used.
            var packet = uploadInfo.Packets[packetNumber - 1];
            switch (sendPacketResult.IsSuccess)
            {
                case true:
                    {
                        // The ACK status is stored before branching, so the entry keeps it even
                        // when a NACK path follows.
                        packet.AckStatus = sendPacketResult.Value.Ack;
                        if (sendPacketResult.Value.Ack == FileAckEnum.Received)
                        {
                            return Result.Ok();
                        }

                        packet.NackStatus = sendPacketResult.Value.Nack;
                        packet.RetryPerformed = sendPacketResult.Value.RetryPerformed;

                        // Only CRC errors and missing-package NACKs trigger one resend of the same
                        // packet. Any other NACK fails the upload with the missing-packet message.
                        if (packet.NackStatus == FileNackEnum.CrcError || packet.NackStatus == FileNackEnum.MissingPackage)
                        {
                            var sendRequestedPacketResult = await this.ResendRequestedPacket(fileBytes, FileUploadInfo.DefaultPayloadChunkSize, packetNumber, cancellationToken);
                            if (sendRequestedPacketResult.IsFailure)
                            {
                                // A failed resend closes the link before returning. If closing
                                // also fails, its error is returned instead of the retry-failed
                                // message.
                                var closeConnectionResult = await this.Link.CloseConnection();
                                return closeConnectionResult.IsFailure
                                    ? closeConnectionResult
                                    : Result.Fail(ErrorMessageKeys.FileSendingRetryFailed.ToLocalizedString());
                            }

                            // The entry is overwritten with the resend's status, and the upload
                            // continues whatever ACK the resend reported.
                            packet.RetryPerformed = sendRequestedPacketResult.Value.RetryPerformed;
                            packet.AckStatus = sendRequestedPacketResult.Value.Ack;
                            packet.NackStatus = sendRequestedPacketResult.Value.Nack;

                            return Result.Ok();
                        }

                        return Result.Fail(ErrorMessageKeys.DeviceSendFileMissingPacketMessage.ToLocalizedString());
                    }

                default:
                    // A send that failed outright marks the packet as not received and passes the
                    // link error up unchanged.
                    packet.AckStatus = FileAckEnum.NotReceived;
                    return Result.Fail(sendPacketResult.Error);
            }
        }

        /// <summary>
        /// Sends packet to the device and processes the response
        /// </summary>
        /// <param name="currentPacket">Current packet number</param>
        /// <param name="data">Data of current packet</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <param name="expectingAck">Flag indicating whether an ACK response is expected</param>
        /// <returns>Result of send packet</returns>
        private async Task<Result<FileDataAckNackInfo>> SendPacketToDeviceLegacy(int currentPacket, byte[] data, CancellationToken cancellationToken, bool expectingAck = false)
        {
            // expectingAck chooses between the ACK-requesting and the plain file-data command,
            // both built from the same packet number and payload.
            var sendData = expectingAck ? this._commandFactory.CreateFileDataAck(currentPacket, data) : this._commandFactory.CreateFileData(currentPacket, data);
            // Each packet gets a three-second window on the link.
            var sendResult = await this.Link.Send(sendData, TimeSpan.FromSeconds(3), cancellationToken);

            if (sendResult.IsFailure)
            {
                return Result.Fail<FileDataAckNackInfo>(sendResult.Error);
            }

            // No reply content is parsed here. A plain send yields a default info object; an
            // ACK-expecting send that went through is reported as Received with no NACK.
            return !expectingAck
                ? Result.Ok(new FileDataAckNackInfo())
                : Result.Ok(new FileDataAckNackInfo(FileAckEnum.Received, FileNackEnum.None));
        }

        /// <summary>
        /// Resends the requested packet of a file
        /// </summary>
        /// <param name="fileBytes">Selected file bytes</param>
        /// <param name="chunkSize">Size of the chunk of fileBytes</param>
        /// <param name="packetId">The current packet number</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>The result of resending the requested packet</returns>
        private Task<Result<FileDataAckNackInfo>> ResendRequestedPacket(byte[] fileBytes, int chunkSize, int packetId, CancellationToken cancellationToken)
        {
            Log.Info($"Resending packet number {packetId}");
            // Recomputes the offset from the 1-based packet number: packet 3 with chunk 256 starts
            // at 512, the same offset the first attempt used.
            var offset = chunkSize * (packetId - 1);
            var bytesToTake = DetermineBytesToTake(fileBytes.Length, offset, chunkSize);
            var currentFileBytes = new byte[bytesToTake];
            Array.Copy(fileBytes, offset, currentFileBytes, 0, bytesToTake);

            // The packet number goes through IPAddress.HostToNetworkOrder, which reverses its
            // bytes on little-endian hosts. The resend leaves expectingAck at its default of
            // false.
            var resendResult = this.SendPacketToDevice(System.Net.IPAddress.HostToNetworkOrder(packetId), currentFileBytes, cancellationToken);

            return resendResult;
        }

        #endregion

        #region Download

        /// <summary>
        /// Runs two exchanges in order. The read-failsafe-mode reply is used only as a gate and its
        /// value is discarded; the reply to the file-download request for filePath is what the
        /// caller receives.
        /// </summary>
        public async Task<Result<DownloadItem>> DownloadFileFromPathLegacy(string filePath, CancellationToken cancellationToken, bool shouldReceiveAdditionalResponses = false)
        {
            var readFailsafeModeResult = this._commandFactory.CreateReadFailsafeMode();
            var readFailsafeModeAdvancedResponse = await this.GetDownloadItem(readFailsafeModeResult, cancellationToken, shouldReceiveAdditionalResponses);

            if (readFailsafeModeAdvancedResponse.IsFailure)
            {
                return readFailsafeModeAdvancedResponse;
            }

            var command = this._commandFactory.CreateFileDownload(filePath);
            return await this.GetDownloadItem(command, cancellationToken, shouldReceiveAdditionalResponses);
        }

        private async Task<Result<DownloadItem>> GetDownloadItemLegacy(AdvancedCommand downloadCommand, CancellationToken cancellationToken, bool shouldReceiveAdditionalResponses)
        {
            // Follow-up replies are matched against the file-management response id.
            var expectedResponseId = ResponseId.FileManagementRequestResponse;
            // With additional responses, the first reply gives a count and exactly one follow-up
            // reply is accepted; any other count becomes a failure with the stated message.
            // Otherwise the command is sent once with a three-second timeout and its direct reply
            // is used.
            var downloadedFileAdvancedResponse = shouldReceiveAdditionalResponses
                ? await this.GetAdditionalResponses(downloadCommand, expectedResponseId, cancellationToken).Ensure(responses => responses.Count == 1, "Expected one reply to the download command").OnSuccess(responses => responses[0])
                : await this.Link.Send(downloadCommand.Bytes, TimeSpan.FromSeconds(3), cancellationToken, shouldReceiveAdditionalResponses);
            if (downloadedFileAdvancedResponse.IsFailure)
            {
                return Result.Fail<DownloadItem>(downloadedFileAdvancedResponse.Error);
            }

            // The reply is reduced to its expected chunk count, which builds the DownloadItem with
            // a second argument of zero.
            var parsedDownloadedFileResult = downloadedFileAdvancedResponse.OnSuccess(ParseDeviceBeingDownloaded).OnSuccess(response => new DownloadItem(response, 0));

            return parsedDownloadedFileResult;
        }

        private static Result<uint> ParseDeviceBeingDownloaded(AdvancedResponse response)
        {
            // Keeps only ExpectedChunkCount from the parsed download acknowledgement; a parse
            // failure propagates as the Result's error.
            return new FileDownloadAckParser(response).GetValue().OnSuccess(downloadItem => downloadItem.ExpectedChunkCount);
        }

        /// <summary>
        /// Completes the download process by sending the ACK command to the device
        /// </summary>
        /// <param name="isSuccess">True if entire file was received succesfully; otherwise false</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Task whith result fo this operation</returns>
        public async Task<Result> SendDownloadCompletedAck(bool isSuccess, CancellationToken cancellationToken)
        {
            // isSuccess is encoded into the completion command, so the device is told whether the
            // whole file arrived. The send uses a three-second timeout.
            var downloadCompletedAckCommandResult = this._commandFactory.CreateFileDownloadCompletedAck(isSuccess);
            var isCompletedAckSent = await this.Link.Send(downloadCompletedAckCommandResult.Bytes, TimeSpan.FromSeconds(3), cancellationToken);

            return isCompletedAckSent;
        }

        public async Task<Result> DeleteFilesFromDeviceLegacy(string path, CancellationToken cancellationToken)
        {
            // The read-reset command goes out first and its result is not checked, so the delete
            // is sent even if the reset fails.
            var reset = this._commandFactory.CreateFileReadReset();
            var response = await this.Link.Send(reset.Bytes, cancellationToken: cancellationToken);

            var deleteFileCommand = this._commandFactory.CreateAdvancedDeleteFile(path);
            var sendResult = await this.Link.Send(deleteFileCommand.Bytes, cancellationToken: cancellationToken);
            // The connection is closed after the delete whatever its outcome, and the close result
            // is ignored; the caller sees only the delete send's result.
            await this.Link.CloseConnection();

            return sendResult;
        }

        #endregion

        #region Capture dump

        public async Task<Result<DownloadChunk>> CaptureDump(int missingChunk, CancellationToken cancellationToken)
        {
            // Requests the chunk at index missingChunk through an open-file read-get command,
            // using the link's default timeout.
            var command = this._commandFactory.CreateFileReadGet(AdvancedTypes.ReadGet.OpenFile, missingChunk);
            var captureDumpProcessResult = await this.Link.Send(command.Bytes, cancellationToken: cancellationToken);

            // A send failure skips parsing. Otherwise the reply is parsed into a DownloadChunk,
            // and any parser failure is returned as the result.
            return captureDumpProcessResult.OnSuccess(response => new FileDownloadChunkParser(response).GetValue());
        }

        #endregion

        #region Advanced responses

        private async Task<Result<List<AdvancedResponse>>> GetAdditionalResponses(AdvancedCommand command, ResponseId expectedResponseId, CancellationToken cancellationToken)
        {
            var responses = new List<AdvancedResponse>();
            // The first reply must arrive within sixty seconds and announces how many follow-up
            // responses to read.
            var additionalResponsesCountResult = await this.Link.Send(command.Bytes, TimeSpan.FromSeconds(60), cancellationToken);

            if (additionalResponsesCountResult.IsFailure)
            {
                return Result.Fail<List<AdvancedResponse>>(additionalResponsesCountResult.Error);
            }

            // The count is extracted with ResponseId.Ack as the expected reply id; any failure in
            // that step ends the call with its error.
            var additionalResponses = additionalResponsesCountResult.OnSuccess(response => ResponseExtensions.ToAdditionalResponsesCount(response, ResponseId.Ack));

            if (additionalResponses.IsFailure)
            {
                return Result.Fail<List<AdvancedResponse>>(additionalResponses.Error);
            }

            // A count of zero skips the loop and returns an empty list. The counter moves only on
            // success and any failure returns, so each pass either adds one response or exits; a
            // count of 3 reads exactly three tail responses.
            long i = 0;
            while (i < additionalResponses.Value)
            {
                // Each follow-up response has thirty seconds to arrive and must carry
                // expectedResponseId.
                var advancedResponsesResult = await this.Link.ReadTailResponse(expectedResponseId, new TimeSpan(0, 0, 30), cancellationToken);

                if (advancedResponsesResult.IsSuccess)
                {
                    responses.Add(advancedResponsesResult.Value);
                    i++;
                }

                if (advancedResponsesResult.IsFailure)
                {
                    // A failed read after cancellation was requested returns a failure that drops
                    // the link's error text.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return Result.Fail<List<AdvancedResponse>>("");
                    }

                    return Result.Fail<List<AdvancedResponse>>(advancedResponsesResult.Error);
                }
            }

            // Returning the list relies on its implicit conversion to a successful Result.
            return responses;
        }

        #endregion

        #region Get Bluetooth Scan List

        public async Task<Result<List<ResponseValue>>> GetBleScan(CancellationToken cancellationToken)
        {
            // The lookup wraps BleDiscoverCommand.DiscoveryDuration in a successful Result, and
            // its value is not used further in this method.
            var bleDiscoveryDurationValueResult = await this.TryGetBleDiscoveryDuration();

            if (bleDiscoveryDurationValueResult.IsFailure)
            {
                return Result.Fail<List<ResponseValue>>(bleDiscoveryDurationValueResult.Error);
            }

            var bleDiscoverCommand = new BleDiscoverCommand();
            // Discovery replies arrive as a counted series of scan responses, each of which can
            // carry several values.
            var advancedResponsesResult = await this.GetAdditionalResponses(bleDiscoverCommand, ResponseId.ScanBtBleDevicesResponse, cancellationToken);

            if (advancedResponsesResult.IsFailure)
            {
                return Result.Fail<List<ResponseValue>>(advancedResponsesResult.Error);
            }

            // All responses' values are flattened into one list in arrival order: two responses
            // with 3 and 2 values give 5 entries.
            var scanResult = Result.Ok(advancedResponsesResult.Value.SelectMany(response => this.GetBleDiscoverResponse(response).Value).ToList());

            return scanResult;
        }

        private Result<List<ResponseValue>> GetBleDiscoverResponse(AdvancedResponse response)
        {
            // Parses the raw bytes directly; this helper returns a successful Result in every
            // case.
            var bleDiscoverResponse = new BleDiscoverResponse(response.Bytes);

            return Result.Ok(bleDiscoverResponse.GetValues());
        }

        private Task<Result<int>> TryGetBleDiscoveryDuration()
        {
            return Task.FromResult(Result.Ok(BleDiscoverCommand.DiscoveryDuration));
        }

        public void UpdateProtocolVersion(Version protocolVersion)
        {
            // The version is forwarded to _commandFactory, the instance used for the commands
            // built after this call.
            this._commandFactory.UpdateProtocolVersion(protocolVersion);
        }

        public void UpdateStatusProtocolFeatures(StatusProtocolFeatures statusProtocolFeatures)
        {
            // The status protocol features are forwarded the same way, to the same factory
            // instance.
            this._commandFactory.UpdateStatusProtocolFeatures(statusProtocolFeatures);
        }

        #endregion

        #region Bluetooth Control

        public async Task<Maybe<BluetoothControlInfo>> GetBluetoothControlInfo(bool shouldUseShellStatus, CancellationToken cancellationToken)
        {
            // shouldUseShellStatus picks between the two Bluetooth-control query commands; both
            // replies go through the same parser.
            var bluetoothControlGetResult = shouldUseShellStatus
                ? this._commandFactory.CreateBtControlGet()
                : this._commandFactory.CreateBtControlGetStat();

            var response = await this.Link.Send(
            bluetoothControlGetResult.Bytes,
                cancellationToken: cancellationToken);

            return response.OnSuccess(responseBase => this.GetBluetoothControlInfo(responseBase));
        }

        private Maybe<BluetoothControlInfo> GetBluetoothControlInfo(ResponseBase response)
        {
            // The reply is wrapped in a Result, parsed as a BluetoothControlResponse and reduced
            // to its response values.
            var bluetoothInformationResponseResult = response
            .ToResult()
            .OnSuccess(responseDefault => new BluetoothControlResponse(responseDefault.Bytes))
            .Ensure(infoResponse => infoResponse is not null, "Conversion failed");

            return bluetoothInformationResponseResult.OnSuccess(
            infoResponse => infoResponse.GetResponseValues()
            );
        }

        #endregion

        #region Sim Select

        public async Task<Maybe<SimOperationInfo>> SetSimSelect(byte simSelectNumber, CancellationToken cancellationToken)
        {
            // Built by a static CommandFactory member rather than _commandFactory, so the version
            // and features stored there do not apply to this command.
            var command = CommandFactory.CreateSimSelect(simSelectNumber);

            var response = await this.Link.Send(command.Bytes, cancellationToken: cancellationToken);

            return response.OnSuccess(responseBase => this.GetSimOperationInfoValues(responseBase));
        }

        private Maybe<SimOperationInfo> GetSimOperationInfoValues(ResponseBase response)
        {
            // The SIM select reply is parsed into a SimOperationResponse and reduced to its
            // values.
            var simOperationInformationResponseResult = response
            .ToResult()
            .OnSuccess(responseDefault => new SimOperationResponse(responseDefault.Bytes))
            .Ensure(infoResponse => infoResponse is not null, "Conversion failed");

            return simOperationInformationResponseResult.OnSuccess(
            infoResponse => infoResponse.GetResponseValues()
            );
        }

        #endregion

        #region Sim Pin

        public async Task<Maybe<KeywordInfo>> SetSimPinSet(byte simSelectNumber, string pin, CancellationToken cancellationToken)
        {
            // Each SIM PIN operation sends one command with the link's default timeout and parses
            // the reply through GetKeywordInfo.
            var command = this._commandFactory.CreateSimPinSet(simSelectNumber, pin);

            var response = await this.Link.Send(command.Bytes, cancellationToken: cancellationToken);

            return response.OnSuccess(responseBase => this.GetKeywordInfo(responseBase));
        }

        public async Task<Maybe<KeywordInfo>> SetSimPinDisable(byte simSelectNumber, string pin, CancellationToken cancellationToken)
        {
            var command = this._commandFactory.CreateSimPinDisable(simSelectNumber, pin);

            var response = await this.Link.Send(command.Bytes, cancellationToken: cancellationToken);

            return response.OnSuccess(responseBase => this.GetKeywordInfo(responseBase));
        }

        public async Task<Maybe<KeywordInfo>> SetSimPinEnable(byte simSelectNumber, string pin, CancellationToken cancellationToken)
        {
            var command = this._commandFactory.CreateSimPinEnable(simSelectNumber, pin);

            var response = await this.Link.Send(command.Bytes, cancellationToken: cancellationToken);

            return response.OnSuccess(responseBase => this.GetKeywordInfo(responseBase));
        }

        public async Task<Maybe<KeywordInfo>> SetSimPinClear(byte simSlotNumber, CancellationToken cancellationToken)
        {
            // Clearing takes only the slot number, while the other PIN operations also send the
            // PIN.
            var command = this._commandFactory.CreateSimPinClear(simSlotNumber);

            var response = await this.Link.Send(command.Bytes, cancellationToken: cancellationToken);

            return response.OnSuccess(responseBase => this.GetKeywordInfo(responseBase));
        }

        public async Task<Maybe<KeywordInfo>> SetSimPin(byte simSelectNumber, string pin, CancellationToken cancellationToken)
        {
            var command = this._commandFactory.CreateSimPin(simSelectNumber, pin);

            var response = await this.Link.Send(command.Bytes, cancellationToken: cancellationToken);
            return response.OnSuccess(responseBase => this.GetKeywordInfo(responseBase));
        }

        public async Task<Maybe<KeywordInfo>> SetSimPinPuk(byte simSelectNumber, string pin, string puk, CancellationToken cancellationToken)
        {
            var command = this._commandFactory.CreateSimPinPuk(simSelectNumber, pin, puk);

            var response = await this.Link.Send(command.Bytes, cancellationToken: cancellationToken);
            return response.OnSuccess(responseBase => this.GetKeywordInfo(responseBase));
        }

        public async Task<Maybe<KeywordInfo>> SetSimPinPlmn(byte simSelectNumber, string pin, string plmn, CancellationToken cancellationToken)
        {
            // Like SIM select, this command comes from a static CommandFactory member, not from
            // the configured _commandFactory instance.
            var command = CommandFactory.CreateSimPinPlmn(simSelectNumber, pin, plmn);

            var response = await this.Link.Send(command.Bytes, cancellationToken: cancellationToken);
            return response.OnSuccess(responseBase => this.GetKeywordInfo(responseBase));
        }

        private Maybe<KeywordInfo> GetKeywordInfo(ResponseBase response)
        {
            // Shared by all SIM PIN operations: the reply bytes are parsed as a KeywordResponse
            // and reduced to its values.
            var keywordInformationResponseResult = response
            .ToResult()
            .OnSuccess(responseDefault => new KeywordResponse(responseDefault.Bytes))
            .Ensure(infoResponse => infoResponse is not null, "Conversion failed");

            return keywordInformationResponseResult.OnSuccess(
            infoResponse => infoResponse.GetResponseValues()
            );
        }

        #endregion

        #region Get device info

        public async Task<Maybe<DeviceInfo>> GetDeviceInfoAdvanced(CancellationToken cancellationToken)
        {
            // The info command uses the link's default timeout; the reply is parsed by
            // GetInfoValues.
            var command = this._commandFactory.CreateInfo();
            var response = await this.Link.Send(command.Bytes, cancellationToken: cancellationToken);
            var result = response.OnSuccess(responseBase => this.GetInfoValues(responseBase));
            return result;
        }

        private Maybe<DeviceInfo> GetInfoValues(ResponseBase response)
        {
            // The reply bytes are parsed as an InfoResponse, and the device info comes from its
            // response values.
            var deviceInfoResult = response
            .ToResult()
            .OnSuccess(responseDefault => new InfoResponse(responseDefault.Bytes))
            .Ensure(infoResponse => infoResponse is not null, "Device info conversion failed");

            return deviceInfoResult.OnSuccess(infoResponse => infoResponse.GetResponseValues());
        }

        #endregion

        #region Default configuration v2

        /// <summary>
        /// Gets configuration parameters
        /// </summary>
        /// <param name="parameterIds">List of parameter IDs</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>List of response values which contain parameter ID and value</returns>
        public async Task<Result<List<ResponseValue>>> GetConfiguration(List<int> parameterIds, CancellationToken cancellationToken)
        {
            // Requests all listed parameter ids in one command with a sixty-second timeout.
            var getParametersCommand = this._commandFactory.CreateAdvancedGetCommand(parameterIds);
            var getParametersResult = await this.Link.Send(getParametersCommand.Bytes, TimeSpan.FromSeconds(60), cancellationToken);
            // An empty parse result becomes a failure with the message "Failed to get parameters".
            var result = getParametersResult.OnSuccess(response => this.GetParameters(response).ToResult("Failed to get parameters"));
            return result;
        }

        private Maybe<List<ResponseValue>> GetParameters(ResponseBase response)
        {
            // Only ResponseDefault replies are accepted. Any other ResponseBase subtype casts to
            // null and fails as a corrupted response before parsing.
            var readConfigurationResponseResult = response
            .ToResult()
            .OnSuccess(result => result as ResponseDefault)
            .Ensure(responseDefault => responseDefault is not null, "Corrupted response")
            .OnSuccess(responseDefault => new ReadConfigurationResponse(responseDefault.Bytes))
            .Ensure(readConfigurationResponse => readConfigurationResponse is not null, "Conversion failed");

            return readConfigurationResponseResult.OnSuccess(readConfigurationResponse => readConfigurationResponse.GetResponseValues());
        }

        /// <summary>
        /// Sets configuration parameter
        /// </summary>
        /// <param name="configurationParam">Configuration parameter ID and value</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Configuration parameter ID and value</returns>
        public async Task<Result<int>> SetConfiguration(KeyValuePair<int, object> configurationParam, CancellationToken cancellationToken)
        {
            // Wraps the single pair in a one-element list, so both overloads send the same command
            // shape.
            var setParametersCommand = this._commandFactory.CreateAdvancedSetCommand(new List<SetParameter>
            {
                new SetParameter(configurationParam.Key, configurationParam.Value)
            });
            var sendResult = await this.Link.Send(setParametersCommand.Bytes, TimeSpan.FromSeconds(60), cancellationToken);
            var result = sendResult.OnSuccess(this.GetSetParametersValue);
            return result;
        }

        public async Task<Result<int>> SetConfiguration(List<KeyValuePair<int, object>> configurationParams, CancellationToken cancellationToken)
        {
            // Each key becomes a parameter id and each value its payload, kept in list order.
            var setParameters = configurationParams.Select(x => new SetParameter(x.Key, x.Value)).ToList();
            var setParametersCommand = this._commandFactory.CreateAdvancedSetCommand(setParameters);
            var sendResult = await this.Link.Send(setParametersCommand.Bytes, TimeSpan.FromSeconds(60), cancellationToken);
            var result = sendResult.OnSuccess(this.GetSetParametersValue);
            return result;
        }

        private Result<int> GetSetParametersValue(ResponseBase response)
        {
            // The returned integer comes from the first response value only: its Value is turned
            // into text and parsed, so a value of 5 yields 5. Non-numeric text makes int.Parse
            // throw instead of producing a failed Result.
            var setParametersResponseResult = response
            .ToResult()
            .OnSuccess(responseDefault => new SetParametersResponse(responseDefault.Bytes))
            .Ensure(setParametersResponse => setParametersResponse is not null, "Conversion failed")
            .OnSuccess(setParametersResponse => setParametersResponse.GetResponseValues().ToResult("No response"))
            .OnSuccess(responsevalues => responsevalues.FirstOrDefault().Value)
            .OnSuccess(value => int.Parse(value.ToString()));

            return setParametersResponseResult;
        }

        public async Task<Result<bool>> StoreConfiguration(CancellationToken cancellationToken)
        {
            var storeConfigurationCommand = this._commandFactory.CreateAdvancedStoreConfigurationCommand();
            // Storing the configuration is given a 300-second timeout.
            var storeConfigurationResult = await this.Link.Send(storeConfigurationCommand.Bytes, TimeSpan.FromSeconds(300), cancellationToken);
            // The reply value maps to true only when it equals 1, so 0 or any other number gives
            // false; a send failure keeps the link error.
            var result = storeConfigurationResult.IsSuccess
                ? this.GetStoreConfigurationValue(storeConfigurationResult.Value).OnSuccess(value => value == 1)
                : Result.Fail<bool>(storeConfigurationResult.Error);
            return result;
        }

        private Result<int> GetStoreConfigurationValue(ResponseBase response)
        {
            // Uses the same first-value parsing as GetSetParametersValue, applied to a
            // StoreConfigurationResponse.
            var storeConfigurationResponseResult = response
            .ToResult()
            .OnSuccess(responseDefault => new StoreConfigurationResponse(responseDefault.Bytes))
            .Ensure(storeConfigurationResponse => storeConfigurationResponse is not null, "Conversion failed")
            .OnSuccess(storeConfigurationResponse => storeConfigurationResponse.GetResponseValues().ToResult("No response"))
            .OnSuccess(responsevalues => responsevalues.FirstOrDefault().Value)
            .OnSuccess(value => int.Parse(value.ToString()));

            return storeConfigurationResponseResult;
        }
        #endregion

        /// <summary>
        /// Reboots device and closes connection
        /// </summary>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Operation result</returns>
        public async virtual Task<Result> Reboot(CancellationToken cancellationToken)
        {
            // Returns the link's send result for the reboot command directly, and the method is
            // virtual so derived managers can add steps around it.
            var rebootCommand = this._commandFactory.CreateReboot();

            return await this.Link.Send(rebootCommand.Bytes, cancellationToken: cancellationToken);
        }

    }
}
