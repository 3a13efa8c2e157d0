/*
 * Runs connect, disconnect, read-configuration and set-parameter exchanges with a device over the
 * shared Link. Each method holds _semaphore for its whole run, so no two of these exchanges
 * interleave on the link. ConnectAsync opens the link and then runs InternalConnect, closing the
 * link again if either step fails. The read and write methods send a command with Link.WriteAsync
 * and, only on success, await a reply from Link.ReadAsync bounded by Timeout, then turn that reply
 * into values or a count. Failures come back as Result values, and several paths log the error
 * before returning it.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SerialPortWrapper;
using SerialPortWrapper.Response;
using Jalterex.Functional;
using UI.Core.Communication.Commands;
using UI.Core.Communication.Commands.StoreConfiguration;
using UI.Core.Communication.Interfaces;
using UI.Core.Settings;
using UI.Core.Utils;

#endregion

namespace UI.Core.Communication.ConnectionManagers
{
    /// <summary>
    /// Handles connection logic.
    /// </summary>
    public abstract partial class ConnectionManagerBase : IConnectionManager
    {
        /// <summary>
        /// Opens connection based on defined mode.
        /// </summary>
        /// <param name="target">
        /// The connection target.
        /// </param>
        /// <param name="cancellationToken">
        /// An <see cref="CancellationToken"/> to await a cancellation.
        /// </param>
        /// <returns>
        /// The <see cref="Task"/> representing the asynchronous operation.
        /// </returns>
        public async Task<Result> ConnectAsync(string target, CancellationToken cancellationToken)
        {
            // The semaphore is released in the finally block, so every return path and any
            // exception frees it for the next caller.
            await _semaphore.WaitAsync().ConfigureAwait(false);

            try
            {
                var openCommunicationResult = await Link.OpenConnection(target, cancellationToken).ConfigureAwait(false);

                if (openCommunicationResult.IsFailure)
                {
                    // A failed open still calls CloseConnection so the link is left closed. The
                    // close result only decides which error is reported.
                    Result closeCommunicationResult = await Link.CloseConnection().ConfigureAwait(false);

                    if (closeCommunicationResult.IsFailure)
                    {
                        // Both errors are merged into one message so neither is lost. For example,
                        // open error A and close error B yield a failure listing "1. A" and "2.
                        // B".
                        string message = $"Errors occured: \r\n 1. {openCommunicationResult.Error} \r\n 2. {closeCommunicationResult.Error}";
                        Log.Error(message);
                        return Result.Fail(message);
                    }
                    // When closing succeeded, the original open failure is returned unchanged.
                    Log.Error(openCommunicationResult.Error);
                    return openCommunicationResult;
                }

                // InternalConnect runs only after the link has opened, and its success is the only
                // path that returns Ok.
                Result internalConnectResult = await InternalConnect(cancellationToken).ConfigureAwait(false);

                if (internalConnectResult.IsSuccess)
                {
                    return Result.Ok();
                }

                // A failed InternalConnect leaves the link open, so it is closed here before the
                // error is reported, using the same merge-or-pass-through rule as the open failure
                // above.
                Result closeCommuntcationResult = await Link.CloseConnection().ConfigureAwait(false);

                if (closeCommuntcationResult.IsFailure)
                {
                    var message = string.Format("Errors occured: \r\n 1. {0} \r\n 2. {1} ", internalConnectResult.Error, closeCommuntcationResult.Error);
                    Log.Error(message);
                    return Result.Fail(message);
                }

                Log.Error(internalConnectResult.Error);
                return internalConnectResult;
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Disconnects from <see cref="IConnectionLink"/>.
        /// </summary>
        /// <param name="cancellationToken">
        /// An <see cref="CancellationToken"/> to await a cancellation.
        /// </param>
        /// <returns>
        /// The <see cref="Task"/> representing the asynchronous operation.
        /// </returns>
        public async Task<Result> DisconnectAsync(CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);

            try
            {
                // The disconnect command is written, and the lambda given to OnBoth discards the
                // write's outcome and calls DisconnectDevice. The device-side cleanup is therefore
                // reached whether or not the write succeeded.
                return await Link.WriteAsync(DisconnectCommand.Default, cancellationToken: cancellationToken)
                                        .OnBoth(_ => DisconnectDevice()).ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Reads device configuration parameters.
        /// </summary>
        /// <param name="cancellationToken">
        /// An <see cref="CancellationToken"/> to await a cancellation.
        /// </param>
        /// <returns>
        /// The <see cref="Task"/> representing the asynchronous operation.
        /// Returns <see cref="Result{T}"/> with <see cref="List{T}"/> of read configuration entries.
        /// </returns>
        public async Task<Result<List<ResponseValue>>> ReadConfigurationAsync(CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);

            try
            {
                // result holds the latest attempt's outcome, which is what gets returned once the
                // attempts run out.
                Result<List<ResponseValue>> result = default(Result<List<ResponseValue>>);
                bool success = false;
                byte attempt = 0;

                while (!success)
                {
                    // Each attempt writes the read command. Only if the write succeeded does it
                    // read the reply with Link.ReadAsync, given the byte array shown and bounded
                    // by Timeout. A missing reply becomes a failure with the given message, and a
                    // received response is turned into its values.
                    result = await Link
                        .WriteAsync(ReadConfigurationCommand.Default, cancellationToken)
                        .OnSuccess(() => TaskMaybeExtensions
                            .ToResult(ResultTimeoutExtension.ExecuteWithTimeout<ResponseBase>(
                                token => Link.ReadAsync(token, new byte[] { 23, 28, 20, 0, 13 }),
                                Timeout,
                                "Read configuration timeout",
                                cancellationToken), "Failed read configuration"))
                        .OnSuccess(response => response.GetValues()).ConfigureAwait(false);

                    // attempt starts at 0 and the check is attempt < 1, so there is exactly one
                    // retry. If the first try fails, attempt becomes 1, the code waits 1000 ms and
                    // tries again. If the second try also fails, the loop breaks.
                    if (result.IsSuccess)
                    {
                        success = true;
                    }
                    else if (attempt < 1)
                    {
                        attempt++;
                        await TaskEx.Delay(1000, cancellationToken).ConfigureAwait(false);
                    }
                    else
                    {
                        break;
                    }
                }
                // Unlike the other failure paths in this class, a failed read here is returned
                // without being logged.
                return result;
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Sets specific parameters.
        /// </summary>
        /// <param name="propertyEntries">
        /// The <see cref="Dictionary{TKey,TValue}"/> to set.
        /// </param>
        /// <param name="cancellationToken">
        /// An <see cref="CancellationToken"/> to await a cancellation.
        /// </param>
        /// <returns>
        /// The <see cref="Task"/> representing the asynchronous operation.
        /// Returns <see cref="Result"/>.
        /// </returns>
        public async Task<Result> SetParametersAsync(Dictionary<int, object> propertyEntries, CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                // CreateCommands splits the entries into commands, which are sent one at a time.
                // The first failure returns immediately, so later commands are never sent. If no
                // commands are produced, the method returns Ok.
                foreach (SetParametersCommand command in SetParametersCommand.CreateCommands(propertyEntries))
                {
                    // Each reply is read with the one-byte array passed to ReadAsync under Timeout
                    // and decoded by ReadResponsePacket into a count. Ensure then fails the result
                    // unless that count equals command.ParameterCount. For example, a command
                    // carrying 3 parameters whose reply reports 2 fails with the mismatch message.
                    Result<int> result = await Link
                        .WriteAsync(command, cancellationToken)
                        .OnSuccess(() => TaskMaybeExtensions
                            .ToResult(ResultTimeoutExtension.ExecuteWithTimeout<ResponseBase>(
                                token => Link.ReadAsync(token, new byte[] { 13 }),
                                Timeout,
                                "Failed to get response",
                                cancellationToken), "Failed to get response"))
                        .OnSuccess(response => ReadResponsePacket(response))
                        .Ensure(count => count == command.ParameterCount, "SETPARAM_RESULT does not match").ConfigureAwait(false);

                    if (result.IsFailure)
                    {
                        Log.Error(result.Error);
                        // The error is rewrapped as a non-generic Result to match the method's
                        // return type, dropping the count.
                        return Result.Fail(result.Error);
                    }
                }
                return Result.Ok();
            }
            finally
            {
                _semaphore.Release();
            }
        }
    }
}
