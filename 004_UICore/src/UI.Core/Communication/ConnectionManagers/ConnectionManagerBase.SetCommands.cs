/*
 * Sends write-style commands to a device through Link and turns each reply into a Result. Every
 * method takes _semaphore first and releases it in finally, so only one exchange runs on the link
 * at a time. Each exchange writes a command and, only if the write succeeds, reads a reply within
 * this.Timeout. The reply is then parsed and checked. A failure at any step skips the steps after
 * it and is returned as the method's Result.
 */
namespace UI.Core.Communication.ConnectionManagers {

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using log4net;
    using Microsoft.Threading.Tasks;

    using SerialPortWrapper.Interfaces;
    using SerialPortWrapper.Response;

    using Jalterex.Functional;

    using UI.Core.Communication.Commands;
    using UI.Core.Communication.Commands.KeywordCommands;
    using UI.Core.Communication.Commands.StoreConfiguration;
    using UI.Core.Communication.Interfaces;
    using UI.Core.Conventions;

    public abstract partial class ConnectionManagerBase : IConnectionManager {
        /// <summary>
        /// Sends the property entries as one or more SetParametersCommand packets, then sends a
        /// StoreConfigurationCommand. Each packet's reply must match that command's Header. The
        /// store reply must parse to 0.
        /// </summary>
        public async Task<Result> WriteAsync(Dictionary<int, object> propertyEntries, CancellationToken cancellationToken)
        {
            // The cancellation token is not passed here, so waiting for the semaphore cannot be
            // cancelled. The token only affects the write and read that follow.
            await this._semaphore.WaitAsync().ConfigureAwait(false);

            // The try starts only after the semaphore is acquired, so the finally never releases a
            // slot this call did not take.
            try
            {
                // SetParametersCommand.Create decides how the key/value pairs are grouped into
                // commands. If it yields no commands, the loop is skipped and only the store
                // command is sent.
                IEnumerable<SetParametersCommand> commands =
                    SetParametersCommand.Create(propertyEntries.Select(pair => new SetParameter(pair.Key, pair.Value)));

                foreach (SetParametersCommand command in commands)
                {
                    // The read runs only after a successful write and is wrapped in
                    // ExecuteWithTimeout, which fails with "Timeout". ReadResponsePacket yields an
                    // int that must equal command.Header. Otherwise the result fails with
                    // "SETPARAM_RESULT does not match".
                    var setResult = await this.Link.WriteAsync(command, cancellationToken)
                                              .OnSuccess(() => ResultTimeoutExtension.ExecuteWithTimeout<ResponseBase>(
                                                                   token => this.Link.ReadAsync(token, new byte[] { 13 }),
                                                                   this.Timeout,
                                                                   "Timeout",
                                                                   cancellationToken)
                                                               .ToResult("Failed to set parameters"))
                                              .OnSuccess(response => this.ReadResponsePacket(response)).Ensure(i => i.Equals(command.Header), "SETPARAM_RESULT does not match")
                                              .ConfigureAwait(false);

                    // The first failing command ends the method. Commands already written are not
                    // undone, and the store command is never sent. For example, if the second of
                    // three commands fails, the first has been applied and the third is never
                    // written.
                    if (setResult.IsFailure)
                    {
                        return setResult;
                    }
                }

                // The store command is written only after every parameter command has succeeded.
                Task<Result> task = this.Link.WriteAsync(new StoreConfigurationCommand(), cancellationToken);

                // The reply is parsed with ReadResponsePacket, and only a value of 0 counts as
                // success. A reply of 1, for example, becomes the failure "Save command failed".
                Result<int> result = await task.OnSuccess(() => ResultTimeoutExtension.ExecuteWithTimeout<ResponseBase>(
                                                                    token => this.Link.ReadAsync(token, new byte[] { 13 }),
                                                                    this.Timeout,
                                                                    "Timeout",
                                                                    cancellationToken)
                                                                .ToResult("Failed to store configuration"))
                                               .OnSuccess(response => this.ReadResponsePacket(response)).Ensure(i => i == 0, "Save command failed").ConfigureAwait(false);

                return result;
            }
            finally
            {
                // Releasing here also covers the early return inside the loop and any exception,
                // so later callers are not blocked.
                this._semaphore.Release();
            }
        }
        /// <summary>
        /// Sends a SimPinOperationCommand built from the operation code and both PINs, then parses
        /// the reply as SimOperationInfo. If ReadCommandResultPacket gives no value, ToMaybe
        /// followed by ToResult turns that into the failure "Failed to get response".
        /// </summary>
        public async Task<Result<SimOperationInfo>> SetSimPinAsync(SimPinOperationCode operationCode, string currentPin, string newPin, CancellationToken cancellationToken)
        {
            await this._semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                // currentPin and newPin are passed to the command unchanged. No check is made here
                // for null or empty values.
                var enterSimPin = new SimPinOperationCommand(operationCode, currentPin, newPin);

                Result<SimOperationInfo> result = await this.Link.WriteAsync(enterSimPin, cancellationToken)
                                                        .OnSuccess(() => ResultTimeoutExtension.ExecuteWithTimeout<ResponseBase>(
                                                                             token => this.Link.ReadAsync(token, new byte[] { 13 }),
                                                                             this.Timeout,
                                                                             "Timeout",
                                                                             cancellationToken)
                                                                         .ToResult("Failed set simpin"))
                                                        .OnSuccess(response => this.ReadCommandResultPacket<SimOperationInfo>(response).ToMaybe())
                                                        .ToResult("Failed to get response")
                                                        .ConfigureAwait(false);

                return result;
            }
            finally
            {
                this._semaphore.Release();
            }
        }
        /// <summary>
        /// Sends a SetKeywordCommand carrying the keyword and its repeat. The reply is parsed as
        /// KeywordInfo in the same way as the SIM PIN reply. This method does not compare the
        /// keyword with its repeat.
        /// </summary>
        public async Task<Result<KeywordInfo>> SetKeywordAsync(
            string keyword,
            string keywordRepeat,
            CancellationToken cancellationToken)
        {
            await this._semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                // Any comparison of keyword with keywordRepeat would happen inside
                // SetKeywordCommand or on the device. Neither is done in this method.
                var setKeyword = new SetKeywordCommand(keyword, keywordRepeat);

                Result<KeywordInfo> result = await this.Link.WriteAsync(setKeyword, cancellationToken)
                                                        .OnSuccess(() => ResultTimeoutExtension.ExecuteWithTimeout<ResponseBase>(
                                                                             token => this.Link.ReadAsync(token, new byte[] { 13 }),
                                                                             this.Timeout,
                                                                             "Timeout",
                                                                             cancellationToken)
                                                                         .ToResult("Failed to set keyword"))
                                                        .OnSuccess(response => this.ReadCommandResultPacket<KeywordInfo>(response).ToMaybe())
                                                        .ToResult("Failed to get response")
                                                        .ConfigureAwait(false);

                return result;
            }
            finally
            {
                this._semaphore.Release();
            }
        }
        /// <summary>
        /// Sends an EnterKeywordCommand with the single keyword and returns the parsed KeywordInfo.
        /// A write, timeout or parse failure comes back as a failed Result rather than an
        /// exception.
        /// </summary>
        public async Task<Result<KeywordInfo>> EnterKeywordAsync(
            string keyword,
            CancellationToken cancellationToken)
        {
            await this._semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                var enterKeyword = new EnterKeywordCommand(keyword);

                Result<KeywordInfo> result = await this.Link.WriteAsync(enterKeyword, cancellationToken)
                                                    .OnSuccess(() => ResultTimeoutExtension.ExecuteWithTimeout<ResponseBase>(
                                                                         token => this.Link.ReadAsync(token, new byte[] { 13 }),
                                                                         this.Timeout,
                                                                         "Timeout",
                                                                         cancellationToken)
                                                                     .ToResult("Failed enter keyword"))
                                                    .OnSuccess(response => this.ReadCommandResultPacket<KeywordInfo>(response).ToMaybe())
                                                    .ToResult("Failed to get response")
                                                    .ConfigureAwait(false);

                return result;
            }
            finally
            {
                // The release in finally pairs with the WaitAsync above on every path, including
                // cancellation thrown during the write or read.
                this._semaphore.Release();
            }
        }
    }
}
