// Stand-in for the maker's Jalterex.Functional library (see Result.cs).
using System;
using System.Threading.Tasks;

namespace Jalterex.Functional
{
    public static class ResultExtensions
    {
        public static Result<K> OnSuccess<T, K>(this Result<T> result, Func<T, K> func)
        {
            return result.IsSuccess ? Result.Ok(func(result.Value)) : Result.Fail<K>(result.Error);
        }

        public static Result<K> OnSuccess<T, K>(this Result<T> result, Func<T, Result<K>> func)
        {
            return result.IsSuccess ? func(result.Value) : Result.Fail<K>(result.Error);
        }

        public static Maybe<K> OnSuccess<T, K>(this Result<T> result, Func<T, Maybe<K>> func)
        {
            return result.IsSuccess ? func(result.Value) : default(Maybe<K>);
        }

        public static Result OnSuccess<T>(this Result<T> result, Func<Result> func)
        {
            return result.IsSuccess ? func() : Result.Fail(result.Error);
        }

        public static Result<T> OnSuccess<T>(this Result<T> result, Action<T> action)
        {
            if (result.IsSuccess)
            {
                action(result.Value);
            }

            return result;
        }

        public static async Task<Result> OnSuccess<T>(this Result<T> result, Func<T, Task<Result>> func)
        {
            return result.IsSuccess ? await func(result.Value) : Result.Fail(result.Error);
        }

        public static async Task<Result<T>> OnSuccess<T>(this Result<T> result, Func<T, Task> func)
        {
            if (result.IsSuccess)
            {
                await func(result.Value);
            }

            return result;
        }

        public static Result<T> Ensure<T>(this Result<T> result, Func<T, bool> predicate, string errorMessage)
        {
            if (result.IsFailure || predicate(result.Value))
            {
                return result;
            }

            return Result.Fail<T>(errorMessage);
        }

        public static Result<T> Ensure<T>(this Result<T> result, Func<T, bool> predicate, string errorMessage, Action onFailure)
        {
            if (result.IsFailure || predicate(result.Value))
            {
                return result;
            }

            onFailure();
            return Result.Fail<T>(errorMessage);
        }

        public static K Match<T, K>(this Result<T> result, Func<T, K> onSuccess, Func<string, K> onFailure)
        {
            return result.IsSuccess ? onSuccess(result.Value) : onFailure(result.Error);
        }

        public static Maybe<T> ToMaybe<T>(this Result<T> result)
        {
            return result.IsSuccess ? result.Value : default(Maybe<T>);
        }

        public static Result<T> AsResult<T>(this T value, string errorMessage)
        {
            return value != null ? Result.Ok(value) : Result.Fail<T>(errorMessage);
        }
    }
}
