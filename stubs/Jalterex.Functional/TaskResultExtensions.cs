// Stand-in for the maker's Jalterex.Functional library (see Result.cs).
using System;
using System.Threading.Tasks;

namespace Jalterex.Functional
{
    public static class TaskResultExtensions
    {
        public static async Task<Result> OnSuccess(this Task<Result> task, Func<Task<Result>> func)
        {
            Result result = await task;
            return result.IsSuccess ? await func() : result;
        }

        public static async Task<Result<K>> OnSuccess<K>(this Task<Result> task, Func<Task<Result<K>>> func)
        {
            Result result = await task;
            return result.IsSuccess ? await func() : Result.Fail<K>(result.Error);
        }

        public static async Task<Result> OnSuccess(this Task<Result> task, Func<Task> func)
        {
            Result result = await task;
            if (result.IsSuccess)
            {
                await func();
            }

            return result;
        }

        public static async Task<Result> OnSuccess(this Task<Result> task, Action action)
        {
            Result result = await task;
            if (result.IsSuccess)
            {
                action();
            }

            return result;
        }

        public static async Task<Result> OnFailure(this Task<Result> task, Action<Result> action)
        {
            Result result = await task;
            if (result.IsFailure)
            {
                action(result);
            }

            return result;
        }

        public static async Task<Result> OnBoth(this Task<Result> task, Func<Result, Task<Result>> func)
        {
            return await func(await task);
        }

        public static async Task<T> OnBoth<T>(this Task<T> task, Func<T, Task> func)
        {
            T value = await task;
            await func(value);
            return value;
        }

        public static async Task<K> Conditional<T, K>(this Task<T> task, Func<T, bool> predicate, Func<T, Task<K>> ifTrue, Func<T, Task<K>> ifFalse)
        {
            T value = await task;
            return predicate(value) ? await ifTrue(value) : await ifFalse(value);
        }

        public static async Task<Result<K>> OnSuccess<T, K>(this Task<Result<T>> task, Func<T, K> func)
        {
            return (await task).OnSuccess(func);
        }

        public static async Task<Result<K>> OnSuccess<T, K>(this Task<Result<T>> task, Func<T, Result<K>> func)
        {
            return (await task).OnSuccess(func);
        }

        public static async Task<Maybe<K>> OnSuccess<T, K>(this Task<Result<T>> task, Func<T, Maybe<K>> func)
        {
            return (await task).OnSuccess(func);
        }

        public static async Task<Result<K>> OnSuccess<T, K>(this Task<Result<T>> task, Func<T, Task<Result<K>>> func)
        {
            Result<T> result = await task;
            return result.IsSuccess ? await func(result.Value) : Result.Fail<K>(result.Error);
        }

        public static async Task<Result> OnSuccess<T>(this Task<Result<T>> task, Func<T, Task<Result>> func)
        {
            return await (await task).OnSuccess(func);
        }

        public static async Task<Result<T>> OnSuccess<T>(this Task<Result<T>> task, Action<T> action)
        {
            return (await task).OnSuccess(action);
        }

        public static async Task<Result<T>> Ensure<T>(this Task<Result<T>> task, Func<T, bool> predicate, string errorMessage)
        {
            return (await task).Ensure(predicate, errorMessage);
        }

        public static async Task<Result<T>> OnFailure<T>(this Task<Result<T>> task, Action action)
        {
            Result<T> result = await task;
            if (result.IsFailure)
            {
                action();
            }

            return result;
        }
    }
}
