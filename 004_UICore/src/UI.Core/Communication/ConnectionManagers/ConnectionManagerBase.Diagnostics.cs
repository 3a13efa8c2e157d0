/*
 * Runs diagnostic exchanges with the device over the shared Link: a multi-packet advanced read,
 * the start of accelerometer capture, and log capture over a time window. Each public or private
 * entry point waits on _semaphore before touching Link and releases it in a finally block, so
 * exchanges never interleave and an exception cannot leave the semaphore held. Commands come from
 * _commandFactory or fixed command objects, and replies are read through AdvancedReadInternal or
 * Link.ReadAsync. Outcomes are reported as Result values, and failures short-circuit through the
 * OnSuccess chains.
 */
namespace UI.Core.Communication.ConnectionManagers
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;

    using log4net;

    using SerialPortWrapper.Interfaces;
    using SerialPortWrapper.Interfaces.Exceptions;
    using SerialPortWrapper.Response;

    using Jalterex.Functional;

    using UI.Core.Communication.Commands;
    using UI.Core.Communication.Interfaces;
    using UI.Core.Communication.Responses.AdvancedResponses;
    using UI.Core.Communication.Responses.AdvancedResponses.Parsers;
    using UI.Core.Helpers.Enums;
    using AdvancedCommand = UI.Core.Helpers.Enums.AdvancedCommand;

    public abstract partial class ConnectionManagerBase : IConnectionManager
    {
        /// <summary>
        /// Sends one Cn0Request for the given address and reads the first reply, which must be an
        /// Ack announcing how many more responses follow. That many further reads are collected
        /// into the list. For example, a count of 3 yields three ResponseValue entries, and a count
        /// of 0 yields an empty list with success.
        /// </summary>
        public async Task<Result<System.Collections.Generic.List<SerialPortWrapper.Response.ResponseValue>>> AdvancedMultiWriteAsync(
            byte[] address,
            CancellationToken cancellationToken)
        {
            await this._semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                var command = this._commandFactory.CreateCommand(AdvancedCommand.CommandId.Cn0Request, address, 30000).ToResult("Invalid command");
                var commandResult = await this.Link.WriteAsync(command.Value, cancellationToken)
                                   .OnSuccess(() => this.AdvancedReadInternal(command.Value, cancellationToken))
                                   .OnSuccess(response => response.ToAdditionalResponsesCount(
                                                                         AdvancedCommand.ResponseId.Ack)).ConfigureAwait(false);
                // A failed write, read or count extraction is passed up unchanged, and no further
                // reads are attempted.
                if (commandResult.IsFailure)
                {
                    return Result.Fail<List<ResponseValue>>(commandResult.Error);
                }

                Log.DebugFormat(
                    "Expected packets: {0}",
                    commandResult.Value);
                var responseValues = new List<ResponseValue>();
                // The reads run strictly in sequence. Any failure returns that error and discards
                // the values collected so far, so the caller never receives a partial list.
                for (var i = 0; i < commandResult.Value; i++)
                {
                    var readResult = await this.AdvancedReadInternal(command.Value, cancellationToken)
                              .OnSuccess(response => responseValues.Add(new ResponseValue(response.ResponseResult, response.ResponseData))).ConfigureAwait(false);
                    if (readResult.IsFailure)
                    {
                        return Result.Fail<List<ResponseValue>>(readResult.Error);
                    }
                }

                return Result.Ok(responseValues);
            }
            finally
            {
                this._semaphore.Release();
            }
        }

        /// <summary>
        /// Sends StartReadAcc with the capture time as a single byte. Only the low 8 bits of
        /// accCaptureTime are sent, so 300 goes out as 44.
        /// </summary>
        private async Task<Result> StartAccAdvanced(int accCaptureTime, CancellationToken cancellationToken)
        {
            await this._semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                var responseResult = await this._commandFactory.CreateCommand(AdvancedCommand.CommandId.StartReadAcc, new byte[] { (byte)accCaptureTime }, 0).ToTaskResult("Invalid command")
                                           .OnSuccess(ecoCommand => this.Link.WriteAsync(ecoCommand, cancellationToken)
                                                                        .OnSuccess(() => this.AdvancedReadInternal(ecoCommand, cancellationToken)))
                                           .ConfigureAwait(false);
                if (responseResult.IsFailure)
                {
                    return responseResult;
                }

                // The reply is accepted only if StartAccResponseParser turns it into a successful
                // Result.
                return new StartAccResponseParser(responseResult.Value).GetValue();
            }
            finally
            {
                this._semaphore.Release();
            }
        }

        /// <summary>
        /// Enables device logging, then keeps reading and appending response text until
        /// logCaptureTimeout elapses or the caller cancels. After that it sends the command that
        /// disables logging.
        /// </summary>
        public async Task<Result<StringBuilder>> GetLogAsync(TimeSpan logCaptureTimeout, CancellationToken cancellationToken)
        {
            await this._semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                Result<ResponseBase> resultResponse;
                var response = new StringBuilder();
                var enableLogResult = await this.Link.WriteAsync(EnableLogCommand.Default, cancellationToken).ConfigureAwait(false);
                if (enableLogResult.IsFailure)
                {
                    return Result.Fail<StringBuilder>(enableLogResult.Error);
                }
                // The linked source stops the loop on whichever comes first: caller cancellation
                // or the capture timeout.
                using (var capturingCancellationSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
                {
                    capturingCancellationSource.CancelAfter(logCaptureTimeout);
                    while (!capturingCancellationSource.IsCancellationRequested)
                    {
                        // Each read is limited to this.Timeout. A read that fails or times out is
                        // skipped rather than ending the capture, so silent periods simply produce
                        // no text.
                        resultResponse = await ResultTimeoutExtension.ExecuteWithTimeout<ResponseBase>(
                                                   token => this.Link.ReadAsync(token),
                                                   this.Timeout,
                                                   "Timeout",
                                                   capturingCancellationSource.Token)
                                               .ToResult("Got nothing").ConfigureAwait(false);
                        if (resultResponse.IsSuccess)
                        {
                            response.Append(resultResponse.Value.ResponseText);
                        }
                    }
                }

                // This write gets no cancellation token, so logging is switched off even after the
                // caller cancels. Its result is ignored.
                await this.Link.WriteAsync(DisableLogCommand.Default).ConfigureAwait(false);
                // Success is returned with whatever text was gathered, even if it is empty or the
                // capture was cut short by cancellation.
                return Result.Ok(response);
            }
            finally
            {
                this._semaphore.Release();
            }
        }
    }
}
