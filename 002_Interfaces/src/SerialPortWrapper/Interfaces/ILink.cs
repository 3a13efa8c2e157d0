/*
 * This is the contract for device links: open or close a port, mark the open link connected, then
 * write commands and read responses over its stream. LinkBase implements it for serial and
 * Bluetooth links.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Jalterex.Functional;
using SerialPortWrapper.Response;

namespace SerialPortWrapper.Interfaces
{
    public interface ILink
    {
        /// <summary>
        /// In LinkBase, Connected is true only while LinkCreated is also true.
        /// </summary>
        bool Connected { get; }

        bool LinkCreated { get; }

        Stream Stream { get; }

        Task<Result> OpenConnection(string port, CancellationToken cancellationToken);

        Task<Result> CloseConnection();

        Task<Result> ConnectAsync(CancellationToken cancellationToken);

        Result Disconnect();

        Task<Result> WriteAsync(ICommand command, CancellationToken cancellationToken = default);

        Task<Result> WriteAsync(byte[] bytes, CancellationToken cancellationToken = default);

        Task<Maybe<ResponseBase>> ReadAsync(CancellationToken cancellationToken, params byte[] expectedEnd);

        Task<Maybe<ResponseBase>> ReadAsync(byte[] protocolId, byte[] requestId, CancellationToken cancellationToken);
    }
}
