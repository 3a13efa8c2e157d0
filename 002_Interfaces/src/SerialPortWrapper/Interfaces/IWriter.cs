/*
 * Declares an asynchronous write of a command to a connection, returning a Result.
 */
using System.Threading;
using System.Threading.Tasks;
using Jalterex.Functional;

namespace SerialPortWrapper.Interfaces
{
    public interface IWriter<in T> where T : class
    {
        Task<Result> WriteAsync(T connection, ICommand command, CancellationToken cancellationToken);
    }
}
