using System;
using System.Collections.Generic;
using System.Reflection;
using log4net;
using UI.Core.Helpers.Types;

namespace UI.Core.Factory.DynamicProperties
{
    /// <summary>
    /// A dynamic property whose value has the type <typeparamref name="T"/>; incoming values (device and file text,
    /// other numbers) are converted to it, and a value that cannot be converted is left out.
    /// </summary>
    public abstract class DynamicProperty<T> : DynamicPropertyBase
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private T _value;
        private T _committedValue;

        public T Value
        {
            get { return _value; }
            set
            {
                value = Coerce(value);
                if (EqualityComparer<T>.Default.Equals(_value, value))
                {
                    return;
                }

                _value = value;
                OnValueChanged();
            }
        }

        public T DefaultValue { get; set; }

        public override bool WasModified
        {
            get { return !EqualityComparer<T>.Default.Equals(_value, _committedValue); }
        }

        public override object GetValue()
        {
            return _value;
        }

        public override void UpdateValue(object value)
        {
            try
            {
                Value = TypeConverter.Convert<T>(value);
            }
            catch (Exception exception) when (exception is FormatException || exception is InvalidCastException || exception is OverflowException)
            {
                Log.WarnFormat("Parameter {0}: value '{1}' is not a {2}", Id, value, typeof(T).Name);
            }
        }

        public override void ResetToDefault()
        {
            Value = DefaultValue;
        }

        public override void ResetToDefault(object defaultValue)
        {
            DefaultValue = TypeConverter.Convert<T>(defaultValue);
            ResetToDefault();
        }

        public override void Commit()
        {
            _committedValue = _value;
            OnPropertyChanged("WasModified");
        }

        /// <summary>
        /// The value that is kept when <paramref name="value"/> is set.
        /// </summary>
        protected virtual T Coerce(T value)
        {
            return value;
        }
    }
}
