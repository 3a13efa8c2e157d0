using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using UI.Core.Helpers.Types;

namespace UI.Core.Converters
{
    /// <summary>
    /// Shows a control while the parameter it depends on has one of the values listed in the converter parameter
    /// (separated by ',', ';', '|' or spaces). Messenger pushes the parameter's value to the control's Visibility
    /// (a OneWayToSource binding), so the work is done in ConvertBack.
    /// </summary>
    public class ControlVisibilityConverter : IValueConverter
    {
        private static readonly char[] Separators = { ',', ';', '|', ' ' };

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return IsListed(value, parameter) == ShowListed ? Visibility.Visible : Visibility.Collapsed;
        }

        protected virtual bool ShowListed
        {
            get { return true; }
        }

        private static bool IsListed(object value, object parameter)
        {
            string text = value == null ? null : TypeConverter.Convert<string>(value).Trim();
            return text != null && (parameter as string ?? string.Empty)
                .Split(Separators, StringSplitOptions.RemoveEmptyEntries)
                .Any(listed => string.Equals(listed.Trim(), text, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>
    /// Hides a control while the parameter it depends on has one of the listed values.
    /// </summary>
    public sealed class ControlInvisibilityConverter : ControlVisibilityConverter
    {
        protected override bool ShowListed
        {
            get { return false; }
        }
    }
}
