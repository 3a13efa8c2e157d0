/*
 * Subclasses supply only a blocking Open and a Close; this class owns the port, the stream and the
 * flags. OpenConnection runs Open on a worker thread, records the port, and wraps the stream in a
 * LinkStream that shares this link's reader. CloseLink clears the fields under a lock before
 * disposing the stream and calling Close. Writes and reads go to the raw stream through the shared
 * writer and reader, while Stream exposes the LinkStream. A link is opened with OpenConnection, or
 * reopened from the remembered port, before ConnectAsync marks it connected.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Jalterex.Functional;
using SerialPortWrapper.Impl;
using SerialPortWrapper.Interfaces;
using SerialPortWrapper.Response;

namespace SerialPortWrapper.Links
{
    // The stream logic the serial and Bluetooth links share. LinkCreated: a connection is open (its stream exists).
    // Connected: open and ConnectAsync has succeeded since. ConnectAsync reopens the last port when the link was closed.
    public abstract class LinkBase : ILink
    {
        /// <summary>
        /// The same reader is handed to every LinkStream, which is how Stream can return bytes this
        /// reader took in but did not return.
        /// </summary>
        private readonly StreamResponseReader _reader = new StreamResponseReader();
        private readonly IWriter<Stream> _writer = new StreamCommandWriter();
        /// <summary>
        /// Taken where _port, _stream, _linkStream and _connected are set together, in
        /// OpenConnection and CloseLink.
        /// </summary>
        private readonly object _sync = new object();
        /// <summary>
        /// Kept after a close so that ConnectAsync can reopen the last port.
        /// </summary>
        private string _port;
        private Stream _stream;
        private Stream _linkStream;
        private bool _connected;

        public bool Connected => _connected && LinkCreated;

        public bool LinkCreated => _stream != null;

        // The open connection's stream as a reader of it sees it: bytes the link has received but not returned come first.
        public Stream Stream => _linkStream;

        // Opens the port or device (blocking) and returns its stream; throws when it cannot.
        protected abstract Stream Open(string port);

        // Releases what Open acquired.
        protected abstract void Close();

        public async Task<Result> OpenConnection(string port, CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(port))
            {
                return Result.Fail("No port to open");
            }

            // Opening the port already open is a no-op that keeps the link and its connected flag.
            // A different port first closes the current link, and a failed close stops here.
            if (LinkCreated)
            {
                if (port == _port)
                {
                    return Result.Ok();
                }

                var closed = CloseLink();
                if (closed.IsFailure)
                {
                    return closed;
                }
            }

            // The token is checked only here; it is not passed to Task.Run or Open, so an Open
            // already running is not interrupted.
            if (cancellationToken.IsCancellationRequested)
            {
                return Result.Fail($"Opening {port} was cancelled");
            }

            try
            {
                // Task.Run keeps the blocking Open off the caller's thread; ConfigureAwait(false)
                // lets the rest continue on a pool thread.
                var stream = await Task.Run(() => Open(port)).ConfigureAwait(false);
                lock (_sync)
                {
                    _port = port;
                    _stream = stream;
                    _linkStream = new LinkStream(stream, _reader);
                    // A freshly opened link is not Connected until ConnectAsync succeeds.
                    _connected = false;
                }

                return Result.Ok();
            }
            catch (Exception ex)
            {
                // The fields are set only after Open returns, so a failed Open changes nothing
                // here; but if a different port was open, it is already closed, so no link
                // remains.
                return Result.Fail($"Failed to open {port}: {ex.Message}");
            }
        }

        public Task<Result> CloseConnection()
        {
            return Task.FromResult(CloseLink());
        }

        public async Task<Result> ConnectAsync(CancellationToken cancellationToken)
        {
            if (!LinkCreated)
            {
                if (_port == null)
                {
                    return Result.Fail("No connection was opened");
                }

                // Reopens the remembered port with the caller's token, so a closed link can be
                // connected again without a new OpenConnection.
                var opened = await OpenConnection(_port, cancellationToken).ConfigureAwait(false);
                if (opened.IsFailure)
                {
                    return opened;
                }
            }

            // This runs when the link was already open as well, and marks it connected.
            _connected = true;
            return Result.Ok();
        }

        public Result Disconnect()
        {
            // Disconnect closes the link completely, exactly as CloseConnection does; a later
            // ConnectAsync reopens the remembered port.
            return CloseLink();
        }

        public Task<Result> WriteAsync(ICommand command, CancellationToken cancellationToken = default)
        {
            // Writes go to the raw stream, not to the LinkStream wrapper.
            return _writer.WriteAsync(_stream, command, cancellationToken);
        }

        public Task<Result> WriteAsync(byte[] bytes, CancellationToken cancellationToken = default)
        {
            return _writer.WriteAsync(_stream, new RawCommand(bytes), cancellationToken);
        }

        public Task<Maybe<ResponseBase>> ReadAsync(CancellationToken cancellationToken, params byte[] expectedEnd)
        {
            return _reader.ReadAsync(_stream, cancellationToken, expectedEnd);
        }

        public Task<Maybe<ResponseBase>> ReadAsync(byte[] protocolId, byte[] requestId, CancellationToken cancellationToken)
        {
            return _reader.ReadAsync(_stream, protocolId, requestId, cancellationToken);
        }

        private Result CloseLink()
        {
            Stream stream;
            lock (_sync)
            {
                // The fields are cleared under the lock before disposal, so the flags already read
                // false while the stream closes.
                stream = _stream;
                _stream = null;
                _linkStream = null;
                _connected = false;
            }

            try
            {
                // On an already closed link the stream is null, and Close still runs.
                stream?.Dispose();
                Close();
                return Result.Ok();
            }
            catch (Exception ex)
            {
                // The fields are already cleared at this point, so the link counts as closed even
                // when this failure is returned.
                return Result.Fail($"Failed to close {_port}: {ex.Message}");
            }
        }

        /// <summary>
        /// Wraps a byte array as an ICommand, so both WriteAsync overloads share one writer path;
        /// it holds the given array as is.
        /// </summary>
        private sealed class RawCommand : ICommand
        {
            public RawCommand(byte[] bytes)
            {
                Bytes = bytes;
            }

            public byte[] Bytes { get; }
        }
    }
}
