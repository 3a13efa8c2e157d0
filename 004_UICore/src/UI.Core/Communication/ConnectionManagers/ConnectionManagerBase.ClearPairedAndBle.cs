/*
 * Sends Bluetooth and BLE requests over the shared Link and turns the replies into typed results.
 * Each method takes _semaphore before writing and releases it in a finally block, so only one
 * request-reply exchange runs on the link at a time and one caller cannot read another caller's
 * reply. The ClearPaired overloads write one control command and parse a single reply. The BLE
 * read methods first read an Ack response whose count says how many pages follow, then read and
 * parse that many pages into one list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Microsoft.Runtime.CompilerServices;
using SerialPortWrapper.Interfaces;
using SerialPortWrapper.Response;
using UI.Core.Assemblers;
using UI.Core.Communication.Builders.AdvancedCommandBuilders;
using UI.Core.Communication.Commands;
using UI.Core.Communication.Commands.AdvancedCommands;
using UI.Core.Communication.Commands.BluetoothControlCommands;
using UI.Core.Communication.Factories;
using UI.Core.Communication.Interfaces;
using UI.Core.Communication.Logger;
using UI.Core.Communication.Responses;
using UI.Core.Communication.Responses.AdvancedResponses;
using UI.Core.Communication.Services;
using UI.Core.Communication.SynchroResponse.Commands;
using UI.Core.Helpers;
using UI.Core.Helpers.Enums;
using Jalterex.Bluetooth;
using Jalterex.Configurator.Core.Extensions;
using Jalterex.Functional;

namespace UI.Core.Communication.ConnectionManagers
{
	public abstract partial class ConnectionManagerBase : IConnectionManager
	{
		/// <summary>
		/// Clears every pairing, so the command carries no address. The reply is read within the
		/// Timeout limit, decoded by BluetoothParser with the protocol of the command just sent,
		/// and mapped to BluetoothControlInfo. A failure at any step skips the steps after it.
		/// </summary>
		public async Task<Result<BluetoothControlInfo>> ClearPaired(CancellationToken cancellationToken)
		{
			// Waits without the cancellation token, so a cancelled caller still queues until the
			// link is free.
			await _semaphore.WaitAsync().ConfigureAwait(false);
			try
			{
				BluetoothControlCommand command = BluetoothControlCommand.Create(BtCtrl.ClearAllPaired, null);
				return await Link.WriteAsync(command, cancellationToken)
					.OnSuccess(() => ResultTimeoutExtension.ExecuteWithTimeout<ResponseBase>((CancellationToken token) => Link.ReadAsync(token, 13), Timeout, "Timeout", cancellationToken).ToResult("Failed to control bluetooth"))
					.OnSuccess((ResponseBase result) => UI.Core.Communication.Parsers.BluetoothParser.Parse(result.GetString(), command.Protocol).Map(PairedResponsePacketInfoParser.Parse))
					.ToResult("Failed to get response")
					.ConfigureAwait(false);
			}
			finally
			{
				// Runs on success, failure or exception, so an early return never leaves the link
				// locked.
				_semaphore.Release();
			}
		}

		/// <summary>
		/// Same exchange as the overload above, except that only the pairing for the given address
		/// is cleared.
		/// </summary>
		public async Task<Result<BluetoothControlInfo>> ClearPaired(string address, CancellationToken cancellationToken)
		{
			await _semaphore.WaitAsync().ConfigureAwait(false);
			try
			{
				BluetoothControlCommand command = BluetoothControlCommand.Create(BtCtrl.ClearPairedByAddress, address);
				return await Link.WriteAsync(command, cancellationToken)
					.OnSuccess(() => ResultTimeoutExtension.ExecuteWithTimeout<ResponseBase>((CancellationToken token) => Link.ReadAsync(token, 13), Timeout, "Timeout", cancellationToken).ToResult("Failed to control bluetooth"))
					.OnSuccess((ResponseBase result) => UI.Core.Communication.Parsers.BluetoothParser.Parse(result.GetString(), command.Protocol).Map(PairedResponsePacketInfoParser.Parse))
					.ToResult("Failed to get response")
					.ConfigureAwait(false);
			}
			finally
			{
				_semaphore.Release();
			}
		}

		/// <summary>
		/// The page count from the Ack drives the loop. If it reports 3, three more responses are
		/// read, and each is parsed by BleDevicesParser and appended in the order it arrives.
		/// </summary>
		public async Task<Result<List<ResponseValue>>> BleDevicesRead(CancellationToken cancellationToken)
		{
			await _semaphore.WaitAsync().ConfigureAwait(false);
			try
			{
				Result<AdvancedCommand> command = _commandFactory.CreateCommand(UI.Core.Helpers.Enums.AdvancedCommand.CommandId.ScanBtBleDevices, 30000).ToResult("Invalid command");
				// Reads a response with the Ack id right after the write, and ToAckResponsesCount
				// turns it into the number of pages still to read.
				Result<int> pagesTotal = await Link.WriteAsync(command.Value, cancellationToken)
					.OnSuccess(() => AdvancedReadInternal(command.Value, UI.Core.Helpers.Enums.AdvancedCommand.ResponseId.Ack, cancellationToken))
					.OnSuccess(ToAckResponsesCount)
					.ConfigureAwait(false);
				if (pagesTotal.IsFailure)
				{
					return Result.Fail<List<ResponseValue>>(pagesTotal.Error);
				}
				Log.DebugFormat("Expected packets: {0}", pagesTotal.Value);
				List<ResponseValue> responseValues = new List<ResponseValue>();
				// A count of zero skips the loop and returns an empty list as success.
				for (int page = 0; page < pagesTotal.Value; page++)
				{
					Result pageResult = await AdvancedReadInternal(command.Value, cancellationToken)
						.OnSuccess((AdvancedResponse response) => Result.Ok(new UI.Core.Communication.Responses.AdvancedResponses.Parsers.BleDevicesParser(response).GetValue()))
						.OnSuccess(delegate(List<ResponseValue> values)
						{
							responseValues.AddRange(values);
						})
						.ConfigureAwait(false);
					// A failed page discards the pages already gathered and returns only its
					// error.
					if (pageResult.IsFailure)
					{
						return Result.Fail<List<ResponseValue>>(pageResult.Error);
					}
				}
				return Result.Ok(responseValues);
			}
			finally
			{
				_semaphore.Release();
			}
		}

		/// <summary>
		/// Follows the same write, Ack and page-loop pattern as BleDevicesRead, but builds the
		/// command from the address and parses pages with BleServicesParser.
		/// </summary>
		public async Task<Result<List<ResponseValue>>> BleServicesRead(byte[] address, CancellationToken cancellationToken)
		{
			await _semaphore.WaitAsync().ConfigureAwait(false);
			try
			{
				Result<AdvancedCommand> command = BleServicesCommandFactory.Create(address).ToResult("Invalid command");
				// If the command cannot be built, the method returns before anything is written to
				// the link.
				if (command.IsFailure)
				{
					return Result.Fail<List<ResponseValue>>(command.Error);
				}
				Result<int> pagesTotal = await Link.WriteAsync(command.Value, cancellationToken)
					.OnSuccess(() => AdvancedReadInternal(command.Value, UI.Core.Helpers.Enums.AdvancedCommand.ResponseId.Ack, cancellationToken))
					.OnSuccess(ToAckResponsesCount)
					.ConfigureAwait(false);
				if (pagesTotal.IsFailure)
				{
					return Result.Fail<List<ResponseValue>>(pagesTotal.Error);
				}
				Log.DebugFormat("Expected packets: {0}", pagesTotal.Value);
				List<ResponseValue> responseValues = new List<ResponseValue>();
				for (int page = 0; page < pagesTotal.Value; page++)
				{
					// Parses and appends in one step, adding pages in the order they are read.
					Result pageResult = await AdvancedReadInternal(command.Value, cancellationToken).OnSuccess(delegate(AdvancedResponse response)
					{
						List<ResponseValue> value = new UI.Core.Communication.Responses.AdvancedResponses.Parsers.BleServicesParser(response).GetValue();
						responseValues.AddRange(value);
					})
						.ConfigureAwait(false);
					if (pageResult.IsFailure)
					{
						return Result.Fail<List<ResponseValue>>(pageResult.Error);
					}
				}
				return Result.Ok(responseValues);
			}
			finally
			{
				_semaphore.Release();
			}
		}
	}
}
