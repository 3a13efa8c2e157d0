using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Jalterex.Functional;
using InTheHand.Net.Sockets;
using SerialPortWrapper.Interfaces;
using SerialPortWrapper.Response;
using Jalterex.Firmware;
using Jalterex.Firmware.Configuration;
using Jalterex.Firmware.Conventions;
using Jalterex.Firmware.Events;
using Jalterex.WPF.Base;
using UI.Core.Communication.Commands;
using UI.Core.Communication.Commands.AmiCodeCommands;
using UI.Core.Communication.Commands.DebugDataCommands;
using UI.Core.Communication.Commands.EscapeCommands;
using UI.Core.Communication.Commands.FileManagementCommands;
using UI.Core.Communication.Commands.KeywordCommands;
using UI.Core.Communication.Commands.StoreConfiguration;
using UI.Core.Communication.FirmwareUpdater;
using UI.Core.Communication.Interfaces;
using UI.Core.Communication.InternalTransmission.Requests.UpdateFirmwareRequest;
using UI.Core.Communication.Models;
using UI.Core.Communication.Models.FileManagement;
using UI.Core.Communication.Responses;
using UI.Core.Communication.Responses.AdvancedResponses;
using UI.Core.Communication.Responses.AdvancedResponses.Parsers;
using UI.Core.Communication.Responses.AmiCodeResponses;
using UI.Core.Communication.Responses.DebugDataResponses;
using UI.Core.Communication.Responses.FileManagementResponses;
using UI.Core.Conventions;
using UI.Core.Exceptions;
using UI.Core.Helpers;
using UI.Core.Helpers.Enums;
using Unit = SerialPortWrapper.Response.Unit;

namespace UI.Core.Communication.ConnectionManagers
{
  /// <summary>
  /// Provides the base implementation for managing connections and communication with a device.
  /// </summary>
  public abstract partial class ConnectionManagerBase : IConnectionManager
  {
    public abstract ILink Link { get; }

    public abstract int Timeout { get; }

    /// <summary>
    /// This event handler captures the progress of transmission
    /// </summary>
    public event TransmissionEventHandler OnTransmissionStateChanged;

    /// <summary>
    /// Gets a value indicating whether the connection link is connected.
    /// </summary>
    /// <value>
    /// <c>true</c> if the connection link is connected; otherwise, <c>false</c>.
    /// </value>
    public bool Connected => Link != null && Link.Connected;

    /// <summary>
    /// Internally connects to the device over the link.
    /// </summary>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>The result of the connection operation.</returns>
    private async Task<Result> InternalConnect(
    CancellationToken cancellationToken)
    {
      return await Link.ConnectAsync(cancellationToken);
    }

    /// <summary>
    /// Gets the device information asynchronously.
    /// </summary>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>A task representing the operation. The task result contains the device information if successful, or an error if unsuccessful.</returns>

    public virtual async Task<Result<DeviceInfo>> GetDeviceInfo(CancellationToken cancellationToken)
    {
      return await GetDeviceInfoInternal(cancellationToken);
    }

    /// <summary>
    /// Internally retrieves the device information.
    /// </summary>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>The result of the device information retrieval operation.</returns>
    private Task<Result<DeviceInfo>> GetDeviceInfoInternal(CancellationToken cancellationToken)
    {
      return Link.WriteAsync(InfoCommand.Default, cancellationToken)
          .OnSuccess(() => Jalterex.Functional.ResultTimeoutExtension.ExecuteWithTimeout(token => Link.ReadAsync(token), Timeout, "Info command timed out", cancellationToken).ToResult("Not connected", ConnectionManagerBase.Log))
          .OnSuccess(infoResponse => GetInfoValues(infoResponse).ToResult("Failed to get info", ConnectionManagerBase.Log));
    }

    /// <summary>
    /// Gets the device information from the specified port.
    /// </summary>
    /// <param name="target">The target port.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>The device information.</returns>
    public virtual async Task<Result<DeviceInfo>> GetDeviceInfoFromPort(
    string target, CancellationToken cancellationToken)
    {
      return await GetDeviceInfoFromPortInternal(target, cancellationToken);
    }

