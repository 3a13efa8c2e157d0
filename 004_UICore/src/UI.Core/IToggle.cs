/*
 * Interface with two asynchronous, cancellable calls that take an output id and return a Result.
 */
using System.Threading.Tasks;
using System.Threading;
using Jalterex.Functional;

namespace UI.Core
{
    public interface IToggle
    {
        Task<Result> ToggleOnDout(int id, CancellationToken cancellationToken);
        Task<Result> ToggleOffDout(int id, CancellationToken cancellationToken);
    }
}
