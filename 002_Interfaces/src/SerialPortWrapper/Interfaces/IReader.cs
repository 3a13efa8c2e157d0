/*
 * Declares asynchronous reads from a connection of type T, each returning a Maybe of a response.
 */
using System.Threading;
using System.Threading.Tasks;
using SerialPortWrapper.Response;
using Jalterex.Functional;

namespace SerialPortWrapper.Interfaces
{
    /// <summary>
    /// Contravariant T lets IReader&lt;Base&gt; stand where IReader&lt;Derived&gt; is expected.
    /// </summary>
    public interface IReader<in T> where T : class
    {
        Task<Maybe<ResponseBase>> ReadAsync(T connection, CancellationToken cancellationToken, byte[] expectedEnd);
        Task<Maybe<ResponseBase>> ReadAsync(T connection, byte[] protocolId, byte[] requestId, CancellationToken cancellationToken);
    }
}
