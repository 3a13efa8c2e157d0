/*
 * Inverse integer-to-visibility mapping: text that parses to an integer above zero collapses the
 * element, and any other value leaves it visible.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace FMB.Configurator.Converters
{
    public class Int32ToVisibilityInvertedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int numerValueOf;
            if (int.TryParse(value.ToString(), out numerValueOf))
            {
                if (numerValueOf > 0)
                {
                    return Visibility.Collapsed;
                }
            }
            // Zero, negative numbers and non-numeric text all land here, so "abc" shows the
            // element.
            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