    /// <summary>
    /// Gets the device information from the specified port.
    /// </summary>
    /// <param name="target">The target port.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>The device information.</returns>
    private async Task<Result<DeviceInfo>> GetDeviceInfoFromPortInternal(
    string target, CancellationToken cancellationToken)
    {
      return await Disconnect(target, cancellationToken)
        .OnSuccess(() => Connect(target, cancellationToken))
        .OnSuccess(() => GetDeviceInfoInternal(cancellationToken));
    }

    /// <summary>
    /// Connects to the specified target.
    /// </summary>
    /// <param name="target">The target to connect to.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>A task representing the asynchronous operation. The task result contains a <see cref="Result"/> indicating the success or failure of the connection.</returns>
    public async Task<Result> Connect(string target, CancellationToken cancellationToken)
    {
      if (target == null)
      {
        throw new InvalidOperationException("Target cannot be null");
      }

      if (Link == null)
        throw new InvalidOperationException("Link cannot be null");

      if (Connected)
        Link.Disconnect();

      // The cancellation token is overridden with a new 60 second timeout
      // to prevent issues on high loads.
      using (var ctx = new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(60)))
      {
        return await InternalConnect(ctx.Token);
      }
    }

    /// <summary>
    /// Disconnects from the current connection asynchronously.
    /// </summary>
    /// <param name="target">The target to disconnect from.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>A task representing the asynchronous operation. The task result contains the result of the disconnection operation.</returns>
    public virtual async Task<Result> Disconnect(string target, CancellationToken cancellationToken)
    {
      return Link.Disconnect();
    }

    /// <summary>
    /// Reads the configuration.
    /// </summary>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains the configuration.</returns>
    public Task<Result<List<ResponseValue>>>
        ReadConfiguration(CancellationToken cancellationToken)
    {
      return
          GetConfigurationCount(cancellationToken)
              .OnFailure(error => new Exception(error.Message))
              .OnSuccess(count => ReadConfiguration(0, count, cancellationToken))
              ;
    }

    /// <summary>
    /// Stores the configuration parameters.
    /// </summary>
    /// <param name="propertyEntries">The dictionary containing property entries.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>A task representing the asynchronous operation. The task result contains the result of the operation.</returns>
    public virtual async Task<Result> StoreConfiguration(
          Dictionary<int, object> propertyEntries,
          CancellationToken cancellationToken)
    {

      return await Jalterex.Functional.TaskResultExtensions.AsResult(Task.Run(() => propertyEntries
        .Select(kvp => new SetParameter(kvp.Key, kvp.Value))))
        .OnSuccess<IEnumerable<SetParameter>>(setParameters => Link.WriteAsync(
            SetParametersCommand.Create(setParameters), cancellationToken))
        .OnSuccess(response =>
          Jalterex.Functional.ResultExtensions.AsResult(response, "Cannot store configuration")
            .Ensure(resp => resp is SetParametersResponse, "Invalid response"))
        .OnSuccess(response => Log.DebugResult(response))
        .OnSuccess(response => (SetParametersResponse)response)
        .OnSuccess(response => response.AsResult(

            resp =>
              resp.ResponseValues.Any()
                  && resp.IsSuccess
                  && resp.IsResponseMatch(propertyEntries),
            "Failed to store configuration"))
        .OnSuccess(response =>
          Jalterex.Functional.ResultTimeoutExtension.ExecuteWithTimeout((cancellationToken) => Link.ReadAsync(cancellationToken), Timeout,
            $"{nameof(StoreConfigurationCommand)} timed out", cancellationToken)
            .OnSuccess(ackResponse =>
                StoreConfigurationResponse.OfCommand(ackResponse)
                    .AsResult("Invalid response"))
            .OnSuccess(setParametersResponse =>
                setParametersResponse.AsResult(
                    response =>
                        response.ResponseValues.Any()
                        && response.IsSuccess
                        && response.ResponseValues.All(
                            rp => rp.Id >= 0),
                    "Invalid response"))
            .OnSuccess(async setParametersResponse =>
                (await GetResponseValues(
                    setParametersResponse.ResponseValues.First().Value,
                    new StoreConfigurationCommand(), cancellationToken)))
        .OnSuccess(response => Log.DebugResult(response))
        .OnSuccess(list => list.Select(info => info.Id).ToList())
        .OnSuccess(_ => propertyEntries.Keys.ToList().AsResult("Procedure failed."))
        .OnSuccess(async ids => await StateInvalidationExtensions.InvalidateTableMergeBatch(Link, ids, cancellationToken)),
       "An error occured while writing configuration");
    }
    /// <summary>
    /// Performs a SIM PIN operation on the device.
    /// </summary>
    public virtual async Task<Result<SimOperationInfo>> SimPinOperation(string port, SimPinOperationCode operationCode, string currentPin, string newPin, CancellationToken cancellationToken)
    {
      return await Link.WriteAsync(new SimOperationCommand(operationCode, currentPin, newPin), cancellationToken)
          .OnSuccess(response => response.AsResult("Empty response", ConnectionManagerBase.Log)
            .Ensure(resp => resp is SimOperationResponse, "Invalid response type"))
          .OnSuccess(response => (SimOperationResponse)response)
          .OnSuccess(response => response.AsResult(resp => resp.Active, "Inactive response"))
          .OnSuccess(response => response.OperationStatus.ToResult("Empty operation status", ConnectionManagerBase.Log));
    }

