using System;
using System.Globalization;
using System.Windows.Data;
using FMB.Configurator.DeviceInternalStatuses;

namespace FMB.Configurator.Converters.DeviceStatusConverters
{
    /// <summary>
    /// Turns a status (<see cref="InternalStatus"/>) into a new one with the same name and group whose value is the text shown;
    /// a status the device has not reported stays hidden.
    /// </summary>
    public abstract class StatusConverterBase : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var status = value as InternalStatus;
            if (status == null)
            {
                return null;
            }
            if (status.Value == null)
            {
                return new InternalStatus(status.Name, status.Group);
            }
            string text;
            try
            {
                text = ConvertValue(status.Value);
            }
            catch (Exception exception) when (exception is FormatException || exception is InvalidCastException || exception is OverflowException)
            {
                // a value of another kind than the status has: shown as it came
                text = System.Convert.ToString(status.Value, CultureInfo.InvariantCulture);
            }
            return new InternalStatus(status.Name, text, status.Group);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        protected abstract string ConvertValue(object value);

        /// <summary>
        /// The text of a state number, or the number itself when it names no known state.
        /// </summary>
        protected static string State(object value, params string[] states)
        {
            long number = System.Convert.ToInt64(value, CultureInfo.InvariantCulture);
            return number >= 0 && number < states.Length ? states[number] : number.ToString(CultureInfo.InvariantCulture);
        }
    }
}
