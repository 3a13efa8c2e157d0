/*
 * Numeric parameters whose value is held between a lower and an upper bound. The constructor
 * limits the spec's min and max to the range of the concrete type T. It then converts the bounds,
 * the increment and the default with TypeConverter, and clamps the default with the Coerce
 * override. Moving either bound raises that bound's change notification and reassigns Value, so
 * the current value goes through the inherited setter again under the new bound. The sealed
 * classes at the end only choose T and pass that type's own range.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UI.Core.Helpers.Types;

namespace UI.Core.Factory.DynamicProperties
{
    /// <summary>
    /// A number parameter: its value is kept between MinValue and MaxValue, which start from the spec's Min and Max
    /// (the type's range where the spec gives none) and follow the MinId/MaxId parameters (PropertyVault).
    /// </summary>
    public abstract class NumericDynamicProperty<T> : DynamicProperty<T> where T : struct, IComparable<T>
    {
        private T _minValue;
        private T _maxValue;

        /// <summary>
        /// typeMin and typeMax are the limits of T. Each sealed class below passes them, so the
        /// bounds can never be set wider than T itself can hold.
        /// </summary>
        protected NumericDynamicProperty(string defaultValue, double increment, double min, double max, T typeMin, T typeMax)
        {
            // A bound at or beyond the type's own limit takes that limit, so only an in-range
            // double reaches TypeConverter.Convert. For byte, min -10 gives 0 and max 300 gives
            // 255, while min 5 and max 100 stay 5 and 100.
            _minValue = min <= ToDouble(typeMin) ? typeMin : TypeConverter.Convert<T>(min);
            _maxValue = max >= ToDouble(typeMax) ? typeMax : TypeConverter.Convert<T>(max);
            Increment = TypeConverter.Convert<T>(increment);
            // This runs after both bounds are set because Coerce reads them. A null or empty
            // default becomes default(T), which is zero, and with min 5 it is raised to 5. A
            // default of 120 with max 100 becomes 100.
            DefaultValue = Coerce(string.IsNullOrEmpty(defaultValue) ? default(T) : TypeConverter.Convert<T>(defaultValue));
        }

        /// <summary>
        /// Converted once from the spec's double in the constructor and not clamped to the bounds.
        /// </summary>
        public T Increment { get; private set; }

        public T MinValue
        {
            get { return _minValue; }
            set { SetBound(ref _minValue, value, "MinValue"); }
        }

        public T MaxValue
        {
            get { return _maxValue; }
            set { SetBound(ref _maxValue, value, "MaxValue"); }
        }

        /// <summary>
        /// Raises the value to the minimum first, then caps it at the maximum. If MinValue is ever
        /// set above MaxValue, the maximum wins: with min 10, max 5 and value 7, the value becomes
        /// 10 and then 5.
        /// </summary>
        protected override T Coerce(T value)
        {
            if (Comparer<T>.Default.Compare(value, _minValue) < 0)
            {
                value = _minValue;
            }

            return Comparer<T>.Default.Compare(value, _maxValue) > 0 ? _maxValue : value;
        }

        /// <summary>
        /// An unchanged bound returns early, with no PropertyChanged and no reassignment. Otherwise
        /// the bound is stored before Value is reassigned, so Coerce already sees the new limit.
        /// </summary>
        private void SetBound(ref T bound, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(bound, value))
            {
                return;
            }

            bound = value;
            OnPropertyChanged(propertyName);
            // Assigns Value to itself to pass the current value through the inherited setter once
            // more. For example, with MaxValue lowered from 100 to 50, a value of 80 can then be
            // brought down to 50 by Coerce.
            Value = Value;
        }

        /// <summary>
        /// Uses the invariant culture. It serves only to compare the spec's double bounds with the
        /// limits of T in the constructor.
        /// </summary>
        private static double ToDouble(T value)
        {
            return Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Each sealed class only fixes T and its range. For Int16, a spec max of 40000 becomes 32767,
    /// and for UInt32 a spec min of -1 becomes 0.
    /// </summary>
    public sealed class ByteDynamicProperty : NumericDynamicProperty<byte>
    {
        public ByteDynamicProperty(string defaultValue, double increment, double min, double max)
            : base(defaultValue, increment, min, max, byte.MinValue, byte.MaxValue)
        {
        }
    }

    public sealed class Int16DynamicProperty : NumericDynamicProperty<short>
    {
        public Int16DynamicProperty(string defaultValue, double increment, double min, double max)
            : base(defaultValue, increment, min, max, short.MinValue, short.MaxValue)
        {
        }
    }

    public sealed class UInt16DynamicProperty : NumericDynamicProperty<ushort>
    {
        public UInt16DynamicProperty(string defaultValue, double increment, double min, double max)
            : base(defaultValue, increment, min, max, ushort.MinValue, ushort.MaxValue)
        {
        }
    }

    public sealed class Int32DynamicProperty : NumericDynamicProperty<int>
    {
        public Int32DynamicProperty(string defaultValue, double increment, double min, double max)
            : base(defaultValue, increment, min, max, int.MinValue, int.MaxValue)
        {
        }
    }

    public sealed class UInt32DynamicProperty : NumericDynamicProperty<uint>
    {
        public UInt32DynamicProperty(string defaultValue, double increment, double min, double max)
            : base(defaultValue, increment, min, max, uint.MinValue, uint.MaxValue)
        {
        }
    }

    public sealed class Int64DynamicProperty : NumericDynamicProperty<long>
    {
        public Int64DynamicProperty(string defaultValue, double increment, double min, double max)
            : base(defaultValue, increment, min, max, long.MinValue, long.MaxValue)
        {
        }
    }

    public sealed class UInt64DynamicProperty : NumericDynamicProperty<ulong>
    {
        public UInt64DynamicProperty(string defaultValue, double increment, double min, double max)
            : base(defaultValue, increment, min, max, ulong.MinValue, ulong.MaxValue)
        {
        }
    }

    public sealed class FloatDynamicProperty : NumericDynamicProperty<float>
    {
        public FloatDynamicProperty(string defaultValue, double increment, double min, double max)
            : base(defaultValue, increment, min, max, float.MinValue, float.MaxValue)
        {
        }
    }

    public sealed class DoubleDynamicProperty : NumericDynamicProperty<double>
    {
        public DoubleDynamicProperty(string defaultValue, double increment, double min, double max)
            : base(defaultValue, increment, min, max, double.MinValue, double.MaxValue)
        {
        }
    }
}