    /// <summary>
    /// Sets the keyword for the connection.
    /// </summary>
    /// <param name="keyword">The keyword to be set.</param>
    /// <param name="keywordRepeat">The repeated keyword.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>The result of the operation, containing the keyword info.</returns>
    public async Task<Result<KeywordInfo>> SetKeyword(
      string keyword, string keywordRepeat, CancellationToken cancellationToken)
    {
      return await Link.WriteAsync(
          SetKeywordCommand.Create(keyword, keywordRepeat), cancellationToken)
        .OnSuccess(response =>
            response.AsResult("Empty response", ConnectionManagerBase.Log)
                .Ensure(resp => resp is KeywordResponse, "Invalid response type"))
        .OnSuccess(response => (KeywordResponse)response)
        .OnSuccess(response =>
            response.AsResult(resp => resp.Active, "Inactive response"))
        .OnSuccess(response =>
            response.KeywordInfo.ToResult("Empty keyword info", ConnectionManagerBase.Log));
    }

    /// <summary>
    /// Enters a keyword on the connected device.
    /// </summary>
    /// <param name="keyword">The keyword to be entered.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>The result of the operation, containing the entered keyword information.</returns>
    public async Task<Result<KeywordInfo>> EnterKeyword(string keyword, CancellationToken cancellationToken)
    {
      return await Link.WriteAsync(EnterKeywordCommand.Create(keyword), cancellationToken)
        .OnSuccess(response =>
            response.AsResult("Empty response", ConnectionManagerBase.Log)
                    .Ensure(resp => resp is KeywordResponse, "Invalid response type"))
        .OnSuccess(response => (KeywordResponse)response)
        .OnSuccess(response =>
            response.AsResult(resp => resp.Active, "Inactive response"))
        .OnSuccess(response =>
            response.KeywordInfo.ToResult("Empty keyword info", ConnectionManagerBase.Log));
    }

    /// <summary>
    /// Retrieves the keyword status asynchronously.
    /// </summary>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>A task representing the asynchronous operation. The task result contains the keyword information.</returns>
    public async Task<Result<KeywordInfo>> GetKeywordStatus(CancellationToken cancellationToken)
    {
      return await GetKeywordStatusInternal(cancellationToken);
    }

    /// <summary>
    /// Retrieves the keyword status asynchronously.
    /// </summary>
    /// <param name="disableLog">Whether log should be disabled.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>A task representing the asynchronous operation. The task result contains the keyword information.</returns>
    public async Task<Result<KeywordInfo>> GetKeywordStatus(string target, bool disableLog, CancellationToken cancellationToken)
    {
      return await GetKeywordStatusInternal(cancellationToken);
    }

