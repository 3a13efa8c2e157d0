using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;
using Jalterex.Functional;
using SerialPortWrapper.Response;

namespace UI.Core
{
    public interface IInternalStatus
    {
        Task<Result<List<ResponseValue>>> OnGetIoStatus(CancellationToken cancellationToken);
        Task<Result<List<ResponseValue>>> OnGetObdStatus(CancellationToken cancellationToken);
        Task<Result<List<ResponseValue>>> OnGetLvcanStatus(CancellationToken cancellationToken);
    }
}
