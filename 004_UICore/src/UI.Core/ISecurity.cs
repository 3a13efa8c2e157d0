using System.Threading.Tasks;
using System.Threading;
using Jalterex.Functional;
using UI.Core.Communication;

namespace UI.Core
{
    /// <summary>
    /// Shares these signatures with IDeviceInfo.
    /// </summary>
    public interface ISecurity
    {
        Task<Result<KeywordInfo>> SetKeyword(string keyword, string keywordRepeat, CancellationToken cancellationToken);
        Task<Result<KeywordInfo>> ChangeKeyword(string oldKeyword, string newKeyword, CancellationToken cancellationToken);
    }
}
