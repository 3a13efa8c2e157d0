/*
 * Downloads a file from the device in chunks and reports the outcome back. DownloadTrace holds the
 * shared semaphore for the whole download and builds a file-management download request for the
 * given path. GetDownloadItem sends that request and parses the acknowledgement into a
 * DownloadItem that carries the expected chunk count. DownloadTrace then reads that many data
 * responses into the item. SendDownloadStatus, also under the semaphore, writes a one-byte ack or
 * nack, and GetDownloadItem takes no lock of its own.
 */
using System;
using System.Threading.Tasks;
using SerialPortWrapper;
using System.IO;
using SerialPortWrapper.Interfaces;
using UI.Core.Communication.Commands;
using UI.Core.Communication.Commands.AdvancedCommands;
using UI.Core.Communication.Responses;
using UI.Core.Communication.Responses.AdvancedResponses;
using UI.Core.EventMessenger;
using Jalterex.Functional;
using UI.Core.Communication.Interfaces;
using SerialPortWrapper.Interfaces.CommandFactories;
using System.Threading;
using UI.Core.Communication.Responses.AdvancedResponses.Parsers;
using UI.Core.CustomExceptions;
using UI.Core.Devices;
using UI.Core.Helpers;
using UI.Core.Helpers.Enums.AdvancedCommand;
using UI.Core.Helpers.Enums.Device;
using UI.Core.Communication.Events;
using UI.Core.Communication.AdvancedParserFactories;
using UI.Core.Communication.Models.FileManagement;
using UI.Core.Helpers.Enums.FileManagement;
using UI.Core.Utilities;
using UI.Core.Communication.Constructors;
using UI.Core.Utilities.Extensions;
using UI.Core.Helpers.Enums.Parser;
using UI.Core.Communication.Responses.Parsers;
using UI.Core.Communication.Responses.Getters;
using System.Text.RegularExpressions;
using UI.Core.Communication.FtpSerialPortHelpers;

namespace UI.Core.Communication.ConnectionManagers
{
    public abstract partial class ConnectionManagerBase : IConnectionManager
    {
        public async Task<Result<DownloadItem>> DownloadTrace(string filePath, CancellationToken cancellationToken,
            bool shouldReceiveAdditionalResponses)
        {
            // Acquired before the try block, so the finally only releases a slot that was actually
            // taken; every early return below still passes through that release.
            await _semaphore.WaitAsync().ConfigureAwait(false);
            var fileManagementCommand = new Models.FileManagement.FileManagement(FileManagementCommand.DownloadFile,
                new FileManagementParameter(
                    FileManagementRequestParameter.RequestingPath,
                    FileManagementParameterValue<string>.Create(filePath)
                        ));

            try
            {
                // The built command is reused later as the request argument for every chunk read,
                // not only for the initial write.
                var downloadCommand = _commandFactory.CreateCommand(CommandId.FileManagementRequest,
                        fileManagementCommand.ToBytes(),
                        0).ToResult("Invalid command");

                // On failure, the error text from the send or acknowledgement step is passed
                // through unchanged, and no chunks are read.
                var result = (await GetDownloadItem(
                        downloadCommand.Value,
                        cancellationToken, shouldReceiveAdditionalResponses)
                    .ConfigureAwait(false));

                if (result.IsFailure)
                {
                    return Result.Fail<DownloadItem>(result.Error);
                }

                var downloadItem = result.Value;

                Log.Info($"Waiting for {downloadItem.ExpectedChunkCount} chunks");

                // Runs exactly ExpectedChunkCount times. Cancellation is checked before each read,
                // so a cancel during a read takes effect on the next pass. The progress event is
                // 1-based: with 3 chunks it reports 1/3, 2/3 and 3/3.
                for (int i = 0; i < downloadItem.ExpectedChunkCount; i++)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return Result.Fail<DownloadItem>("Capture dump canceled");
                    }
                    else
                    {
                        Messenger.Instance.Send(
                            new CaptureChunkEventArgs(i + 1, (int)downloadItem.ExpectedChunkCount));
                    }

                    Log.DebugFormat("Reading chunk: {0}", i);

                    // Only reads a FileFolderDataResponse and parses it. No new write is sent per
                    // chunk; the device is expected to stream the chunks after the
                    // acknowledgement.
                    var chunkResult= (await AdvancedReadInternal(downloadCommand.Value, ResponseId.FileFolderDataResponse,
                        cancellationToken)
                        .OnSuccess(response => new FileDownloadChunkParser(response).
                        GetValue())
                        .ConfigureAwait(false));

                    // A failed chunk read is not returned as an error. The loop moves on, so the
                    // returned item can hold fewer chunks than it expected.
                    if (chunkResult.IsSuccess)
                    {
                        downloadItem.AddChunck(chunkResult.Value);
                    }
                    
                }
                return Result.Ok(downloadItem);
            }
            finally
            {
                // Runs on success, failure, cancellation and exceptions alike, so the next caller
                // of the link is not blocked.
                _semaphore.Release();
            }
        }

        protected internal async Task<Result<DownloadItem>> GetDownloadItem(AdvancedCommand downloadCommand, CancellationToken cancellationToken,
            bool shouldReceiveAdditionalResponses)
        {
            // Without additional responses, the command is written and one
            // FileManagementRequestResponse is read. Otherwise GetAdditionalResponses gathers the
            // replies, and exactly one must arrive.
            if (!shouldReceiveAdditionalResponses)
            {

                var result = (await Link
                    .WriteAsync(downloadCommand, cancellationToken)
                    .OnSuccess(() => AdvancedReadInternal(downloadCommand, ResponseId.FileManagementRequestResponse, cancellationToken))
                    .OnSuccess(response => new FileDownloadAckParser(response).GetValue()).ConfigureAwait(false));

                return result;
            }
            else
            {
                var result = await GetAdditionalResponses(downloadCommand, ResponseId.FileManagementRequestResponse,
                        cancellationToken)
                    .ConfigureAwait(false);

                if (result.IsFailure)
                {
                    return Result.Fail<DownloadItem>(result.Error);
                }

                var response = result.Value;

                // Rejects both a null list and any count other than one; for example, two
                // acknowledgements fail rather than using the first.
                if (response == null || response.Count != 1)
                {
                    return Result.Fail<DownloadItem>(
                        "Additional responses to download command are either null or there are more of those than exepcted");
                }

                return new FileDownloadAckParser(response[0]).
                    GetValue();
            }
        }

        public async Task<Result> SendDownloadStatus(bool isSuccess, CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);

            try
            {
                // The payload is a single byte: 0 when isSuccess is true, 3 otherwise. A command
                // that cannot be created becomes a failed Result with the text "Invalid command",
                // and nothing is written.
                return await _commandFactory.CreateCommand(CommandId.FileFolderDataAckNack,
                        new byte[] { isSuccess ? (byte)0 : (byte)3 },
                        0).ToTaskResult("Invalid command")
                    .OnSuccess(command => Link.WriteAsync(command, cancellationToken))
                    .ConfigureAwait(false);
            }
            finally
            {
                // Released in finally, so a failed write or an exception still frees the
                // semaphore.
                _semaphore.Release();
            }
        }
    }
}
