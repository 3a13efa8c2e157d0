/*
 * Turns a Maybe into an awaited Result. A missing value becomes a failed Result carrying
 * errorMessage, and a present value becomes an Ok Result.
 */
using System.Threading.Tasks;
using Jalterex.Functional;

namespace UI.Core.Communication.ConnectionManagers
{
    public static class ResultExt
    {
        public static async Task<Result<T>> ToTaskResult<T>(this Maybe<T> maybe, string errorMessage)
            where T : class
        {
            if (maybe.HasNoValue)
                return await TaskEx.FromResult(Result.Fail<T>(errorMessage));

            return await TaskEx.FromResult(Result.Ok(maybe.Value));
        }
    }
}
