using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using FMB.Configurator.DeviceInternalStatuses;

namespace FMB.Configurator.Converters.DeviceStatusConverters.MultiValue
{
    /// <summary>
    /// Turns several statuses (<see cref="InternalStatus"/>, in the order the converter names them) into one new status of its own
    /// name, in the first one's group, whose value is the text shown; hidden while a status it needs has not been reported
    /// (or has a value of another kind).
    /// </summary>
    public abstract class StatusMultiValueConverterBase : IMultiValueConverter
    {
        protected abstract string Name { get; }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            InternalStatus[] statuses = values.Select(value => value as InternalStatus).ToArray();
            InternalStatus first = statuses.FirstOrDefault();
            var group = first == null ? default(InternalStatusGroup) : first.Group;
            string text;
            try
            {
                text = ConvertValues(statuses.Select(status => status?.Value).ToArray());
            }
            catch (Exception exception) when (exception is FormatException || exception is InvalidCastException || exception is OverflowException)
            {
                // values of another kind than the statuses have: nothing to show
                text = null;
            }
            return text == null ? new InternalStatus(Name, group) : new InternalStatus(Name, text, group);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The text shown for the raw values, or null when one it needs is missing.
        /// </summary>
        protected abstract string ConvertValues(object[] values);

        protected static ulong Sum(object[] values)
        {
            return values.Aggregate(0ul, (sum, value) => sum + System.Convert.ToUInt64(value, CultureInfo.InvariantCulture));
        }
    }
}
