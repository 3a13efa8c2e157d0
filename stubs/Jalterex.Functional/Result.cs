// Stand-in for the maker's Jalterex.Functional library (Result / Result<T> / Maybe<T> and extensions),
// which no package registry serves. Written from its callers: only the members they use.
using System;

namespace Jalterex.Functional
{
    public struct Result
    {
        private readonly bool _isSuccess;
        private readonly string _error;

        private Result(bool isSuccess, string error)
        {
            _isSuccess = isSuccess;
            _error = error;
        }

        public bool IsSuccess => _isSuccess;

        public bool IsFailure => !_isSuccess;

        public string Error => _isSuccess ? null : _error ?? string.Empty;

        public static Result Ok()
        {
            return new Result(true, null);
        }

        public static Result Fail(string error)
        {
            return new Result(false, error);
        }

        public static Result<T> Ok<T>(T value)
        {
            return new Result<T>(true, value, null);
        }

        public static Result<T> Fail<T>(string error)
        {
            return new Result<T>(false, default(T), error);
        }

        public override string ToString()
        {
            return _isSuccess ? "Success" : "Failure: " + Error;
        }
    }

    public struct Result<T>
    {
        private readonly bool _isSuccess;
        private readonly T _value;
        private readonly string _error;

        internal Result(bool isSuccess, T value, string error)
        {
            _isSuccess = isSuccess;
            _value = value;
            _error = error;
        }

        public bool IsSuccess => _isSuccess;

        public bool IsFailure => !_isSuccess;

        public string Error => _isSuccess ? null : _error ?? string.Empty;

        public T Value
        {
            get
            {
                if (!_isSuccess)
                {
                    throw new InvalidOperationException("A failed result has no value: " + Error);
                }

                return _value;
            }
        }

        public static implicit operator Result(Result<T> result)
        {
            return result._isSuccess ? Result.Ok() : Result.Fail(result.Error);
        }

        public static implicit operator Result<T>(T value)
        {
            return Result.Ok(value);
        }

        public override string ToString()
        {
            return _isSuccess ? "Success: " + _value : "Failure: " + Error;
        }
    }
}
