/*
 * One-way converter that returns Visible for Help, Info, Settings and Language, and Collapsed for
 * null or any other FloatingComponentType.
 */
using System;
using System.Globalization;
using System.Windows;
using Data = System.Windows.Data;

namespace FMB.Configurator.FloatingComponents.Converters
{
    public class FloatingComponentTypeToVisibilityConverter : Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null binding value means no component is chosen, so the result is Collapsed.
            if (value == null) return Visibility.Collapsed;

            // Any non-null value must be a boxed FloatingComponentType, or this cast throws.
            var componentType = (Events.FloatingComponentType)value;

            switch (componentType)
            {
                case Events.FloatingComponentType.Help:
                case Events.FloatingComponentType.Info:
                case Events.FloatingComponentType.Settings:
                case Events.FloatingComponentType.Language:
                    return Visibility.Visible;

                default:
                    return Visibility.Collapsed;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converting back is not supported, so use this converter only in one-way bindings.
            throw new NotImplementedException();
        }
    }
}
