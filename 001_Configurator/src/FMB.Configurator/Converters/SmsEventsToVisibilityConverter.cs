/*
 * Shows an element whenever the bound value is non-null and its text is non-empty, whatever that
 * text says, so even "0" shows it.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace FMB.Configurator.Converters
{
    public class SmsEventsToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null && !string.IsNullOrEmpty(value.ToString()))
                return Visibility.Visible;
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