    /// <summary>
    /// Retrieves the internal keyword status asynchronously.
    /// </summary>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>A task representing the asynchronous operation. The task result contains the keyword info if successful, or an error if unsuccessful.</returns>
    private Task<Result<KeywordInfo>> GetKeywordStatusInternal(CancellationToken cancellationToken)
    {
      GetKeywordStatusCommand command = GetKeywordStatusCommand.Default;
      return Link.WriteAsync(command, cancellationToken)
          .OnSuccess(() =>
            Jalterex.Functional.ResultTimeoutExtension.ExecuteWithTimeout(token => Link.ReadAsync(token, new byte[] { 13 }), Timeout, "Timeout", cancellationToken)
                .ToResult("Failed to get keyword status"))
          .OnSuccess(response => GetKeywordInfo(response))
          .ToResult("Failed to get response");
    }

    /// <summary>
    /// Removes the keyword asynchronously.
    /// </summary>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>A task representing the asynchronous operation. The task result contains the keyword information if the operation is successful; otherwise, it contains an error.</returns>
    public async Task<Result<KeywordInfo>> RemoveKeyword(CancellationToken cancellationToken)
    {
      return await Link.WriteAsync(RemoveKeywordCommand.Default, cancellationToken)
        .OnSuccess(response =>
            response.AsResult("Empty response", ConnectionManagerBase.Log)
                    .Ensure(resp => resp is KeywordResponse, "Invalid response type"))
        .OnSuccess(response => (KeywordResponse)response)
        .OnSuccess(response =>
            response.AsResult(resp => resp.Active, "Inactive response"))
        .OnSuccess(response =>
            response.KeywordInfo.ToResult("Empty keyword info", ConnectionManagerBase.Log));
    }

    /// <summary>
    /// Change device's keyword.
    /// </summary>
    /// <param name="oldKeyword">Current keyword. It must be same as on the device.</param>
    /// <param name="newKeyword">Must be same as new keyword on the device or the keyword may be corrupted.</param>
    /// <returns>New keyword information</returns> 
    public async Task<Result<KeywordInfo>> ChangeKeyword(
        string oldKeyword,
        string newKeyword, CancellationToken cancellationToken)
    {
      return await Link.WriteAsync(
          ChangeKeywordCommand.Create(oldKeyword, newKeyword), cancellationToken)
        .OnSuccess(response =>
            response.AsResult("Empty response", ConnectionManagerBase.Log)
                    .Ensure(resp => resp is KeywordResponse, "Invalid response type"))
        .OnSuccess(response => (KeywordResponse)response)
        .OnSuccess(response =>
            response.AsResult(resp => resp.Active, "Inactive response"))
        .OnSuccess(response =>
            response.KeywordInfo.ToResult("Empty keyword info", ConnectionManagerBase.Log));
    }

    /// <summary>
    /// Gets the unlock code asynchronously.
    /// </summary>
    /// <param name="target">The target port.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>The unlock code as a string.</returns>
    /// <exception cref="InvalidResultException">Thrown when the result is invalid.</exception>
    public async Task<Result<string>> GetUnlockCode(string target, CancellationToken cancellationToken)
    {
      //The code below disables logging, then restores it, so it doesn't clog the console as on every unlock action there would be unnecessary attempt to get keyword status, which returns invalid status.
      return await GetKeywordStatus(target, true, cancellationToken)
        .OnSuccess(result => UnlockCodeGenerator.Default.Generate((uint)result.Key)
            .ToResult(new InvalidResultException("Failed to get unlock code", ConnectionManagerBase.Log)));
    }

