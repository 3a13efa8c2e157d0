/*
 * Sends file-delete, chunk-repeat and reboot requests to a device over the subclass-supplied Link
 * and turns the replies into Result values. Three of the four public methods wait on the shared
 * _semaphore before using the Link and release it in finally. An exchange writes a command built
 * by _commandFactory, reads the advanced response with AdvancedReadInternal, and passes it to a
 * parser. The OnSuccess chains stop at the first failed step and carry that step's error out.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using FMB.Portation.Helpers;
using log4net;
using SerialPortWrapper;
using SerialPortWrapper.Interfaces;
using Jalterex.Functional;
using UI.Core.Communication.Commands;
using UI.Core.Communication.Commands.AdvancedCommands;
using UI.Core.Communication.Interfaces;
using UI.Core.Communication.Models.FileManagement;
using UI.Core.Communication.Responses.AdvancedResponses;
using UI.Core.Communication.Responses.AdvancedResponses.Parsers;
using UI.Core.Communication.Responses.Parsers;
using UI.Core.Helpers;
using UI.Core.Helpers.Enums;
using UI.Core.Helpers.Enums.FileManagement;
using ICommand = SerialPortWrapper.Interfaces.ICommand;
using Timeout = System.Threading.Timeout;

namespace UI.Core.Communication.ConnectionManagers
{
    public abstract partial class ConnectionManagerBase: IConnectionManager
    {
        public async Task<Result> DeleteFile(string path, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The semaphore wait does not receive cancellationToken; the token only reaches the
            // write and read calls.
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                // The remove request carries exactly one parameter: the path, wrapped as a string
                // value under RequestingPath.
                var byteParams = new[] { new FileManagementParameter(FileManagementRequestParameter.RequestingPath, FileManagementParameterValue<string>.Create(path)) };
                var fileManagement = new Models.FileManagement.FileManagement(FileManagementCommand.RemoveFile,
                    byteParams);
                var deleteCommand = _commandFactory.CreateCommand(UI.Core.Helpers.Enums.AdvancedCommand.CommandId.FileManagementRequest, fileManagement.ToBytes())
                    .ToResult("InvalidCommand");

                Log.Info("Parsing ACK to delete request");
                // The chain is write, then read the reply to this command, then let
                // FileDeleteAckParser judge the acknowledgement.
                var result = await Link.WriteAsync(deleteCommand.Value, cancellationToken)
                    .OnSuccess(() => AdvancedReadInternal(deleteCommand.Value, cancellationToken))
                    .OnSuccess(response =>
                        {
                            var parser = new FileDeleteAckParser(response);
                            return parser.GetValue();
                        }).ConfigureAwait(false);
                // A failed write or read is rewrapped as a plain failed Result; otherwise the
                // parser's own Result is returned, so a delete the device refuses still surfaces
                // as a failure.
                if (result.IsFailure)
                    return Result.Fail(result.Error);
                return result.Value;
            }
            finally
            {
                // Releasing in finally keeps the semaphore from staying held after an exception or
                // cancellation.
                _semaphore.Release();
            }
        }

        public async Task<Result<DownloadChunk>> DownloadFileChunkAsync(int missingChunk, CancellationToken cancellationToken = default(CancellationToken))
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                Log.DebugFormat("Repeating chunk: {0}", missingChunk);
                // The payload is five bytes: a leading 0x02, then the four bytes
                // EndianBitConverter gives for missingChunk. For missingChunk = 7, bytes 1 to 4
                // hold the encoding of 7.
                var data = new byte[5];
                data[0] = 0x02;
                var chunkToDownloadBytes = EndianBitConverter.GetBytes(missingChunk);
                Buffer.BlockCopy(chunkToDownloadBytes, 0, data, 1, 4);
                return await _commandFactory.CreateCommand(UI.Core.Helpers.Enums.AdvancedCommand.CommandId.FileFolderDataAckNack, data, 30000).ToTaskResult("Invalid command")
                    .OnSuccess(command => Link.WriteAsync(command, cancellationToken)
                        .OnSuccess(() => AdvancedReadInternal(command, UI.Core.Helpers.Enums.AdvancedCommand.ResponseId.FileFolderDataResponse, cancellationToken)
                        .OnSuccess(response =>
                        {
                            var parser = new FileDownloadChunkParser(response);
                            var result = parser.GetValue();
                            return result;
                        })))
                                           .ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public async Task<Result<List<AdvancedResponse>>> WriteExpectingMultiplePackets(
            AdvancedCommand command, UI.Core.Helpers.Enums.AdvancedCommand.ResponseId expectedResponseId,
            CancellationToken cancellationToken = new CancellationToken())
        {
            // The first reply is not returned; it only says how many additional packets follow, as
            // computed by ToAdditionalResponsesCount.
            var numberOfResponsesResult = await Link.WriteAsync(command, cancellationToken)
                .OnSuccess(() => AdvancedReadInternal(command, expectedResponseId, cancellationToken))
                .OnSuccess(
                    x => x.ToAdditionalResponsesCount(expectedResponseId))
                .ConfigureAwait(false);
            if (numberOfResponsesResult.IsFailure)
                return Result.Fail<List<AdvancedResponse>>(numberOfResponsesResult.Error);
            var expectedPackets = numberOfResponsesResult.Value;
            var responses = new List<AdvancedResponse>(expectedPackets);

            Log.DebugFormat("Expected packets: {0}", expectedPackets);

            // Reads exactly expectedPackets more responses. A count of 0 gives an empty list, and
            // the first failed read aborts the call and discards the packets collected so far.
            for (var packet = 0; packet < expectedPackets; packet++)
            {
                var response = await AdvancedReadInternal(command, cancellationToken).ConfigureAwait(false);
                if (response.IsFailure)
                    return Result.Fail<List<AdvancedResponse>>(response.Error);
                responses.Add(response.Value);
            }

            return Result.Ok(responses);
        }

        public async Task<Result> RebootAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                // The reboot command is written without reading any reply, so success only means
                // the write succeeded.
                var result = await Link.WriteAsync(RebootCommand.Default, cancellationToken).ConfigureAwait(false);

                return result;
            }
            finally
            {
                _semaphore.Release();
            }
        }
    }
}
