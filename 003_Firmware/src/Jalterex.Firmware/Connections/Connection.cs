/*
 * Sends a packet over a byte stream, then gathers incoming bytes into one 1024-byte buffer until
 * its tail equals an expected reply, all under a timeout. Both WritePacket overloads run a
 * write-then-wait body through a timeout wrapper that gives the body its own cancellation token.
 * WaitResponse calls FillBuffer repeatedly, and FillBuffer appends to the shared buffer at _offset
 * and may keep an unfinished read in _read for the next call. Received bytes build up across
 * packets until ClearBuffer resets the offset, so an old tail can still match unless it is cleared
 * between exchanges.
 */
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Jalterex.Firmware.Connections.Interfaces;
using Jalterex.Firmware.Operations;
using Jalterex.Firmware.YModem;
using Jalterex.Functional;

namespace Jalterex.Firmware.Connections
{
    internal class Connection
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(Connection));
        /// <summary>
        /// Holds all incoming bytes; only the first _offset bytes are valid, and reads wrap back to
        /// the start once it is full.
        /// </summary>
        private readonly byte[] _buffer = new byte[1024];
        private readonly System.IO.Stream _stream;
        private int _offset;
        /// <summary>
        /// A read left unfinished when a wait was cancelled while awaiting it; null when no read is
        /// pending.
        /// </summary>
        private Task<int> _read;
        /// <summary>
        /// Position the pending read was told to write at, which differs from _offset if
        /// ClearBuffer ran in between.
        /// </summary>
        private int _readOffset;

        public Connection(System.IO.Stream stream)
        {
            _stream = stream;
        }

        /// <summary>
        /// Each control-byte property returns a new array, so a caller that changes it cannot alter
        /// later sends or matches.
        /// </summary>
        public byte[] CR
        {
            get { return new[] {(byte) '\r'}; }
        }

        public byte[] Ack
        {
            // ASCII ACK control byte, 0x06.
            get { return new[] {(byte) '\x6'}; }
        }

        public byte[] AckWithC
        {
            get { return new[] {(byte) '\x6', (byte) 'C'}; }
        }

        public byte[] CSequence
        {
            get { return new[] {(byte) 'C', (byte) 'C', (byte) 'C', (byte) 'C'}; }
        }

        public bool IsReady
        {
            get { return _stream.CanRead && _stream.CanWrite; }
        }

        /// <summary>
        /// Everything received since the last ClearBuffer, decoded as ASCII, so bytes above 0x7F
        /// come out as '?'.
        /// </summary>
        public string Buffer
        {
            get
            {
                var buffer = new byte[_offset];
                System.Buffer.BlockCopy(_buffer, 0, buffer, 0, _offset);
                return Encoding.ASCII.GetString(buffer);
            }
        }

        /// <summary>
        /// On a write error, a failed wait or a timeout this returns false, and the cause is only
        /// logged.
        /// </summary>
        public async Task<bool> WritePacket(IRequestPacket packet, byte[] expectedResponse, int timeout,
            CancellationToken cancellationToken)
        {
            return await ExecuteWithTimeout(async token =>
            {
                if (!await WriteAsync(packet, token))
                {
                    return false;
                }

                var response = await WaitResponse(expectedResponse, token);

                if (response.IsFailure)
                {
                    Log.ErrorFormat("Error while waiting for response: {0}", response.Error);
                    return false;
                }

                // Catches a match that arrived just as the timeout cancelled the token.
                if (token.IsCancellationRequested)
                {
                    Log.Error("Failed to send packet: timeout");
                    return false;
                }

                return true;
            }, timeout, cancellationToken);
        }

        /// <summary>
        /// Follows the same flow as the bool overload but returns the error text, and passes a
        /// WaitResponse failure through unchanged.
        /// </summary>
        public async Task<Result> WritePacket(PacketBuffer packet, byte[] expectedResponse, int timeout,
            CancellationToken cancellationToken)
        {
            return await ExecuteWithTimeoutResult(async token =>
            {
                if (!await WriteAsync(packet, token))
                {
                    return Result.Fail("Failed to send packet");
                }

                var response = await WaitResponse(expectedResponse, token);

                if (response.IsFailure)
                {
                    Log.ErrorFormat("{0}", response.Error);

                    return response;
                }

                return token.IsCancellationRequested ? Result.Fail("Failed to send packet: Timeout") : Result.Ok();
            }, timeout, cancellationToken);
        }

        private async Task<Result> WaitResponse(byte[] expectedResponse, CancellationToken cancellationToken)
        {
            var cancellationChecker = new CancellationChecker();
            while (!cancellationToken.IsCancellationRequested)
            {
                if (!await FillBuffer(cancellationToken))
                {
                    return Result.Fail("Failed to read the response");
                }

                // Too few bytes to compare yet, so it keeps reading until the token is cancelled.
                if (_offset < expectedResponse.Length)
                {
                    continue;
                }

                var match = true;
                // Only the tail is compared. With _offset 5 and a one-byte ACK, start is 4, so a
                // reply followed by more bytes in the same read does not match.
                var start = _offset - expectedResponse.Length;

                for (var i = 0; i < expectedResponse.Length; i++)
                {
                    if (expectedResponse[i] != _buffer[start + i]) match = false;
                }

                // The checker runs after every read, before a match is acted on, so its failure
                // wins even when the tail also matched.
                var result = cancellationChecker.IsNotCanceled(_buffer, _offset);
                if (result.IsFailure)
                {
                    return Result.Fail("Task was cancelled");
                }

                if (match)
                {
                    return Result.Ok();
                }
            }

            return Result.Fail("Timed out while waiting for response");
        }

        /// <summary>
        /// Resets only the count; FillBuffer moves the bytes of any pending read to the start.
        /// </summary>
        public void ClearBuffer()
        {
            _offset = 0;
        }

        private async Task<bool> WriteAsync(IRequestPacket packet, CancellationToken cancellationToken)
        {
            // ASCII encoding turns characters outside ASCII into '?' before they are sent.
            var bytes = Encoding.ASCII.GetBytes(packet.Request);
            try
            {
                await _stream.WriteAsync(bytes, 0, bytes.Length, cancellationToken);
                Log.DebugFormat("-->:{0}", packet.Request);
                return true;
            }
            catch (Exception e)
            {
                Log.ErrorFormat("Error while sending packet: {0}", e.Message);
                return false;
            }
        }

        private async Task<bool> WriteAsync(PacketBuffer packet, CancellationToken cancellationToken)
        {
            try
            {
                await _stream.WriteAsync(packet.Buffer, 0, packet.Buffer.Length, cancellationToken);

                return true;
            }
            catch (Exception e)
            {
                Log.ErrorFormat("Error while sending packet: {0}", e.Message);
                return false;
            }
        }

        private async Task<bool> FillBuffer(CancellationToken cancellationToken)
        {
            try
            {
                // A new read starts only when none is pending; a finished read is cleared further
                // down.
                if (_read == null || _read.IsCanceled || _read.IsFaulted)
                {
                    // A full buffer wraps to 0 and drops the earlier bytes, because a zero-length
                    // read would return 0 and count as failure.
                    if (_offset >= _buffer.Length)
                    {
                        _offset = 0;
                    }
                    _readOffset = _offset;
                    _read = _stream.ReadAsync(_buffer, _offset, _buffer.Length - _offset, cancellationToken);
                }

                // A read left behind by a wait that timed out is taken over by the next wait, its bytes moved to the offset.
                var count = await _read;
                // Keeps _read so the bytes of this read are not lost but picked up by the next
                // call.
                if (cancellationToken.IsCancellationRequested)
                {
                    return false;
                }
                _read = null;
                // For example, a read started at 10, ClearBuffer then set _offset to 0, and 3
                // bytes arrived: bytes 10..12 are copied to 0..2 and _offset becomes 3.
                System.Buffer.BlockCopy(_buffer, _readOffset, _buffer, _offset, count);
                _offset += count;
                // A count of zero means the stream has ended, which is reported as failure.
                return count > 0;
            }
            catch (Exception ex)
            {
                Log.Error("FillBuffer", ex);
                return false;
            }
        }

        /// <summary>
        /// The timeout is in milliseconds. The caller's token only ends the delay early and is
        /// never passed to func, which sees only the inner token.
        /// </summary>
        private static async Task<Result> ExecuteWithTimeoutResult(
            Func<CancellationToken, Task<Result>> func,
            int timeout,
            CancellationToken cancellationToken)
        {
            using (var timeoutCancellationTokenSource = new CancellationTokenSource())
            {
                var executeTask = func(timeoutCancellationTokenSource.Token);


                await TaskEx.WhenAny(executeTask, TaskEx.Delay(timeout, cancellationToken));
                // Once time runs out, the body's token is cancelled but the body is not awaited,
                // and a read it leaves in flight stays in _read.
                if (!executeTask.IsCompleted)
                {
                    // Cancel task if it is still going
                    timeoutCancellationTokenSource.Cancel();
                    return Result.Fail<bool>("Failed to send packet: Timeout");
                }

                return await executeTask;
            }
        }

        /// <summary>
        /// Works like ExecuteWithTimeoutResult but reports a timeout as false.
        /// </summary>
        private static async Task<bool> ExecuteWithTimeout(
            Func<CancellationToken, Task<bool>> func,
            int timeout,
            CancellationToken cancellationToken)
        {
            using (var timeoutCancellationTokenSource = new CancellationTokenSource())
            {
                var executeTask = func(timeoutCancellationTokenSource.Token);


                await TaskEx.WhenAny(executeTask, TaskEx.Delay(timeout, cancellationToken));
                if (!executeTask.IsCompleted)
                {
                    // Cancel task if it is still going
                    timeoutCancellationTokenSource.Cancel();
                    return false;
                }

                return await executeTask;
            }
        }
    }
}
