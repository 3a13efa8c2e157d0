/*
 * Three private methods run advanced command exchanges with the device over Link, and each holds
 * _semaphore for its whole exchange, so only one of them can be talking through this manager at a
 * time. The read by command id writes the command and reads a first response whose payload gives a
 * packet count. It then reads that many further responses and turns each payload into
 * ResponseValue items. The sensor-type read chooses a request command, sends it and returns the
 * payload of the one response unparsed. The write builds a command from an id and payload bytes,
 * sends it and reads one response. Any failed step ends the chain with a failed Result.
 */
using System;
using System.Collections.Generic;
using SerialPortWrapper;
using SerialPortWrapper.Response;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using MathNet.Numerics;
using FMB.Portation;
using Jalterex.Functional;
using UI.Core.Actions;
using UI.Core.Communication.Commands;
using UI.Core.Communication.Commands.AdvancedCommands;
using UI.Core.Communication.Commands.BasicCommands;
using UI.Core.Communication.Interfaces;
using UI.Core.Communication.Responses;
using UI.Core.Communication.Responses.AdvancedResponses;
using UI.Core.Communication.Responses.BasicResponses;
using UI.Core.Device_type_DB;
using UI.Core.Device_type_DB.Response;
using UI.Core.Helpers;
using UI.Core.Helpers.Enums;
using UI.Core.Helpers.Enums.Events;
using UI.Core.Responses;
using UI.Core.ViewModels.DeviceSettingsSections.GeneralConfiguration;
using AdvancedCommand = UI.Core.Communication.Commands.AdvancedCommands.AdvancedCommand;
using CommandId = UI.Core.Helpers.Enums.AdvancedCommand.CommandId;

namespace UI.Core.Communication.ConnectionManagers
{
    public abstract partial class ConnectionManagerBase : IConnectionManager
    {
        private async Task<Result<List<ResponseValue>>> AdvancedReadInternal(CommandId commandId, CancellationToken cancellationToken)
        {
            // The release sits in finally, so an early return or an exception never leaves the
            // semaphore held. The wait gets no token, so cancellation only reaches the link calls.
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                Result<AdvancedCommand> command = _commandFactory.CreateCommand(commandId)
                                                                .ToResult("Invalid command");
                if (command.IsFailure)
                    return Result.Fail<List<ResponseValue>>(command.Error);

                // The first response carries no data, only the number of packets that follow. The
                // parser's result is unwrapped through Value into the Result<int> the chain needs.
                Func<AdvancedResponse, Result<int>> mapPacketCount =
                    response => AdvancedResponsePacketCountParser.Parse(response.Payload).Value;

                // The chain runs write, then read, then parse, and stops at the first failure,
                // whose error is passed on.
                Result<int> expectedPackets = await Link.WriteAsync(command.Value, cancellationToken)
                                                        .OnSuccess(() => AdvancedReadInternal(command.Value, cancellationToken))
                                                        .OnSuccess(mapPacketCount)
                                                        .ConfigureAwait(false);

                if (expectedPackets.IsFailure)
                    return Result.Fail<List<ResponseValue>>(expectedPackets.Error);

                Log.DebugFormat("Expected packets: {0}", expectedPackets.Value);
                List<ResponseValue> responseValues = new List<ResponseValue>();
                // A count of zero gives a successful empty list. A count of 3 gives three more
                // reads, and their values are appended in arrival order.
                for (int i = 0; i < expectedPackets.Value; i++)
                {
                    // Each pass reads the next response for the same command without writing it
                    // again.
                    Task<Result<AdvancedResponse>> readBlockResult = AdvancedReadInternal(command.Value, cancellationToken);

                    Func<AdvancedResponse, Result<List<ResponseValue>>> responseConverter =
                        response => ResponseValuesHelper.ConvertBytesIntoResponseValues(new List<byte>(response.Payload));
                    // If any block fails, the values gathered so far are dropped and only the
                    // error is returned.
                    Result<List<ResponseValue>> blockResult = await readBlockResult.OnSuccess(responseConverter)
                        .OnSuccess(x => responseValues.AddRange(x))
                        .ConfigureAwait(false);
                    if (blockResult.IsFailure)
                        return Result.Fail<List<ResponseValue>>(blockResult.Error);
                }

                return Result.Ok(responseValues);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        private async Task<Result<byte[]>> AdvancedReadInternal(SensorType sensorType, CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                // Every sensor type other than DallasTemperature falls through to the LLS fuel id
                // request.
                CommandId advancedCommandId = (sensorType == SensorType.DallasTemperature) ? CommandId.RequestDallasTemperatureIds : CommandId.RequestLlsFuelIds;

                Func<AdvancedCommand, Task<Result<AdvancedResponse>>> asyncFunc =
                    command => Link.WriteAsync(command, cancellationToken)
                                   .OnSuccess(() => AdvancedReadInternal(command, cancellationToken));

                Result<AdvancedResponse> advancedResponse =
                    await _commandFactory.CreateCommand(advancedCommandId)
                                         .ToTaskResult("Invalid command")
                                         .OnSuccess(asyncFunc).ConfigureAwait(false);
                // The caller gets the raw payload bytes and must decode them itself.
                if (advancedResponse.IsSuccess)
                    return Result.Ok(advancedResponse.Value.Payload);
                return Result.Fail<byte[]>(advancedResponse.Error);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        private async Task<Result> AdvancedWriteInternal(CommandId commandId, byte[] payloadBytes, CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                Func<AdvancedCommand, Task<Result<AdvancedResponse>>> asyncFunc =
                    command => Link.WriteAsync(command, cancellationToken)
                                   .OnSuccess(() => AdvancedReadInternal(command, cancellationToken));

                // A factory miss becomes the "Invalid command" failure before anything is written.
                // From the reply, only success or failure with its error reaches the caller.
                return await _commandFactory.CreateCommand(commandId, payloadBytes)
                                            .ToTaskResult("Invalid command").OnSuccess(asyncFunc)
                                            .ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }
    }
}
