/*
 * Downloads the records stored on a device into a file while holding the shared semaphore, so no
 * other exchange can use the link at the same time. It first asks for the total record count and
 * writes an IMEI header. It then loops: send a get-records command, skip any interim count frames,
 * read an acknowledgement and a data frame, append the payload, and ask the device to remove the
 * records it has read. Progress is broadcast through the messenger. Once the semaphore is taken,
 * the finally block reports the stop, releases the semaphore and saves whatever was written.
 */
using FMB.Portation;
using InTheHand.Net.Bluetooth;
using log4net;
using SerialPortWrapper;
using SerialPortWrapper.Devices;
using SerialPortWrapper.Exceptions;
using SerialPortWrapper.Interfaces;
using SerialPortWrapper.Response;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Jalterex.Firmware;
using Jalterex.Firmware.Conventions;
using Jalterex.Firmware.Events;
using Jalterex.Functional;
using UI.Core.Communication.Commands;
using UI.Core.Communication.Commands.AdvancedCommands;
using UI.Core.Communication.Interfaces;
using UI.Core.Communication.Interfaces.Factories;
using UI.Core.Communication.Platforms;
using UI.Core.Communication.Responses;
using UI.Core.Communication.Responses.AdvancedResponses;
using UI.Core.DAL.Repositories.Interfaces;
using UI.Core.Events;
using UI.Core.EventMessenger;
using UI.Core.Helpers;
using UI.Core.Helpers.AvlInfo;
using UI.Core.Helpers.Conventions;
using UI.Core.Helpers.Exceptions;
using UI.Core.Helpers.Extensions;
using UI.Core.Helpers.Structures.Device;
using UI.Core.Helpers.Writers;
using AdvancedCommandEnums = UI.Core.Helpers.Enums.AdvancedCommand;

