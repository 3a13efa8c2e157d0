/*
 * Sends "advanced" protocol requests to the connected device and turns the replies into typed
 * results. Most public methods build a RequestAdvancedCommand and pass it to AdvancedSendInternal,
 * which writes it through Link and, only if the write succeeds, reads a reply matched to the
 * command's ProtocolId and RequestId under a timeout. It then converts the reply to an
 * AdvancedResponse checked against the expected response ids. Each step returns a Result and later
 * steps run through OnSuccess, so a failed write, read or conversion skips the parsing and carries
 * the error to the caller. The shared state is Link and the instance Timeout.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using SerialPortWrapper.Interfaces;
using SerialPortWrapper.Response;
using Jalterex.Functional;
using UI.Core.Communication.Commands.AdvancedCommands;
using UI.Core.Communication.Interfaces;
using UI.Core.Communication.Models.FileManagement;
using UI.Core.Communication.Responses.AdvancedResponses;
using UI.Core.Communication.Responses.AdvancedResponses.Parsers;
using UI.Core.Helpers.Enums;
using log4net;
using System.Linq.Custom;
using System.Threading;
using AdvancedCommand = UI.Core.Helpers.Enums.AdvancedCommand;

namespace UI.Core.Communication.ConnectionManagers {
    public abstract partial class ConnectionManagerBase : IConnectionManager {

        /// <summary>
        /// The three status queries differ only in the command id, and all go through
        /// GetDeviceStatus and the StatusDataResponse parser.
        /// </summary>
        public Task<Result<List<ResponseValue>>> GetIoDeviceStatus(CancellationToken cancellationToken)
            => GetDeviceStatus(AdvancedCommand.CommandId.RequestIoInfo, cancellationToken);

        public Task<Result<List<ResponseValue>>> GetObdDeviceStatus(CancellationToken cancellationToken)
            => GetDeviceStatus(AdvancedCommand.CommandId.RequestObdInfo, cancellationToken);

        public Task<Result<List<ResponseValue>>> GetLvcanDeviceStatus(CancellationToken cancellationToken)
            => GetDeviceStatus(AdvancedCommand.CommandId.RequestLvcanInfo, cancellationToken);

        /// <summary>
        /// Sends the request with no payload and waits for the command's own ExpectedResponseId.
        /// The reply is parsed only when the send and read both succeeded.
        /// </summary>
        private async Task<Result<List<ResponseValue>>> GetDeviceStatus(AdvancedCommand.CommandId commandId, CancellationToken cancellationToken) {
            Result<Responses.AdvancedResponses.AdvancedResponse> deviceStatus = await this.AdvancedSendInternal(new RequestAdvancedCommand(commandId), cancellationToken);
            return deviceStatus.OnSuccess(GetStatusData);
        }

        /// <summary>
        /// Parses response.Bytes rather than Payload, so StatusDataResponse receives the bytes
        /// exactly as the response object holds them.
        /// </summary>
        private Result<List<ResponseValue>> GetStatusData(Responses.AdvancedResponses.AdvancedResponse response) {
            StatusDataResponse statusResponse = new StatusDataResponse(response.Bytes);
            return Result.Ok(statusResponse.GetValues());
        }

        /// <summary>
        /// Returns the payload unchanged. It serves as the OnSuccess mapper in GetSenorsIds.
        /// </summary>
        private static byte[] GetFlexibleSensorsIds(Responses.AdvancedResponses.AdvancedResponse response) => response.Payload;

        /// <summary>
        /// The one-byte payload is the numeric value of sensorType. DallasTemperature selects
        /// RequestDallasTemperatureIds, and every other sensor type selects RequestLlsFuelIds.
        /// </summary>
        public async Task<Result<byte[]>> GetSenorsIds(SensorType sensorType, CancellationToken cancellationToken) {
            var payload = new byte[] { (byte)sensorType };
            RequestAdvancedCommand advancedCommand = new RequestAdvancedCommand(sensorType == SensorType.DallasTemperature ? AdvancedCommand.CommandId.RequestDallasTemperatureIds : AdvancedCommand.CommandId.RequestLlsFuelIds, payload);
            Result<Responses.AdvancedResponses.AdvancedResponse> response = await this.AdvancedSendInternal(advancedCommand, cancellationToken);
            Result<byte[]> ids = response.OnSuccess(GetFlexibleSensorsIds);
            // The reply is cut at the first 0xFF byte. For example, a payload of 01 02 FF 03
            // yields 01 02, and a payload that starts with FF yields an empty array.
            return ids.OnSuccess(value => Result.Ok(value.TakeWhile(c => c != 0xFF).ToArray()));
        }
    }

    public abstract partial class ConnectionManagerBase {
        /// <summary>
        /// These five commands send no payload and wait for the expected reply. Only success or
        /// failure is returned, and the reply content is discarded.
        /// </summary>
        public Task<Result> FormatMicroSd(CancellationToken cancellationToken)
            => this.ExecuteAdvancedCommand(AdvancedCommand.CommandId.FormatSdCard, cancellationToken);

        public Task<Result> ResetSentData(CancellationToken cancellationToken)
            => this.ExecuteAdvancedCommand(AdvancedCommand.CommandId.ResetSentData, cancellationToken);

        public Task<Result> ResetReceivedData(CancellationToken cancellationToken)
            => this.ExecuteAdvancedCommand(AdvancedCommand.CommandId.ResetReceivedData, cancellationToken);

        public Task<Result> ResetSentSms(CancellationToken cancellationToken)
            => this.ExecuteAdvancedCommand(AdvancedCommand.CommandId.ResetSentSms, cancellationToken);

        public Task<Result> ResetReceivedSms(CancellationToken cancellationToken)
            => this.ExecuteAdvancedCommand(AdvancedCommand.CommandId.ResetReceivedSms, cancellationToken);

        /// <summary>
        /// Waits for the reply to the command's ExpectedResponseId and then drops it, so callers
        /// learn only whether the exchange succeeded.
        /// </summary>
        private async Task<Result> ExecuteAdvancedCommand(AdvancedCommand.CommandId commandId, byte[] payloadBytes, CancellationToken cancellationToken) {
            var response = await this.ExecuteAdvancedCommandWithResponse(commandId, payloadBytes, cancellationToken);
            return response.OnSuccess(() => Result.Ok());
        }

        /// <summary>
        /// Builds the command from the id and payload and sends it with the command's own
        /// ExpectedResponseId as the only accepted reply.
        /// </summary>
        private async Task<Result<AdvancedResponse>> ExecuteAdvancedCommandWithResponse(AdvancedCommand.CommandId commandId, byte[] payloadBytes, CancellationToken cancellationToken) {
            RequestAdvancedCommand advancedCommand = new RequestAdvancedCommand(commandId, payloadBytes);
            Result<AdvancedResponse> advancedResponse = await this.AdvancedSendInternal(advancedCommand, advancedCommand.ExpectedResponseId, cancellationToken);
            return advancedResponse;
        }

        /// <summary>
        /// Write-only path: the id and payload go to WriteCommandAsync and no reply is read, so any
        /// answer the device sends is left unconsumed.
        /// </summary>
        private async Task<Result> ExecuteAdvancedCommandWithoutReading(AdvancedCommand.CommandId commandId, byte[] payloadBytes, CancellationToken cancellationToken) {
            byte protocolId = (byte)commandId;
            return await this.AdvancedWrite(protocolId, payloadBytes, cancellationToken);
        }

        /// <summary>
        /// Casts the byte back to the enum, so the value in AdvancedWrite is the same id that
        /// ExecuteAdvancedCommandWithoutReading received.
        /// </summary>
        private Task<Result> AdvancedWrite(byte commandId, byte[] payloadBytes, CancellationToken cancellationToken)
            => this.WriteCommandAsync((AdvancedCommand.CommandId)commandId, payloadBytes, cancellationToken);

        /// <summary>
        /// Same as the payload overload, but with an empty payload array.
        /// </summary>
        private async Task<Result> ExecuteAdvancedCommand(AdvancedCommand.CommandId commandId, CancellationToken cancellationToken) {
            Result<AdvancedResponse> response = await this.ExecuteAdvancedCommandWithResponse(commandId, new byte[] { }, cancellationToken);
            return response.OnSuccess(() => Result.Ok());
        }

        /// <summary>
        /// Reads without writing first, so it only makes sense after the command has already been
        /// sent.
        /// </summary>
        private Task<Result<AdvancedResponse>> AdvancedReadInternal(Commands.AdvancedCommands.AdvancedCommand command, CancellationToken cancellationToken) {
            return this.AdvancedReadInternal(command, command.ExpectedResponseId, cancellationToken);
        }

        /// <summary>
        /// Thin alias of AdvancedReadInternal that expects the command's default response id.
        /// </summary>
        private Task<Result<AdvancedResponse>> ReadAdvancedResponse(Commands.AdvancedCommands.AdvancedCommand command, CancellationToken cancellationToken)
            => this.AdvancedReadInternal(command, cancellationToken);

        /// <summary>
        /// Write and read using the command's own ExpectedResponseId. Callers that need a different
        /// reply id use the overload below.
        /// </summary>
        private Task<Result<AdvancedResponse>> AdvancedSendInternal(Commands.AdvancedCommands.AdvancedCommand command, CancellationToken cancellationToken)
            => this.AdvancedSendInternal(command, command.ExpectedResponseId, cancellationToken);

        /// <summary>
        /// The read is chained with OnSuccess on the write task, so nothing is read when the write
        /// fails and the write's error is returned instead.
        /// </summary>
        private Task<Result<AdvancedResponse>> AdvancedSendInternal(Commands.AdvancedCommands.AdvancedCommand command, AdvancedCommand.ResponseId expected, CancellationToken cancellationToken)
            => this.Link.WriteAsync(command, cancellationToken).OnSuccess(() => this.AdvancedReadInternal(command, expected, cancellationToken));

        /// <summary>
        /// Wraps a single expected id in an array so all reads share one implementation.
        /// </summary>
        private Task<Result<AdvancedResponse>> AdvancedReadInternal(Commands.AdvancedCommands.AdvancedCommand command, AdvancedCommand.ResponseId expected, CancellationToken cancellationToken) {
            return this.AdvancedReadInternal(command, new[] { expected }, cancellationToken);
        }

        /// <summary>
        /// TimeoutOverride wins only when it is positive, so 0 or a negative value falls back to
        /// the instance Timeout; CaptureLog sets 30000 for its log request. ReadAsync is matched by
        /// the command's ProtocolId and RequestId, and "Read timeout" labels an expired wait. The
        /// ToResult message joins the expected ids with commas, for example "Failed to get Logs".
        /// ToAdvancedResponse then converts the raw response against those same ids.
        /// </summary>
        private Task<Result<AdvancedResponse>> AdvancedReadInternal(Commands.AdvancedCommands.AdvancedCommand command, AdvancedCommand.ResponseId[] expected, CancellationToken cancellationToken) {
            int timeout = command.TimeoutOverride > 0 ? command.TimeoutOverride : this.Timeout;
            return ResultTimeoutExtension.ExecuteWithTimeout<ResponseBase>(token => this.Link.ReadAsync(command.ProtocolId, command.RequestId, token), timeout, "Read timeout", cancellationToken)
                .ToResult($"Failed to get {string.Join(",", expected)}")
                .OnSuccess(response => response.ToAdvancedResponse(expected));
        }
    }

    // Bluetooth
    public abstract partial class ConnectionManagerBase {
        /// <summary>
        /// Every Bluetooth operation here nests two commands. An inner command built from the
        /// operation id only supplies its GetPayload bytes, which become the payload of an outer
        /// BTControl command. Only the outer command is sent, with its ExpectedResponseId, and the
        /// reply is converted by ToBluetooth.
        /// </summary>
        public async Task<Result<BluetoothControlInfo>> EnableDiscoverable(CancellationToken cancellationToken) {
            var discoverable = new RequestAdvancedCommand(AdvancedCommand.CommandId.BTControlDiscoverable);
            byte[] payload = discoverable.GetPayload();
            var command = new RequestAdvancedCommand(AdvancedCommand.CommandId.BTControl, payload);
            Result<AdvancedResponse> response = await this.AdvancedSendInternal(command, command.ExpectedResponseId, cancellationToken);
            return response.OnSuccess(btResponse => btResponse.ToBluetooth());
        }

        /// <summary>
        /// Same BTControl wrapping, with BTScanStart as the inner id.
        /// </summary>
        public async Task<Result<BluetoothControlInfo>> StartScan(CancellationToken cancellationToken) {
            var discoverable = new RequestAdvancedCommand(AdvancedCommand.CommandId.BTScanStart);
            byte[] payload = discoverable.GetPayload();
            var command = new RequestAdvancedCommand(AdvancedCommand.CommandId.BTControl, payload);
            Result<AdvancedResponse> response = await this.AdvancedSendInternal(command, command.ExpectedResponseId, cancellationToken);
            return response.OnSuccess(btResponse => btResponse.ToBluetooth());
        }

        /// <summary>
        /// Same BTControl wrapping, with BTScanStop as the inner id.
        /// </summary>
        public async Task<Result<BluetoothControlInfo>> StopScan(CancellationToken cancellationToken) {
            var discoverable = new RequestAdvancedCommand(AdvancedCommand.CommandId.BTScanStop);
            byte[] payload = discoverable.GetPayload();
            var command = new RequestAdvancedCommand(AdvancedCommand.CommandId.BTControl, payload);
            Result<AdvancedResponse> response = await this.AdvancedSendInternal(command, command.ExpectedResponseId, cancellationToken);
            return response.OnSuccess(btResponse => btResponse.ToBluetooth());
        }

        /// <summary>
        /// Same BTControl wrapping, with BTScanState as the inner id; the reply is read as
        /// BluetoothControlInfo.
        /// </summary>
        public async Task<Result<BluetoothControlInfo>> GetScanState(CancellationToken cancellationToken) {
            var discoverable = new RequestAdvancedCommand(AdvancedCommand.CommandId.BTScanState);
            byte[] payload = discoverable.GetPayload();
            var command = new RequestAdvancedCommand(AdvancedCommand.CommandId.BTControl, payload);
            Result<AdvancedResponse> response = await this.AdvancedSendInternal(command, command.ExpectedResponseId, cancellationToken);
            return response.OnSuccess(btResponse => btResponse.ToBluetooth());
        }

        /// <summary>
        /// Same BTControl wrapping, with BTScanList as the inner id.
        /// </summary>
        public async Task<Result<BluetoothControlInfo>> GetDiscoveredList(CancellationToken cancellationToken) {
            var discoverable = new RequestAdvancedCommand(AdvancedCommand.CommandId.BTScanList);
            byte[] payload = discoverable.GetPayload();
            var command = new RequestAdvancedCommand(AdvancedCommand.CommandId.BTControl, payload);
            Result<AdvancedResponse> response = await this.AdvancedSendInternal(command, command.ExpectedResponseId, cancellationToken);
            return response.OnSuccess(btResponse => btResponse.ToBluetooth());
        }

        /// <summary>
        /// Same BTControl wrapping, with BTPairList as the inner id.
        /// </summary>
        public async Task<Result<BluetoothControlInfo>> GetPairedList(CancellationToken cancellationToken) {
            var discoverable = new RequestAdvancedCommand(AdvancedCommand.CommandId.BTPairList);
            byte[] payload = discoverable.GetPayload();
            var command = new RequestAdvancedCommand(AdvancedCommand.CommandId.BTControl, payload);
            Result<AdvancedResponse> response = await this.AdvancedSendInternal(command, command.ExpectedResponseId, cancellationToken);
            return response.OnSuccess(btResponse => btResponse.ToBluetooth());
        }

        /// <summary>
        /// The address string goes into the inner command's constructor, so it reaches the device
        /// inside the inner payload that BTControl carries.
        /// </summary>
        public async Task<Result<BluetoothControlInfo>> StartPairing(string address, CancellationToken cancellationToken) {
            var discoverable = new RequestAdvancedCommand(AdvancedCommand.CommandId.BTPairStart, address);
            byte[] payload = discoverable.GetPayload();
            var command = new RequestAdvancedCommand(AdvancedCommand.CommandId.BTControl, payload);
            Result<AdvancedResponse> response = await this.AdvancedSendInternal(command, command.ExpectedResponseId, cancellationToken);
            return response.OnSuccess(btResponse => btResponse.ToBluetooth());
        }

        /// <summary>
        /// Same BTControl wrapping, with BTPairStatus as the inner id and no extra argument.
        /// </summary>
        public async Task<Result<BluetoothControlInfo>> GetPairingStatus(CancellationToken cancellationToken) {
            var discoverable = new RequestAdvancedCommand(AdvancedCommand.CommandId.BTPairStatus);
            byte[] payload = discoverable.GetPayload();
            var command = new RequestAdvancedCommand(AdvancedCommand.CommandId.BTControl, payload);
            Result<AdvancedResponse> response = await this.AdvancedSendInternal(command, command.ExpectedResponseId, cancellationToken);
            return response.OnSuccess(btResponse => btResponse.ToBluetooth());
        }

        /// <summary>
        /// The pin string is placed in the inner command's payload, just as the address is for
        /// pairing.
        /// </summary>
        public async Task<Result<BluetoothControlInfo>> EnterPin(string pin, CancellationToken cancellationToken) {
            var discoverable = new RequestAdvancedCommand(AdvancedCommand.CommandId.BTEnterPin, pin);
            byte[] payload = discoverable.GetPayload();
            var command = new RequestAdvancedCommand(AdvancedCommand.CommandId.BTControl, payload);
            Result<AdvancedResponse> response = await this.AdvancedSendInternal(command, command.ExpectedResponseId, cancellationToken);
            return response.OnSuccess(btResponse => btResponse.ToBluetooth());
        }

        /// <summary>
        /// Same BTControl wrapping, with BTPairClearAll as the inner id and no address.
        /// </summary>
        public async Task<Result<BluetoothControlInfo>> ClearAllPairedList(CancellationToken cancellationToken) {
            var discoverable = new RequestAdvancedCommand(AdvancedCommand.CommandId.BTPairClearAll);
            byte[] payload = discoverable.GetPayload();
            var command = new RequestAdvancedCommand(AdvancedCommand.CommandId.BTControl, payload);
            Result<AdvancedResponse> response = await this.AdvancedSendInternal(command, command.ExpectedResponseId, cancellationToken);
            return response.OnSuccess(btResponse => btResponse.ToBluetooth());
        }

        /// <summary>
        /// The address string goes in the inner payload to select the paired entry; the call is
        /// otherwise the same as ClearAllPairedList.
        /// </summary>
        public async Task<Result<BluetoothControlInfo>> ClearPairedByAddress(string address, CancellationToken cancellationToken) {
            var discoverable = new RequestAdvancedCommand(AdvancedCommand.CommandId.BTPairClear, address);
            byte[] payload = discoverable.GetPayload();
            var command = new RequestAdvancedCommand(AdvancedCommand.CommandId.BTControl, payload);
            Result<AdvancedResponse> response = await this.AdvancedSendInternal(command, command.ExpectedResponseId, cancellationToken);
            return response.OnSuccess(btResponse => btResponse.ToBluetooth());
        }

        /// <summary>
        /// Uses the same BTControl wrapping, but the reply is converted with ToResult into a list
        /// of ResponseValue instead of BluetoothControlInfo.
        /// </summary>
        public async Task<Result<List<ResponseValue>>> DiscoverBleDevices(CancellationToken cancellationToken) {
            var discoverable = new RequestAdvancedCommand(AdvancedCommand.CommandId.ScanBtBleDevices);
            byte[] payload = discoverable.GetPayload();
            var command = new RequestAdvancedCommand(AdvancedCommand.CommandId.BTControl, payload);
            Result<AdvancedResponse> response = await this.AdvancedSendInternal(command, command.ExpectedResponseId, cancellationToken);
            return response.OnSuccess(discoverableResponse => discoverableResponse.ToResult());
        }

        /// <summary>
        /// The address is passed as raw bytes rather than a string, and the reply is parsed into
        /// ResponseValue entries like DiscoverBleDevices.
        /// </summary>
        public async Task<Result<List<ResponseValue>>> GetBleServices(byte[] address, CancellationToken cancellationToken) {
            var discoverable = new RequestAdvancedCommand(AdvancedCommand.CommandId.GetBleService, address);
            byte[] payload = discoverable.GetPayload();
            var command = new RequestAdvancedCommand(AdvancedCommand.CommandId.BTControl, payload);
            Result<AdvancedResponse> response = await this.AdvancedSendInternal(command, command.ExpectedResponseId, cancellationToken);
            return response.OnSuccess(discoverableResponse => discoverableResponse.ToResult());
        }
    }

    // Log
    public abstract partial class ConnectionManagerBase {
        /// <summary>
        /// Runs a fixed sequence: start capture, wait logCaptureTimeout, stop capture, then request
        /// the collected logs. Each step returns at once on failure. If the start fails, no stop
        /// command is sent.
        /// </summary>
        public async Task<Result<StringBuilder>> CaptureLog(TimeSpan logCaptureTimeout, CancellationToken cancellationToken) {
            RequestAdvancedCommand captureCommand = new RequestAdvancedCommand(AdvancedCommand.CommandId.StartLogCapture);
            Result<AdvancedResponse> captureResponse = await this.AdvancedSendInternal(captureCommand, cancellationToken);
            if (captureResponse.IsFailure) {
                return Result.Fail<StringBuilder>(captureResponse.Error);
            }

            var log = new StringBuilder();
            try {
                // Cancelling the token only ends this wait early. The method still goes on to send
                // the stop and log requests with the same token.
                await Task.Delay(logCaptureTimeout, cancellationToken);
            } catch (Exception ex) when (ex is OperationCanceledException) {
                // ignored
            }

            RequestAdvancedCommand stopCommand = new RequestAdvancedCommand(AdvancedCommand.CommandId.StopLogCapture);
            Result<AdvancedResponse> stopResponse = await this.AdvancedSendInternal(stopCommand, cancellationToken);
            if (stopResponse.IsFailure) {
                return Result.Fail<StringBuilder>(stopResponse.Error);
            }

            RequestAdvancedCommand requestLogsCommand = new RequestAdvancedCommand(AdvancedCommand.CommandId.RequestLogs);
            // The log request replaces the default Timeout with 30000 for this read only.
            requestLogsCommand.TimeoutOverride = 30000;
            // The expected reply is ResponseId.Logs, passed explicitly rather than taken from the
            // command's ExpectedResponseId.
            Result<AdvancedResponse> finalLogsResponse = await this.AdvancedSendInternal(requestLogsCommand, AdvancedCommand.ResponseId.Logs, cancellationToken);
            if (finalLogsResponse.IsFailure) {
                return Result.Fail<StringBuilder>(finalLogsResponse.Error);
            }

            // Entries whose Data is not a string, including null, are skipped. The remaining
            // strings are appended in the order the parser returns them.
            var responses = new LogStringResponse(finalLogsResponse.Value.Bytes).GetValues();
            foreach (ResponseValue responseText in responses) {
                string value = responseText.Data as string;
                if (value == null) {
                    continue;
                }

                // string.Concat on a single string returns that string, so each value is appended
                // unchanged.
                log.Append(string.Concat(value));
            }

            return Result.Ok(log);
        }
    }

    // Accelerometer capture
    public abstract partial class ConnectionManagerBase {
        /// <summary>
        /// accCaptureTime is cast to a single byte. Under default unchecked arithmetic, values
        /// above 255 keep only the low byte, so 300 sends 44.
        /// </summary>
        public async Task<Result> StartCaptureAcc(int accCaptureTime, CancellationToken cancellationToken) {
            byte[] payload = {(byte)accCaptureTime};
            return await this.ExecuteAdvancedCommand(AdvancedCommand.CommandId.StartReadAcc, payload, cancellationToken);
        }

        /// <summary>
        /// Sends StopReadAcc with an empty payload and reports only success or failure.
        /// </summary>
        public Task<Result> StopCaptureAcc(CancellationToken cancellationToken)
            => this.ExecuteAdvancedCommand(AdvancedCommand.CommandId.StopReadAcc, cancellationToken);

        /// <summary>
        /// Sends GetAccResult with no payload. On success it parses response.Bytes with
        /// RawDataResponse and hands the values to ToAccResults, whose Result is returned as is.
        /// </summary>
        public async Task<Result<List<AccResult>>> UploadAccData(string imei, string logDir, CancellationToken cancellationToken) {
            var command = new RequestAdvancedCommand(AdvancedCommand.CommandId.GetAccResult);
            Result<AdvancedResponse> response = await this.AdvancedSendInternal(command, cancellationToken);
            if (response.IsFailure) {
                return Result.Fail<List<AccResult>>(response.Error);
            }
        
            Jalterex.Functional.Result<List<AccResult>> result =
                new List<ResponseValue>(new RawDataResponse(response.Value.Bytes).GetValues()).ToAccResults();
            return result;
        }
    }

    // Digital Lines
    public abstract partial class ConnectionManagerBase {
        /// <summary>
        /// Payload is the line id as one byte followed by the state byte: 0x01 here and 0x00 in
        /// ToggleOffDout. For example, id 2 sends 02 01.
        /// </summary>
        public Task<Result> ToggleOnDout(int id, CancellationToken cancellationToken) {
            return this.ExecuteAdvancedCommand(AdvancedCommand.CommandId.ToggleDout, new byte[] { (byte)id, 0x01 }, cancellationToken);
        }

        /// <summary>
        /// Same command as ToggleOnDout with a state byte of 0x00; ids above 255 keep only their
        /// low byte.
        /// </summary>
        public Task<Result> ToggleOffDout(int id, CancellationToken cancellationToken) {
            return this.ExecuteAdvancedCommand(AdvancedCommand.CommandId.ToggleDout, new byte[] { (byte)id, 0x00 }, cancellationToken);
        }
    }

    // Log Dump
    public abstract partial class ConnectionManagerBase {
        /// <summary>
        /// Parses the reply with HexaStringResponse and joins the string values into one string,
        /// which ToFileDumpStructure turns into the result.
        /// </summary>
        public async Task<Result<FileDumpStructure>> GetDumpFilesStructureLegacy(CancellationToken cancellationToken) {
            RequestAdvancedCommand command = new RequestAdvancedCommand(AdvancedCommand.CommandId.GetDumpFileStructure);
            Result<AdvancedResponse> response = await this.AdvancedSendInternal(command, cancellationToken);

            return response.OnSuccess(
                dumpResponse => {
                    // The parser reads the response's full Bytes, not only its Payload.
                    var fileDumpResponse = new HexaStringResponse(dumpResponse.Bytes).GetValues();
                    string dumpData = string.Empty;
                    // Values whose Data is not a string are skipped, so they do not break the
                    // concatenation.
                    foreach (ResponseValue responseText in fileDumpResponse) {
                        string value = responseText.Data as string;
                        if (value == null) {
                            continue;
                        }

                        // Pieces are joined in parser order without separators, so the dump text
                        // arrives split across values and only makes sense once rebuilt.
                        dumpData += value;
                    }

                    return Result.Ok(dumpData.ToFileDumpStructure());
                });
        }
    }

    // Certificate Uploading
    public abstract partial class ConnectionManagerBase {
        /// <summary>
        /// Joins the HexaStringResponse string values and parses them with
        /// ToCertificateInDeviceInfo.
        /// </summary>
        public async Task<Result<List<CertificateInDeviceInfo>>> ListExistingCertificateFilesLegacy(CancellationToken cancellationToken) {
            RequestAdvancedCommand command = new RequestAdvancedCommand(AdvancedCommand.CommandId.ListOfAllCertificateOrKeyFiles);
            Result<AdvancedResponse> response = await this.AdvancedSendInternal(command, cancellationToken);

            return response.OnSuccess(
                certificateFileDump => {
                    var certificateFileDumpResponse = new HexaStringResponse(certificateFileDump.Bytes).GetValues();
                    // Cast<string> throws InvalidCastException for any non-null Data that is not a
                    // string, unlike the dump parser, which skips such values. Null Data passes
                    // the cast and is concatenated as an empty string.
                    string certificateData = certificateFileDumpResponse.Select(value => value.Data).Cast<string>().Aggregate(string.Empty, (current, value) => current + value);
                    return Result.Ok(certificateData.ToCertificateInDeviceInfo());
                });
        }

        /// <summary>
        /// The file path string is placed in the FileManagementRequest command itself. The reply is
        /// converted by ToFileUploadResult only when the send and read succeed.
        /// </summary>
        public async Task<Result<FileUploadInfo>> NotifyDeviceWithUploadingLegacy(string filePath, CancellationToken cancellationToken) {
            RequestAdvancedCommand command = new RequestAdvancedCommand(AdvancedCommand.CommandId.FileManagementRequest, filePath);
            Result<AdvancedResponse> response = await this.AdvancedSendInternal(command, cancellationToken);
            return response.OnSuccess(fileUploadResponse => fileUploadResponse.ToFileUploadResult());
        }
    }
}
