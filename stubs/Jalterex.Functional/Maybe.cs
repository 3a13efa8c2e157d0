// Stand-in for the maker's Jalterex.Functional library (see Result.cs).
using System;

namespace Jalterex.Functional
{
    public struct Maybe<T>
    {
        private readonly T _value;
        private readonly bool _hasValue;

        private Maybe(T value)
        {
            _value = value;
            _hasValue = value != null;
        }

        public bool HasValue => _hasValue;

        public bool HasNoValue => !_hasValue;

        public T Value
        {
            get
            {
                if (!_hasValue)
                {
                    throw new InvalidOperationException("Maybe has no value.");
                }

                return _value;
            }
        }

        public static implicit operator Maybe<T>(T value)
        {
            return new Maybe<T>(value);
        }

        public override string ToString()
        {
            return _hasValue ? _value.ToString() : "No value";
        }
    }
}