    /// <summary>
    /// Unlocks the device with the specified code asynchronously.
    /// </summary>
    /// <param name="code">The unlock code.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>A task representing the asynchronous operation. The task result contains the keyword information.</returns>
    public async Task<Result<KeywordInfo>> UnlockDevice(string code, CancellationToken cancellationToken)
    {
      return await Link.WriteAsync(UnlockDeviceCommand.Create(code), cancellationToken)
        .OnSuccess(response =>
            response.AsResult("Empty response", ConnectionManagerBase.Log)
                .Ensure(resp => resp is KeywordResponse, "Invalid response type"))
        .OnSuccess(response => (KeywordResponse)response)
        .OnSuccess(response =>
            response.AsResult(resp => resp.Active, "Inactive response"))
        .OnSuccess(response =>
            response.KeywordInfo.ToResult("Empty keyword info", ConnectionManagerBase.Log));
    }

    /// <summary>
    /// Resets the device to its default state.
    /// </summary>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains the result of the operation.</returns>
    public virtual async Task<Result> ResetToDefault(CancellationToken cancellationToken)
    {
      return await Task.WhenAll(Link.WriteAsync(DefaultSettingsCommand.Default, cancellationToken)
              .OnSuccess(response => response.AsResult("Empty response", () => (Unit)null, ConnectionManagerBase.Log)
                  .Ensure(resp => resp is Unit, response.IsSuccess ? "Empty response" : "Reset command Failed")))
          .AsResult("Resetting device");
    }

