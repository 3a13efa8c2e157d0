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
    /// <summary>
    /// Connected treats a null Link as disconnected, but the other members dereference Link
    /// directly, so a derived class must return a non-null Link before any operation except
    /// Connected is used.
    /// </summary>
    public abstract ILink Link { get; }

    /// <summary>
    /// This is the limit passed to ExecuteWithTimeout for each response read in this class. Each
    /// derived class supplies its own value.
    /// </summary>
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
      // The device-level Connect runs only after the link itself has opened, so a link failure is
      // returned as is and the device step is skipped.
      return await Link.ConnectAsync(cancellationToken).OnSuccess(() => Connect(cancellationToken));
    }

    /// <summary>
    /// Gets the device information asynchronously.
    /// </summary>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>A task representing the operation. The task result contains the device information if successful, or an error if unsuccessful.</returns>

    public virtual async Task<Result<DeviceInfo>> GetDeviceInfoUnlocked(CancellationToken cancellationToken)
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
      // The info command is written first, and the reply is read only if the write succeeded. The
      // read is bounded by Timeout as well as the caller's token. A failed or timed-out read is
      // reported as "Not connected", and a reply that GetInfoValues cannot turn into values is
      // reported as "Failed to get info".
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
    public virtual async Task<Result<DeviceInfo>> GetDeviceInfoFromPortUnlocked(
    string target, CancellationToken cancellationToken)
    {
      return await ReconnectAndGetDeviceInfo(target, cancellationToken);
    }

    /// <summary>
    /// Gets the device information from the specified port.
    /// </summary>
    /// <param name="target">The target port.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>The device information.</returns>
    private async Task<Result<DeviceInfo>> ReconnectAndGetDeviceInfo(
    string target, CancellationToken cancellationToken)
    {
      // The order matters: the old session is closed, the new target is opened, and only then is
      // the info command sent. Each step runs only if the one before it succeeded, so a failed
      // disconnect or connect skips the info query.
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
      // Missing preconditions throw instead of returning a failed Result, so callers chaining on
      // Result will not see these as ordinary failures.
      if (target == null)
      {
        throw new InvalidOperationException("Target cannot be null");
      }

      if (Link == null)
        throw new InvalidOperationException("Link cannot be null");

      // Any open session is dropped first, so ConnectAsync always starts from a closed link.
      // ReconnectAndGetDeviceInfo disconnects before calling this, so in that path the link is
      // usually already closed here.
      if (Connected)
        Link.Disconnect();

      // The cancellation token is overridden with a new 60 second timeout
      // to prevent issues on high loads.
      using (var ctx = new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(60)))
      {
        // The await has to stay inside the using block. If the task were returned without awaiting
        // it, the token source would be disposed while ConnectAsync is still running on its token.
        return await ConnectAsync(target, ctx.Token);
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
      return ReadConfigurationAsync(cancellationToken);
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
      return await WriteAsync(propertyEntries, cancellationToken);
    }
    /// <summary>
    /// Performs a SIM PIN operation on the device.
    /// </summary>
    public virtual async Task<Result<SimOperationInfo>> SimPinOperation(string port, SimPinOperationCode operationCode, string currentPin, string newPin, CancellationToken cancellationToken)
    {
      return await SetSimPinAsync(operationCode, currentPin, newPin, cancellationToken);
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
      return await SetKeywordAsync(keyword, keywordRepeat, cancellationToken);
    }

    /// <summary>
    /// Enters a keyword on the connected device.
    /// </summary>
    /// <param name="keyword">The keyword to be entered.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>The result of the operation, containing the entered keyword information.</returns>
    public async Task<Result<KeywordInfo>> EnterKeyword(string keyword, CancellationToken cancellationToken)
    {
      return await EnterKeywordAsync(keyword, cancellationToken);
    }

    /// <summary>
    /// Retrieves the keyword status asynchronously.
    /// </summary>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>A task representing the asynchronous operation. The task result contains the keyword information.</returns>
    public async Task<Result<KeywordInfo>> GetKeywordStatusUnlocked(CancellationToken cancellationToken)
    {
      return await GetKeywordStatusInternal(cancellationToken);
    }

    /// <summary>
    /// Retrieves the keyword status asynchronously.
    /// </summary>
    /// <param name="disableLog">Whether log should be disabled.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>A task representing the asynchronous operation. The task result contains the keyword information.</returns>
    public async Task<Result<KeywordInfo>> GetKeywordStatusUnlocked(string target, bool disableLog, CancellationToken cancellationToken)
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
      // The shared Default instance is sent as is, so every status query writes the same command.
      GetKeywordStatusCommand command = GetKeywordStatusCommand.Default;
      // This read passes byte 13 to ReadAsync, which the info read does not, so the two replies
      // are read under different options. A failure at any stage becomes a failed Result instead
      // of an exception, and a failure after the write is reported as "Failed to get keyword
      // status".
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
    public async Task<Result<KeywordInfo>> RemoveKeywordLegacy(CancellationToken cancellationToken)
    {
      return await RemoveKeyword(cancellationToken);
    }

    /// <summary>
    /// Change device's keyword.
    /// </summary>
    /// <param name="oldKeyword">Current keyword. It must be same as on the device.</param>
    /// <param name="newKeyword">Must be same as new keyword on the device or the keyword may be corrupted.</param>
    /// <returns>New keyword information</returns> 
    public async Task<Result<KeywordInfo>> ChangeKeywordLegacy(
        string oldKeyword,
        string newKeyword, CancellationToken cancellationToken)
    {
      return await ChangeKeyword(oldKeyword, newKeyword, cancellationToken);
    }

    /// <summary>
    /// Gets the unlock code asynchronously.
    /// </summary>
    /// <param name="target">The target port.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>The unlock code as a string.</returns>
    /// <exception cref="InvalidResultException">Thrown when the result is invalid.</exception>
    public async Task<Result<string>> GenerateUnlockCode(string target, CancellationToken cancellationToken)
    {
      return await GetUnlockCode(target, cancellationToken);
    }

    /// <summary>
    /// Unlocks the device with the specified code asynchronously.
    /// </summary>
    /// <param name="code">The unlock code.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>A task representing the asynchronous operation. The task result contains the keyword information.</returns>
    public async Task<Result<KeywordInfo>> UnlockDevice(string code, CancellationToken cancellationToken)
    {
      return await EnterUnlockCode(code, cancellationToken);
    }

    /// <summary>
    /// Resets the device to its default state.
    /// </summary>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains the result of the operation.</returns>
    public virtual async Task<Result> ResetToDefault(CancellationToken cancellationToken)
    {
      return await ResetToDefaults(cancellationToken);
    }

    /// <summary>
    /// This returns FirmwareUpdateResult rather than Result, so callers cannot chain it with the
    /// OnSuccess steps used elsewhere in this class.
    /// </summary>
    public async Task<FirmwareUpdateResult> UpdateFirmware(
            FirmwareConfiguration firmwareConfiguration,
            CancellationToken cancellationToken)
    {
      return await DownloadFirmware(firmwareConfiguration, cancellationToken);
    }

    public async Task<Result> ReadRecordsToArchive(string imei, FileInfo fileInfo, CancellationToken cancellationToken)
    {
      return await ReadRecords(imei, fileInfo, cancellationToken);
    }
    /// <summary>
    /// Gets the internal device status asynchronously.
    /// </summary>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>A task representing the asynchronous operation. The task result contains the result of the operation which includes the list of response values.</returns>
    public Task<Result<List<ResponseValue>>> GetInternalDeviceStatus(CancellationToken cancellationToken) => GetDeviceStatus(UI.Core.Helpers.Enums.AdvancedCommand.CommandId.GetStatusData, cancellationToken);
  }
}
