/*
 * Maps a bound value to Visible or Collapsed. A positive integer or the text "true" shows the
 * element, and anything else, including null, hides it.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace FMB.Configurator.Converters
{
    public class Int32ToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return Visibility.Collapsed;
            int numerValueOf;
            // The integer parse runs first, so "0" and "-1" collapse without reaching the boolean
            // check. Only text that is not an integer, such as "True", falls through to it.
            if (int.TryParse(value.ToString(), out numerValueOf))
            {
                if (numerValueOf > 0)
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }

            bool boolValue;
            if (bool.TryParse(value.ToString(), out boolValue))
            {
                return boolValue ? Visibility.Visible : Visibility.Collapsed;
            }

            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
