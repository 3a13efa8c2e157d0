/*
 * Request ids are remembered per link in a ConditionalWeakTable, so an entry lives only as long as
 * its link, and each Send on that link replaces the previous entry. Send records the protocol id
 * and request id from the first eight bytes, writes the frame, asks the link for the frame
 * carrying those ids, and validates it through ToAdvancedResponse. ReadTailResponse reuses the
 * stored ids, so it works only after a Send on the same link and reads frames of that latest
 * request.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using SerialPortWrapper.Interfaces;
using SerialPortWrapper.Response;
using Jalterex.Functional;
using UI.Core.Communication.Commands.AdvancedCommands;
using ResponseId = UI.Core.Helpers.Enums.AdvancedCommand.ResponseId;

namespace UI.Core.Communication.Responses.AdvancedResponses
{
    /// <summary>
    /// One advanced exchange over a link: write a request frame (AdvancedCommand), read the frame that echoes its RequestId.
    /// Frames that follow the reply (counted by an Ack) are read with ReadTailResponse, for the request the link sent last.
    /// </summary>
    public static class LinkExtensions
    {
        private static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(10);
        private static readonly ConditionalWeakTable<ILink, LastRequest> LastRequests = new ConditionalWeakTable<ILink, LastRequest>();

        /// <param name="maintainConnection">The link stays open either way; the flag does not change the exchange</param>
        public static async Task<Result<AdvancedResponse>> Send(this ILink link, byte[] bytes, TimeSpan? timeout = null,
            CancellationToken cancellationToken = default(CancellationToken), bool maintainConnection = false)
        {
            // A frame shorter than the header cannot carry both ids, so it is refused before
            // anything is stored or written.
            if (bytes == null || bytes.Length < AdvancedCommand.HeaderLength)
            {
                return Result.Fail<AdvancedResponse>("Not an advanced request");
            }

            var protocolId = bytes.Take(4).ToArray();
            var requestId = bytes.Skip(4).Take(4).ToArray();
            // The ids are stored before the write, so even when the write fails, a later
            // ReadTailResponse uses this request's ids.
            var lastRequest = LastRequests.GetOrCreateValue(link);
            lastRequest.ProtocolId = protocolId;
            lastRequest.RequestId = requestId;

            var written = await link.WriteAsync(bytes, cancellationToken).ConfigureAwait(false);
            if (written.IsFailure)
            {
                return Result.Fail<AdvancedResponse>(written.Error);
            }

            // No expected ids are passed, so any reply is accepted except ErrorResponse, which
            // becomes a failure.
            return await link.ReadFrame(protocolId, requestId, timeout ?? DefaultTimeout, cancellationToken).ConfigureAwait(false);
        }

        public static Task<Result<AdvancedResponse>> Send(this ILink link, AdvancedCommand command, TimeSpan? timeout = null,
            CancellationToken cancellationToken = default(CancellationToken), bool maintainConnection = false)
        {
            // An explicit timeout wins. Otherwise a positive TimeoutOverride in milliseconds is
            // used, so 30000 gives 30 s, and zero or less leaves null so the 10 s default applies.
            var commandTimeout = timeout ?? (command.TimeoutOverride > 0 ? TimeSpan.FromMilliseconds(command.TimeoutOverride) : (TimeSpan?)null);
            return link.Send(command.Bytes, commandTimeout, cancellationToken, maintainConnection);
        }

        public static Task<Result<AdvancedResponse>> SendMaintainConnection(this ILink link, byte[] bytes, CancellationToken cancellationToken)
        {
            // Leaves the timeout null, so the 10 s default applies.
            return link.Send(bytes, null, cancellationToken, true);
        }

        public static async Task<Result<AdvancedResponse>> ReadTailResponse(this ILink link, ResponseId expectedResponseId, TimeSpan timeout,
            CancellationToken cancellationToken)
        {
            LastRequest lastRequest;
            // Fails when no Send has run on this link.
            if (!LastRequests.TryGetValue(link, out lastRequest))
            {
                return Result.Fail<AdvancedResponse>("No advanced request was sent");
            }

            // Passing the expected id makes ToAdvancedResponse reject frames with any other id,
            // except Ack, which always passes.
            return await link.ReadFrame(lastRequest.ProtocolId, lastRequest.RequestId, timeout, cancellationToken, expectedResponseId).ConfigureAwait(false);
        }

        private static Task<Result<AdvancedResponse>> ReadFrame(this ILink link, byte[] protocolId, byte[] requestId, TimeSpan timeout,
            CancellationToken cancellationToken, params ResponseId[] expected)
        {
            // The timeout is given in whole milliseconds, so 10 s becomes 10000. The read result
            // is turned into a Result and then checked by ToAdvancedResponse against the expected
            // ids.
            return ResultTimeoutExtension.ExecuteWithTimeout<ResponseBase>(token => link.ReadAsync(protocolId, requestId, token), (int)timeout.TotalMilliseconds, "Advanced read timeout", cancellationToken)
                .ToResult("No reply to the advanced request")
                .OnSuccess(response => response.ToAdvancedResponse(expected));
        }

        private sealed class LastRequest
        {
            public byte[] ProtocolId { get; set; }

            public byte[] RequestId { get; set; }
        }
    }
}