    public async Task<FirmwareUpdateResult> UpdateFirmware(
            FirmwareConfiguration firmwareConfiguration,
            CancellationToken cancellationToken)
    {
      var request = new FirmwareUpdateRequest(
              Link,
              firmwareConfiguration)
      {
        OriginalInfo = await GetDeviceInfo(cancellationToken).OnSuccess(info=>info)
      };

      FirmwareUpdater.Core.BootMetadata bootMetadata = default(FirmwareUpdater.Core.BootMetadata);

      var firmwareStreamOptional = FirmwareHelpers.GetFirmwareStream(request.FirmwareConfiguration)
          .ToResult("Not possible to create firmware stream");
      if (!firmwareStreamOptional.HasValue)
      {
        return FirmwareUpdateResult.OfStatus(
            FirmwareUpdateStatus.FirmwareNotFound);
      }

      var firmwareStreamResult = firmwareStreamOptional.Value;

      if (firmwareStreamResult.IsSuccess == false)
      {
        return FirmwareUpdateResult.OfStatus(firmwareStreamResult.Error.InstanceOf<FirmwareUpdateStatus>());
      }

      var firmwareStream = firmwareStreamResult.Value;

      return await (await Link.WriteAsync(new BootloaderCommand(), cancellationToken)
              .OnSuccess(response => response.Match(a => a.AsResult("Empty response"),
                  _ => response.AsResult("Update failed")))
              .OnSuccess(_ =>
                  Jalterex.Functional.ResultTimeoutExtension.ExecuteWithTimeout((cancellationToken) => Link.ReadAsync(cancellationToken), Timeout, "Bootloader command timed out", cancellationToken)
                      .OnSuccess(response => response.Match(a => a.AsResult("Empty response"),
                          _ => response.AsResult("Update failed")))
                          .OnSuccess(infoResponse => GetInfoValues(infoResponse).ToResult("Failed to get info bootloader"))
              )
              .OnSuccess(response => (Maybe<DeviceInfo>)response)
              .OnSuccess(response => response.AsResult(info => info.IsBootloaderMode != default,
                      "Failed to enter bootloader mode"))
              .OnSuccess(result => new Func<Result<FirmwareUpdateResult>>(() =>
              {
                bootMetadata = FirmwareHelpers.GetBootMetadata(result);

                Func<Result<FirmwareUpdateResult>> attemptUpdate = () =>
                    {
                      LogMessage("Disconnect from device...".X(), null);
                      var disconnectResult = Link.Disconnect();
                      LogMessage("Connecting to firmware updater...".X(), request.CurrentStep, ConnectionStage.Connecting_to_firmware_updater);

                      var connectResult = Link.ConnectAsync(new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(1)).Token);

                      LogMessage(!disconnectResult.IsSuccess
                          ? $"Failed to disconnect from device. Error msg: ".X(disconnectResult.Error.Message)
                          : connectResult.Result.IsSuccess
                              ? $"Succesfully connected to device in serial bootloader mode."
                              : $"Failed to connect to device. Retrying.".X(), request.CurrentStep);

                      var isConnected = disconnectResult.IsSuccess && connectResult.Result.IsSuccess;
                      if (isConnected)
                        return Jalterex.Functional.ResultTimeoutExtension.ExecuteWithTimeout((ctx) => Link.ReadAsync(ctx),
                                Timeout, "Sent", cancellationToken)
                            .OnSuccess(info => info.Match(a => a.AsResult("Empty response"),
                                _ => info.AsResult("Update failed")))
                            .OnSuccess(infoResponse => GetInfoValues(infoResponse)
                                .ToResult("Failed to get info"))
                            .Ensure(info => info.IsBootloaderMode, "Failed to enter bootloader mode")
                            .Match(_ =>
                            {
                              LogMessage("Start firmware update.");
                              var serialBootloader = new SerialBootloader(commandLink: Link)
                              {
                                OnProgressReportChange = (sender, report) =>
                                              OnTransmissionStateChanged?.Invoke(sender, new TransmissionEventArgs(
                                                  request.CurrentStep,
                                                  TransmissionStep.Start,
                                                  progress: report?.Progress))
                              };
                              var firmwareUpdateResult = serialBootloader.Update(firmwareStream);
                              LogMessage(
                                  $"[Firmware Update] result status: {firmwareUpdateResult.IsSuccess}");

                              return FirmwareUpdateResult.OfSuccess();
                            },
                                error => FirmwareUpdateResult.OfStatus(
                                    FirmwareUpdateStatus.Failed)
                                        .AsResult($"Device is not bootloader mode. Error msg: {error.Message}".X()),
                                _ =>
                                {
                                  LogMessage("Retrying.");
                                  throw new EscapeException();
                                });

                      LogMessage("Retrying.");
                      throw new EscapeException();
                    };

                for (var retry = 0; ; retry++)
                {
                  try
                  {
                    return attemptUpdate();
                  }
                  catch (EscapeException) when (retry < 6)
                  {
                    LogMessage("Retrying connection...".X(), request.CurrentStep, ConnectionStage.Connecting_to_firmware_updater);
                    Thread.Sleep(TimeSpan.FromMilliseconds(100));
                  }
                }
              })()
              ))
          .OnSuccess(result =>
              bootMetadata.SetBootMetadata(Link)
                  .OnSuccess(_ => result))
          .OnSuccess(async response =>
              response.IsSuccess is false
              && response.Reason == FirmwareUpdateStatus.Success
                  ? FirmwareUpdateResult.OfStatus(FirmwareUpdateStatus.PartialSuccess)
                  : response
          )
          .OnSuccess(response => Disconnect(request.FirmwareConfiguration.Port, cancellationToken)
              .OnSuccess(_ => response));
    }

    public async Task<Result> ReadRecords(string imei, FileInfo fileInfo, CancellationToken cancellationToken)
    {
      using (var archiver = new Ions(500))
      {
        return await ReadCodecType().OnSuccess(async info => await ReadDataFromDevice(archiver, info, cancellationToken))
          .OnSuccess(async _ => archiver.Seek(0))
          .OnSuccess(async _ => MulticolumnDataRetriever.RetrieveFromDataArchive(DataRetrieverOptions.Structures, archiver).ToList())
          .OnSuccess(async _ => PacketManager.GetPackets().ToList())
          .OnSuccess(async packets =>
          {
            archiver.PacketManager.ImportPackets(packets);
            archiver.PacketManager.SavePackets(imei, fileInfo);
          });

      }
    }
    /// <summary>
    /// Gets the internal device status asynchronously.
    /// </summary>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>A task representing the asynchronous operation. The task result contains the result of the operation which includes the list of response values.</returns>
    public Task<Result<List<ResponseValue>>> GetInternalDeviceStatus(CancellationToken cancellationToken) => GetDeviceStatus(Helpers.Enums.AdvancedCommand.CommandId.GetStatusData, cancellationToken);
  }
}
