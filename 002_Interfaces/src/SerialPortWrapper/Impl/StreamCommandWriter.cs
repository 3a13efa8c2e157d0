/*
 * Turns every outcome into a Result instead of throwing. A null connection or null command bytes
 * fail at once, a cancelled wait for the gate fails as cancelled, and any exception from writing
 * or flushing becomes a failure that carries its message.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Jalterex.Functional;
using SerialPortWrapper.Interfaces;

namespace SerialPortWrapper.Impl
{
    // Writes a command's bytes to a link's stream, one command at a time.
    public class StreamCommandWriter : IWriter<Stream>
    {
        /// <summary>
        /// One permit: a second WriteAsync waits here until the first has written and flushed, so
        /// the bytes of two commands never interleave.
        /// </summary>
        private readonly SemaphoreSlim _gate = new SemaphoreSlim(1, 1);

        public async Task<Result> WriteAsync(Stream connection, ICommand command, CancellationToken cancellationToken)
        {
            if (connection == null)
            {
                return Result.Fail("The link is not open");
            }

            var bytes = command?.Bytes;
            if (bytes == null)
            {
                return Result.Fail("Nothing to write");
            }

            try
            {
                await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                return Result.Fail("Write cancelled");
            }

            try
            {
                await connection.WriteAsync(bytes, 0, bytes.Length, cancellationToken).ConfigureAwait(false);
                // Flushes while still holding the gate, so this command is pushed out before the
                // next one can start.
                await connection.FlushAsync(cancellationToken).ConfigureAwait(false);
                return Result.Ok();
            }
            catch (Exception ex)
            {
                return Result.Fail($"Failed to write to the link: {ex.Message}");
            }
            finally
            {
                // Released in finally, so a failed or cancelled write still frees the gate. This
                // point is reached only after the wait has succeeded.
                _gate.Release();
            }
        }
    }
}
