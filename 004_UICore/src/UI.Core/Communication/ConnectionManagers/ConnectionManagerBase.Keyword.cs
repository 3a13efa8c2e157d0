/*
 * Runs the keyword commands of the connection manager over Link: get status, change and remove.
 * Each public method awaits _semaphore before it touches Link and releases it in a finally block,
 * so a thrown exception or a cancellation still frees it. The change and remove paths write a
 * command, read one reply within Timeout and turn it into a KeywordInfo through GetKeywordInfo.
 * The status path can also switch device logging off around the query.
 */
using System;
using System.Threading.Tasks;
using SerialPortWrapper;
using SerialPortWrapper.Impl;
using SerialPortWrapper.Interfaces;
using SerialPortWrapper.Response;
using Jalterex.FirmwarePortation.Events;
using UI.Core.Communication.Interfaces;
using UI.Core.Communication.Commands;
using UI.Core.Communication.Events;
using System.Threading;
using System.Collections.Concurrent;
using log4net;
using Microsoft.Threading.Tasks;
using Jalterex.Functional;
using UI.Core.Communication.Commands.KeywordCommands;

namespace UI.Core.Communication.ConnectionManagers
{
    public abstract partial class ConnectionManagerBase : IConnectionManager
    {
        /// <summary>
        /// WaitAsync is called without the token, so waiting for the semaphore cannot be cancelled;
        /// only the work done after it gets cancellationToken.
        /// </summary>
        public async Task<Result<KeywordInfo>> GetKeywordStatus(CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                return await GetKeywordStatusInternal(cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// target is only used when disableLog is true. In that case a connection is opened and a
        /// DisableLogCommand is sent before the query. When disableLog is false, no connection is
        /// opened here.
        /// </summary>
        public async Task<Result<KeywordInfo>> GetKeywordStatus(string target, bool disableLog, CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                if (disableLog)
                {
                    // The OnSuccess chain stops at the first failing step: a failed open skips the
                    // write, and a failed write skips the read that is bounded by Timeout.
                    var getDisableLog = await Link.OpenConnection(target, cancellationToken)
                        .OnSuccess(() => Link.WriteAsync(DisableLogCommand.Default, cancellationToken))
                        .OnSuccess(() => ResultTimeoutExtension.ExecuteWithTimeout(token => Link.ReadAsync(token, null), Timeout, "Log disable timeout", cancellationToken)
                            .ToResult("Not connected", Log)
                        ).ConfigureAwait(false);

                    // Any failure in the disable chain is reported as this single message, so the
                    // inner error text is not returned, and the status query is never sent.
                    if (getDisableLog.IsFailure)
                        return Result.Fail<KeywordInfo>("Failed to disable log");
                }

                var keywordStatusResult = await GetKeywordStatusInternal(cancellationToken).ConfigureAwait(false);

                // Logging is switched back on whether or not the status query succeeded. The
                // result of re-enabling is discarded, so keywordStatusResult is returned unchanged
                // even if this step fails.
                if (disableLog)
                    await Link.WriteAsync(EnableLogCommand.Default, cancellationToken)
                        .OnSuccess(() => ResultTimeoutExtension.ExecuteWithTimeout(token => Link.ReadAsync(token, null), Timeout, "Log enable timeout", cancellationToken)
                            .ToResult("Not connected", Log)
                        ).ConfigureAwait(false);

                return keywordStatusResult;
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public async Task<Result<KeywordInfo>> ChangeKeyword(string oldKeyword, string newKeyword, CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                var command = new ChangeKeywordCommand(oldKeyword, newKeyword);
                // The read passes the one-byte array {13} where the log reads pass null. The first
                // step that fails ends the chain, and its failure is what the caller gets.
                var response = await Link.WriteAsync(command, cancellationToken)
                    .OnSuccess(() => ResultTimeoutExtension.ExecuteWithTimeout(token => Link.ReadAsync(token, new byte[] { 13 }), Timeout, "Timeout", cancellationToken)
                        .ToResult("Failed to change keyword")
                    )
                    .OnSuccess(responseBase => GetKeywordInfo(responseBase))
                    .ToResult("Failed to get response")
                    .ConfigureAwait(false);
                return response;
            }
            finally
            {
                _semaphore.Release(); 
            }
        }

        public async Task<Result<KeywordInfo>> RemoveKeyword(CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                var command = RemoveKeywordCommand.Default;
                // Same sequence as ChangeKeyword, but with the fixed RemoveKeywordCommand.Default
                // and no arguments. Note that a failed read here is labelled as a keyword status
                // failure.
                var response = await Link.WriteAsync(command, cancellationToken)
                    .OnSuccess(() => ResultTimeoutExtension.ExecuteWithTimeout(token => Link.ReadAsync(token, new byte[] { 13 }), Timeout, "Timeout", cancellationToken)
                        .ToResult("Failed to get keyword status")
                    )
                    .OnSuccess(responseBase => GetKeywordInfo(responseBase))
                    .ToResult("Failed to get response")
                    .ConfigureAwait(false);
                return response;
            }
            finally
            {
                _semaphore.Release();
            }
        }
    }
}
