/*
 * Device handshake and identification over a shared link. Connect writes a connect command and
 * accepts the reply only if it echoes the connect marker within the timeout. GetDeviceInfo and
 * GetDeviceInfoFromPort take _semaphore before running their internal versions, so only one query
 * uses the link at a time. The per-port variant opens the target, disables device logging, reads
 * the device info, re-enables logging on success and closes the link.
 */
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using SerialPortWrapper.Interfaces;
using Jalterex.Functional;
using UI.Core.Communication.Commands;
using SerialPortWrapper.Response;
using UI.Core.Communication.Interfaces;
using UI.Core.Communication.Responses;
using UI.Core.Communication.Responses.AdvancedResponses;
using UI.Core.Helpers.Enums;
using AdvancedCommand = UI.Core.Helpers.Enums.AdvancedCommand;

namespace UI.Core.Communication.ConnectionManagers
{
	public abstract partial class ConnectionManagerBase : IConnectionManager
	{
		private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		public virtual async Task<Result> Connect(CancellationToken cancellationToken)
		{
			var connectCommand = ConnectCommand.Default;
			// These bytes are passed to ReadAsync as the marker that ends the read, and the Ensure
			// step then checks the reply text for the same marker.
			var connectCommandBytes = Encoding.ASCII.GetBytes("<CFG_CONNECT>\r");
			var result = await Link.WriteAsync(connectCommand, cancellationToken)
				.OnSuccess(() => ResultTimeoutExtension.ExecuteWithTimeout<ResponseBase>(c => Link.ReadAsync(c, connectCommandBytes), Timeout, "Connect command timeout",
					cancellationToken).ToResult("Failed to get connect response", Log))
				.Ensure(x => x.ResponseText.Contains("<CFG_CONNECT>\r"),
					"While connecting to device, response to 'cfg_connect' was unexpected").ConfigureAwait(false);
			return result;
		}


		public async Task<Result<DeviceInfo>> GetDeviceInfo(CancellationToken cancellationToken)
		{
			// The semaphore is released in the finally block, so a failing or cancelled query
			// still frees the link for the next caller.
			await _semaphore.WaitAsync().ConfigureAwait(false);

			try
			{
				return await GetDeviceInfoInternal(cancellationToken).ConfigureAwait(false);
			}
			finally
			{
				_semaphore.Release();
			}
		}

	    public async Task<Result<DeviceInfo>> GetDeviceInfoFromPort(string target, CancellationToken cancellationToken)
	    {
	        await _semaphore.WaitAsync().ConfigureAwait(false);

	        try
	        {
	            return await GetDeviceInfoFromPortInternal(target, cancellationToken).ConfigureAwait(false);
	        }
	        finally
	        {
	            _semaphore.Release();
	        }
	    }

		/// <summary>
		/// Counts the additional responses in an advanced response whose id is Ack.
		/// </summary>
		private static Result<int> ToAckResponsesCount(AdvancedResponse response) { return response.ToAdditionalResponsesCount(AdvancedCommand.ResponseId.Ack); }
		private Result<System.Collections.Generic.List<ResponseValue>> ToBleDiscoverResponse(AdvancedResponse response) { return GetBleDiscoverResponse(response); }

		public virtual async Task<Result<DeviceInfo>> GetDeviceInfoFromPortInternal(string target,
			CancellationToken cancellationToken)
		{
			// A link that is already open belongs to another session, so this method fails at once
			// rather than reopening it.
			if (Link.LinkCreated)
			{
				return Result.Fail<DeviceInfo>($"Tried to get info from {target}, but link is already busy");
			}

			Log.DebugFormat("Connecting to {0}", target);
			var result = await Link.OpenConnection(target, cancellationToken)
				.OnSuccess(() => Link.WriteAsync(DisableLogCommand.Default, cancellationToken))
				.OnSuccess(() => ResultTimeoutExtension.ExecuteWithTimeout<ResponseBase>(
						token => Link.ReadAsync(token, null), Timeout, "Log disable timeout", cancellationToken).ToResult("Not connected",
						Log))
				.OnSuccess(a => GetDeviceInfoInternal(cancellationToken)).ConfigureAwait(false);

			if (result.IsSuccess)
			{
				// Logging is turned back on only when the whole chain succeeded.
				await Link.WriteAsync(EnableLogCommand.Default, cancellationToken).ConfigureAwait(false);
			}

			// The connection is closed after both successful and failed results, so the next port
			// can be opened.
			await Link.CloseConnection().ConfigureAwait(false);
			Log.DebugFormat("Finished with {0}", target);
				
			return result;
		}

		private Task<Maybe<ResponseBase>> ReadLineResponse(CancellationToken token)
		{
			// Reads a single reply that ends at a carriage return.
			return Link.ReadAsync(token, Encoding.ASCII.GetBytes("\r"));
		}
	}
}
