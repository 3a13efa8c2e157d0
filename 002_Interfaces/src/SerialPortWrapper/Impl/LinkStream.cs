/*
 * Adapts the link to a plain Stream. Reads go to StreamResponseReader.ReadRawAsync together with
 * the underlying connection, while writes and flushes go straight to that connection. Length,
 * Position, Seek and SetLength throw NotSupportedException because the link has no position.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace SerialPortWrapper.Impl
{
    // The link's stream handed to those who talk over it directly (the firmware updater): reads go through the link's
    // reader so that no received byte is lost between the two; writes go to the connection. Closing it leaves the
    // connection to the link.
    internal sealed class LinkStream : Stream
    {
        private readonly Stream _connection;
        private readonly StreamResponseReader _reader;

        public LinkStream(Stream connection, StreamResponseReader reader)
        {
            _connection = connection;
            _reader = reader;
        }

        /// <summary>
        /// Read and write capabilities follow the connection, but seeking is never offered.
        /// </summary>
        public override bool CanRead => _connection.CanRead;

        public override bool CanSeek => false;

        public override bool CanWrite => _connection.CanWrite;

        public override long Length => throw new NotSupportedException();

        public override long Position
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            // Passes through the reader's gate, so a raw read waits while a reply read holds it.
            // Bytes the reader has already buffered are returned before the connection is touched.
            return _reader.ReadRawAsync(_connection, buffer, offset, count, cancellationToken);
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // Blocks on the async path so synchronous callers get the same buffered bytes, and the
            // same 0 at the end of the stream.
            return ReadAsync(buffer, offset, count, CancellationToken.None).GetAwaiter().GetResult();
        }

        public override Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            // Writes go to the connection directly and do not take StreamCommandWriter's gate.
            return _connection.WriteAsync(buffer, offset, count, cancellationToken);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            _connection.Write(buffer, offset, count);
        }

        public override Task FlushAsync(CancellationToken cancellationToken)
        {
            return _connection.FlushAsync(cancellationToken);
        }

        public override void Flush()
        {
            _connection.Flush();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }
    }
}
