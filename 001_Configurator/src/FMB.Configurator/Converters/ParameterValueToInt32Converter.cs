using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using UI.Core.Helpers.Types;

namespace FMB.Configurator.Converters
{
    /// <summary>
    /// Shows a parameter's value (byte, ushort …) as the Int32 its collection items hold, so that a selector finds the
    /// item; a selected item's value goes back as the parameter's type.
    /// </summary>
    public class ParameterValueToInt32Converter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                return TypeConverter.Convert<int>(value);
            }
            catch (Exception exception) when (exception is FormatException || exception is InvalidCastException || exception is OverflowException)
            {
                return DependencyProperty.UnsetValue;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return TypeConverter.Convert(targetType, value);
        }
    }
}
