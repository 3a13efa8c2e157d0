// Stand-in for the maker's Jalterex.Functional library (see Result.cs).
using System;
using System.Threading.Tasks;
using log4net;

namespace Jalterex.Functional
{
    public static class MaybeExtensions
    {
        public static Result<T> ToResult<T>(this Maybe<T> maybe, string errorMessage)
        {
            return maybe.HasValue ? Result.Ok(maybe.Value) : Result.Fail<T>(errorMessage);
        }

        public static Result<T> ToResult<T>(this Maybe<T> maybe, string errorMessage, ILog log)
        {
            if (maybe.HasNoValue)
            {
                log?.Warn(errorMessage);
            }

            return maybe.ToResult(errorMessage);
        }

        public static Maybe<K> Map<T, K>(this Maybe<T> maybe, Func<T, K> func)
        {
            return maybe.HasValue ? func(maybe.Value) : default(Maybe<K>);
        }

        public static Maybe<K> SelectMaybe<T, K>(this T value, Func<T, Maybe<K>> func)
        {
            return value != null ? func(value) : default(Maybe<K>);
        }
    }

    public static class TaskMaybeExtensions
    {
        public static async Task<Result<T>> ToResult<T>(this Task<Maybe<T>> task, string errorMessage)
        {
            return (await task).ToResult(errorMessage);
        }

        public static async Task<Result<T>> ToResult<T>(this Task<Maybe<T>> task, string errorMessage, ILog log)
        {
            return (await task).ToResult(errorMessage, log);
        }
    }
}
