/*
 * Two contracts for one protocol step: one reports a FirmwareUpdateResult, the other a Result
 * carrying a value of type T.
 */
using System.Threading;
using System.Threading.Tasks;
using Jalterex.Firmware.Conventions;
using Jalterex.Functional;

namespace Jalterex.Firmware.Operations
{
    internal interface IOperation
    {
        Task<FirmwareUpdateResult> Execute(CancellationToken cancellationToken);
    }

    internal interface IOperation<T>
    {
        Task<Result<T>> Execute(CancellationToken cancellationToken);
    }
}