namespace UI.Core.Communication.ConnectionManagers
{
	/// <summary>
	/// A class containing basic connection manager functionality
	/// </summary>
	public abstract partial class ConnectionManagerBase : IConnectionManager
	{
		/// <summary>
		/// Reads specified amount of records from serial link
		/// </summary>
		public async Task<Result> ReadRecords(string imei, FileInfo fileInfo, CancellationToken cancellationToken)
		{
			Log.Debug("[Reading records] Start");

			RecordsFileWriter recordsFileWriter = null;

			// The semaphore is awaited before the try, so the finally block releases it only after
			// it was actually acquired.
			await _semaphore.WaitAsync().ConfigureAwait(false);

			try
			{
				var trans = new TransmissionEventArgs(TransmissionState.Started, TransmissionType.Download);
				Messenger.Instance.Send(trans);

				var countRecordsCommandResponse = await _commandFactory.CreateCommand(AdvancedCommandEnums.CommandId.GetTotalRecordsCount, 0).ToTaskResult("Invalid command")
					.OnSuccess(async c => await AdvancedSendInternal(c, cancellationToken)).ConfigureAwait(false);
				if (countRecordsCommandResponse.IsFailure)
				{
					Log.ErrorFormat("Failed to read records. Error: {0}", countRecordsCommandResponse.Error);
					return Result.Fail(countRecordsCommandResponse.Error);
				}

				RecordsCountResponse recordsCountResponse = (RecordsCountResponse)countRecordsCommandResponse.Value;
				long numberOfRecords = recordsCountResponse.FlashCount; // Get total record count
				Log.DebugFormat("--> Total records available {0}", numberOfRecords);

				// A zero count fails before the writer is created, so no file is saved.
				if (numberOfRecords == 0)
					return Result.Fail("There are no records");

				// The total sent with this progress event lets listeners scale the later per-batch
				// updates.
				trans = new TransmissionEventArgs(TransmissionState.Progress, TransmissionType.Download,
					(int)numberOfRecords);
				Messenger.Instance.Send(trans);

				// The header is a two-byte length followed by the ASCII IMEI bytes. For a
				// 15-character IMEI the buffer is 17 bytes, and its first two bytes encode 15.
				var imeiBytes = Encoding.ASCII.GetBytes(imei);
				var data = new byte[imeiBytes.Length + 2];
				var imeiLength = (short)imeiBytes.Length;

				Array.Copy(EndianBitConverter.GetBytes(imeiLength), 0, data, 0, 2);
				Array.Copy(imeiBytes, 0, data, 2, imeiBytes.Length);

				recordsFileWriter = new RecordsFileWriter(fileInfo);
				recordsFileWriter.Write(data);

				Result<AdvancedResponse> recordsResponse;
				do
				{

					// A fresh get-records command is built for each batch; the read is chained so
					// it runs only if the write succeeded.
					AdvancedCommand getRecordsCommand = _commandFactory.CreateCommand(AdvancedCommandEnums.CommandId.GetRecords).Value;
					recordsResponse = await Link.WriteAsync(getRecordsCommand, cancellationToken)
						.OnSuccess(async () => await AdvancedReadInternal(getRecordsCommand, cancellationToken)).ConfigureAwait(false);

					// The device may answer with count frames before the acknowledgement. Each one
					// reports its bad-record count as skipped progress, and the next read accepts
					// either the expected response or another count frame.
					while (true)
					{
						if (recordsResponse.IsFailure)
						{
							Log.ErrorFormat("Failed to read records. Error: {0}", recordsResponse.Error);
							return Result.Fail(recordsResponse.Error);
						}

						if (recordsResponse.Value.ResponseId != AdvancedCommandEnums.ResponseId.RecordsCount)
							break;

						var rCountResponse =
							(RecordsCountResponse)recordsResponse.Value;

						trans = new TransmissionEventArgs(TransmissionState.ProgressSkipped, TransmissionType.Download, (int)rCountResponse.BadRecords);
						Messenger.Instance.Send(trans);

						recordsResponse = await AdvancedReadInternal(getRecordsCommand, new[] { getRecordsCommand.ExpectedResponseId, AdvancedCommandEnums.ResponseId.RecordsCount}, cancellationToken).ConfigureAwait(false);
					}
						
					// Any response that is not a count frame is treated as the acknowledgement. A
					// zero response count means nothing is left to read, so the download ends
					// successfully.
					AckResponse ackResponse = (AckResponse)recordsResponse.Value;

					if (ackResponse.ResponseCount == 0)
						return Result.Ok();

					Result<AdvancedResponse> dataResponse =
						await AdvancedReadInternal(getRecordsCommand, AdvancedCommandEnums.ResponseId.RecordsData, cancellationToken).ConfigureAwait(false);
					if (dataResponse.IsFailure)
					{
						Log.ErrorFormat("Failed to read records. Error: {0}", dataResponse.Error);
						return Result.Fail(dataResponse.Error);
					}

					// An empty data payload also ends the download as a success.
					if (dataResponse.Value.PayloadLength == 0)
						return Result.Ok();

					// The number of bytes the writer reports is passed on as the progress amount
					// for this batch.
					int written = recordsFileWriter.Write(dataResponse.Value.Payload);

					trans = new TransmissionEventArgs(TransmissionState.ProgressUpdated, TransmissionType.Download, written);
					Messenger.Instance.Send(trans);

					// Asks the device to remove the records just read before the next request; if
					// that fails, the download stops with the error.
					Result<AdvancedResponse> response = await _commandFactory.CreateCommand(AdvancedCommandEnums.CommandId.RemoveReadRecords).ToTaskResult("Invalid command")
						.OnSuccess(async c => await AdvancedSendInternal(c, cancellationToken)).ConfigureAwait(false);
					if (response.IsFailure)
					{
						Log.ErrorFormat("Failed to read records. Error: {0}", response.Error);
						return Result.Fail(response.Error);
					}
				} while (true);
			}
			finally
			{
				var trans = new TransmissionEventArgs(TransmissionState.Stopped, TransmissionType.Download);
				Messenger.Instance.Send(trans);

				_semaphore.Release();

				// Save runs on failure paths too, so any batches already written are kept in the
				// file.
				recordsFileWriter?.Save();

				Log.Debug("[Reading records] End");
			}
		}
	}
}
