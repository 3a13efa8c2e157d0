/*
 * All three public reads take the same one-permit gate and then call Attach, which drops the
 * buffer, the kept frames and the pending read whenever a different stream is passed. FillAsync is
 * the only method that reads the stream: it reads into _chunk and appends to _buffer, and Take and
 * ReadRawAsync consume from the front. The reply reads turn every exception, including
 * cancellation and end of stream, into an empty Maybe. ReadRawAsync instead lets cancellation
 * propagate and maps end of stream to 0.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Jalterex.Functional;
using SerialPortWrapper.Interfaces;
using SerialPortWrapper.Response;

namespace SerialPortWrapper.Impl
{
    // Reads replies from a link's stream. Bytes read but not yet returned stay buffered for the next read, and a
    // stream read left pending by a cancelled read is taken over by the next one, so nothing received is lost.
    // Text reads end when the bytes end with expectedEnd (CR when none is given) and nothing more arrives within
    // QuietWindow ms. Advanced reads return one frame: ProtocolId u32 | RequestId 4 | ResponseId u16 | PayloadLength u16
    // | Payload | CRC16, big-endian. A frame another request waits for (requests overlap) is kept for the read that asks for it.
    public class StreamResponseReader : IReader<Stream>
    {
        /// <summary>
        /// Milliseconds of silence after the end marker that close a text reply. Bytes that arrive
        /// within this window, such as a second line that also ends in CR, join the same reply.
        /// </summary>
        private const int QuietWindow = 30;
        /// <summary>
        /// 4 bytes protocol id, 4 request id, 2 response id and 2 payload length, so the length
        /// sits at bytes 10 and 11.
        /// </summary>
        private const int HeaderLength = 12;
        private const int CrcLength = 2;
        private static readonly byte[] CarriageReturn = { 13 };

        private readonly SemaphoreSlim _gate = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Received bytes not yet returned, oldest first.
        /// </summary>
        private readonly List<byte> _buffer = new List<byte>();
        /// <summary>
        /// Whole advanced frames whose request id did not match the read that received them.
        /// </summary>
        private readonly List<byte[]> _frames = new List<byte[]>();
        /// <summary>
        /// Target of the single outstanding stream read. Its bytes are copied to _buffer before
        /// another read is started, so two reads never fill it at once.
        /// </summary>
        private readonly byte[] _chunk = new byte[4096];
        /// <summary>
        /// The stream the buffered state belongs to, compared by reference in Attach.
        /// </summary>
        private Stream _stream;
        /// <summary>
        /// A stream read started by FillAsync and not yet consumed. It outlives a timed-out or
        /// cancelled FillAsync and is awaited by the next call.
        /// </summary>
        private Task<int> _pending;

        public async Task<Maybe<ResponseBase>> ReadAsync(Stream connection, CancellationToken cancellationToken, byte[] expectedEnd)
        {
            // An empty expectedEnd counts as none, so CR is used.
            var end = expectedEnd == null || expectedEnd.Length == 0 ? CarriageReturn : expectedEnd;
            if (connection == null || !await EnterAsync(cancellationToken).ConfigureAwait(false))
            {
                return default(Maybe<ResponseBase>);
            }

            try
            {
                Attach(connection);
                while (true)
                {
                    // Until the buffer ends with the marker, the wait has no limit; once it does,
                    // the wait is QuietWindow ms, and the loop goes on if more bytes came. With
                    // end CR: "OK\r" arrives, 30 ms bring nothing, and all 3 bytes are returned.
                    // If "\r\n" arrives instead, the buffer no longer ends with CR and the
                    // unbounded wait starts again.
                    if (!EndsWith(end))
                    {
                        await FillAsync(Timeout.Infinite, cancellationToken).ConfigureAwait(false);
                    }
                    else if (!await FillAsync(QuietWindow, cancellationToken).ConfigureAwait(false))
                    {
                        // Returns the whole buffer, including bytes that were buffered before this
                        // read began.
                        return new ResponseDefault(Take(_buffer.Count));
                    }
                }
            }
            catch (Exception)
            {
                // Cancellation and a closed stream both end here, and bytes already buffered stay
                // for the next read.
                return default(Maybe<ResponseBase>);
            }
            finally
            {
                _gate.Release();
            }
        }

        public async Task<Maybe<ResponseBase>> ReadAsync(Stream connection, byte[] protocolId, byte[] requestId, CancellationToken cancellationToken)
        {
            if (connection == null || !await EnterAsync(cancellationToken).ConfigureAwait(false))
            {
                return default(Maybe<ResponseBase>);
            }

            try
            {
                Attach(connection);
                // A frame kept earlier for this request id is returned before anything new is
                // read. Without a request id, no kept frame is ever taken.
                var kept = _frames.FindIndex(frame => requestId != null && requestId.Length > 0 && Matches(frame, 4, requestId));
                if (kept >= 0)
                {
                    var frame = _frames[kept];
                    _frames.RemoveAt(kept);
                    return new ResponseDefault(frame);
                }

                while (true)
                {
                    if (protocolId != null && protocolId.Length > 0)
                    {
                        // Resynchronizes: while the buffer does not begin with the protocol id,
                        // one byte is dropped and the check repeats, so leading noise is skipped a
                        // byte at a time.
                        await FillToAsync(protocolId.Length, cancellationToken).ConfigureAwait(false);
                        if (!Matches(_buffer, 0, protocolId))
                        {
                            _buffer.RemoveAt(0);
                            continue;
                        }
                    }

                    await FillToAsync(HeaderLength, cancellationToken).ConfigureAwait(false);
                    // The payload length is big-endian at bytes 10 and 11: 00 05 gives 12 + 5 + 2
                    // = 19 bytes.
                    var frameLength = HeaderLength + ((_buffer[10] << 8) | _buffer[11]) + CrcLength;
                    await FillToAsync(frameLength, cancellationToken).ConfigureAwait(false);
                    var frame = Take(frameLength);
                    // A complete frame for another request (its id is at offset 4) is parked in
                    // _frames and reading goes on. Without a request id, the first frame is
                    // returned.
                    if (requestId != null && requestId.Length > 0 && !Matches(frame, 4, requestId))
                    {
                        _frames.Add(frame);
                        continue;
                    }

                    return new ResponseDefault(frame);
                }
            }
            catch (Exception)
            {
                // A partial frame stays in _buffer after cancellation, so the next read continues
                // from its bytes.
                return default(Maybe<ResponseBase>);
            }
            finally
            {
                _gate.Release();
            }
        }

        // Stream-like raw read for those who use the link's stream directly: the bytes already buffered first, then at
        // most one read of the stream; 0 when the stream has ended.
        public async Task<int> ReadRawAsync(Stream connection, byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            // A zero count returns without waiting for the gate or the stream.
            if (count == 0)
            {
                return 0;
            }

            await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                Attach(connection);
                // The stream is read only when nothing is buffered, so a call returns buffered
                // bytes at once, even if there are fewer than count.
                if (_buffer.Count == 0)
                {
                    try
                    {
                        await FillAsync(Timeout.Infinite, cancellationToken).ConfigureAwait(false);
                    }
                    catch (EndOfStreamException)
                    {
                        return 0;
                    }
                }

                // With 10 bytes buffered and count 4, 4 are copied and 6 stay for the next read.
                var taken = Math.Min(count, _buffer.Count);
                _buffer.CopyTo(0, buffer, offset, taken);
                _buffer.RemoveRange(0, taken);
                return taken;
            }
            finally
            {
                _gate.Release();
            }
        }

        private async Task<bool> EnterAsync(CancellationToken cancellationToken)
        {
            try
            {
                await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
                return true;
            }
            catch (OperationCanceledException)
            {
                return false;
            }
        }

        private void Attach(Stream connection)
        {
            if (ReferenceEquals(_stream, connection))
            {
                return;
            }

            // The abandoned read of the old stream is not awaited; reading its Exception when it
            // faults keeps that exception from going unobserved.
            _pending?.ContinueWith(read => read.Exception, TaskContinuationOptions.OnlyOnFaulted);
            _pending = null;
            // Bytes and frames of the old stream are dropped so they are never returned for the
            // new one.
            _buffer.Clear();
            _frames.Clear();
            _stream = connection;
        }

        private async Task FillToAsync(int count, CancellationToken cancellationToken)
        {
            // Loops because one stream read can bring fewer bytes than needed.
            while (_buffer.Count < count)
            {
                await FillAsync(Timeout.Infinite, cancellationToken).ConfigureAwait(false);
            }
        }

        // Waits up to wait ms (or until cancelled) for more bytes: true when some were added, false when none came.
        private async Task<bool> FillAsync(int wait, CancellationToken cancellationToken)
        {
            // Checked first so that an already cancelled call does not start a stream read.
            cancellationToken.ThrowIfCancellationRequested();
            if (_pending == null)
            {
                // The stream read gets no token, so cancelling a caller never cancels it; it stays
                // in _pending for the next call.
                _pending = _stream.ReadAsync(_chunk, 0, _chunk.Length);
            }

            // A pending read that has already completed, for example one left by a cancelled call,
            // is consumed at once without a delay.
            if (!_pending.IsCompleted)
            {
                using (var waiting = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
                {
                    // With wait Timeout.Infinite (-1), the delay ends only by cancellation.
                    var elapsed = Task.Delay(wait, waiting.Token);
                    var first = await Task.WhenAny(_pending, elapsed).ConfigureAwait(false);
                    // Cancels the delay whichever task finished first, so no timer outlives the
                    // call.
                    waiting.Cancel();
                    if (first != _pending)
                    {
                        // Tells cancellation from a plain timeout: only a timeout returns false,
                        // and it leaves _pending in place.
                        cancellationToken.ThrowIfCancellationRequested();
                        return false;
                    }
                }
            }

            var read = _pending;
            // Cleared before awaiting, so a read that faults is not awaited again by the next
            // call.
            _pending = null;
            var count = await read.ConfigureAwait(false);
            // A read of zero bytes means the stream has ended.
            if (count <= 0)
            {
                throw new EndOfStreamException("The link was closed.");
            }

            for (var i = 0; i < count; i++)
            {
                _buffer.Add(_chunk[i]);
            }

            return true;
        }

        private bool EndsWith(byte[] end)
        {
            return _buffer.Count >= end.Length && Matches(_buffer, _buffer.Count - end.Length, end);
        }

        private static bool Matches(IList<byte> bytes, int offset, byte[] expected)
        {
            // Too few bytes after offset count as no match rather than an index error.
            if (bytes.Count < offset + expected.Length)
            {
                return false;
            }

            for (var i = 0; i < expected.Length; i++)
            {
                if (bytes[offset + i] != expected[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Callers ensure count is at most _buffer.Count. Removing from the front moves the later
        /// bytes down to index 0.
        /// </summary>
        private byte[] Take(int count)
        {
            var bytes = _buffer.GetRange(0, count).ToArray();
            _buffer.RemoveRange(0, count);
            return bytes;
        }
    }
}
