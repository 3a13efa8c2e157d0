/*
 * Sends device commands over `this.Link` and, for most of them, reads back the reply. Each public
 * method holds `_semaphore` for the whole write-and-read exchange, so two callers' commands and
 * replies cannot interleave on the shared link. `_commandFactory` builds each advanced command;
 * each step in the `OnSuccess` chain runs only if the previous one succeeded. Replies to advanced
 * commands are read by `AdvancedReadInternal`.
 */
using SerialPortWrapper.Interfaces;
using SerialPortWrapper.Response;
using System;
using System.Threading;
using System.Threading.Tasks;
using Jalterex.Functional;
using UI.Core.Communication.Commands;
using UI.Core.Communication.Commands.AdvancedCommands;
using UI.Core.Communication.Commands.BluetoothControlCommands;
using UI.Core.Communication.Factories;
using UI.Core.Communication.Interfaces;
using UI.Core.Communication.Responses.AdvancedResponses;
using UI.Core.Extensions;
using UI.Core.Helpers;
using UI.Core.Helpers.Enums;
using AdvancedCommand = UI.Core.Helpers.Enums.AdvancedCommand;

namespace UI.Core.Communication.ConnectionManagers
{
    public abstract partial class ConnectionManagerBase : IConnectionManager
    {
        /// <summary>
        /// Builds the command from the id alone, with no payload, then writes it and reads the
        /// reply; it returns a plain `Result`.
        /// </summary>
        public async Task<Result> AdvancedReadAsync(
            AdvancedCommand.CommandId commandId,
            CancellationToken cancellationToken)
        {
            // The wait does not take `cancellationToken`, so cancellation only affects the write
            // and the read once the lock is held.
            await this._semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                // If the factory yields no command, the chain stops with "Invalid command" and
                // nothing is written.
                return await (this._commandFactory.CreateCommand(commandId, 0)
                        .ToTaskResult("Invalid command")
                        .OnSuccess(command => this.Link.WriteAsync(command, cancellationToken)
                            .OnSuccess(() => this.AdvancedReadInternal(command, cancellationToken))))
                    .ConfigureAwait(false);
            }
            finally
            {
                // Releasing in `finally` keeps a fault or cancellation from leaving the lock held,
                // which would block every later call.
                this._semaphore.Release();
            }
        }

        /// <summary>
        /// Like `AdvancedReadAsync`, but it sends `payloadBytes` and returns the parsed
        /// `AdvancedResponse`.
        /// </summary>
        public async Task<Result<AdvancedResponse>> AdvancedCommandAsync(
            AdvancedCommand.CommandId commandId,
            byte[] payloadBytes,
            CancellationToken cancellationToken)
        {
           await this._semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                return await (this._commandFactory.CreateCommand(commandId, payloadBytes, 0)
                        .ToTaskResult("Invalid command")
                        .OnSuccess(command => this.Link.WriteAsync(command, cancellationToken)
                            .OnSuccess(() => this.AdvancedReadInternal(command, cancellationToken))))
                    .ConfigureAwait(false);
            }
            finally
            {
                this._semaphore.Release();
            }
        }

        /// <summary>
        /// Writes only and reads no reply; a factory failure reports "InvalidCommand", a different
        /// text from the other methods.
        /// </summary>
        public async Task<Result> WriteCommandAsync(AdvancedCommand.CommandId commandId, byte[] payloadBytes,
            CancellationToken cancellationToken)
        {
            await this._semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                return await (this._commandFactory.CreateCommand(commandId, payloadBytes, 0)
                    .ToTaskResult("InvalidCommand")
                    .OnSuccess(command => this.Link.WriteAsync(command, cancellationToken)))
                        .ConfigureAwait(false);
            }
            finally
            {
                this._semaphore.Release();
            }
        }

        public async Task<Result<BluetoothControlInfo>> BluetoothControl(CancellationToken cancellationToken)
        {
            await this._semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                // The arguments are fixed, so every call sends the same request.
                BluetoothControlCommand command = BluetoothControlCommand.Create(BtScan.EnableDiscoverable, "255");

                // The read stops at the byte 13 delimiter and is bounded by `this.Timeout`. A
                // timeout fails with "Timeout", and the raw response goes to
                // `GetBluetoothControlInfo`.
                return await this.Link.WriteAsync(command, cancellationToken).OnSuccess(() =>
                    ResultTimeoutExtension.ExecuteWithTimeout<ResponseBase>(
                            token => this.Link.ReadAsync(token, new byte[] { 13 }),
                            this.Timeout,
                            "Timeout",
                            cancellationToken)
                        .ToResult("Failed to control bluetooth"))
                    .OnSuccess((ResponseBase response) => this.GetBluetoothControlInfo(response))
                    .ToResult("Failed to get response").ConfigureAwait(false);
            }
            finally
            {
                this._semaphore.Release();
            }
        }
    }
}
