/*
 * Turns a bound list into combo box entries that start with a blank entry. Each element's Id and
 * Value properties are read by reflection, so any element type with those two properties works. If
 * the value is not an IList, an empty collection comes back with no blank entry. ConvertBack
 * passes the value through unchanged.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Data;
using UI.Core.Factory.DynamicProperties;

namespace UI.Core.Converters
{
    /// <summary>
    /// Converts a list of items with Id and Value properties into combo box items.
    /// </summary>
    public sealed class ComboBoxItemsSourceConverter : IValueConverter
    {
        /// <summary>
        /// Key = item value text
        /// Value = index, 0 for the leading empty item
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var items = new ObservableCollection<SelectableDynamicPropertyBase<int>>();

            var communicationDrivers = value as IList;

            if (communicationDrivers == null)
            {
                return items;
            }

            int index = 0;

            items.Add(new SelectableDynamicPropertyBase<int>(string.Empty) { Key = "", Value = index });

            foreach (var communicationDriver in communicationDrivers)
            {
                // The index is incremented before the null and empty checks, so each entry's Value
                // stays the element's 1-based position in the source list. For example, the list
                // [Value "x", null, Value "y"] gives ("",0), ("x",1), ("y",3).
                index++;
                if (communicationDriver != null)
                {
                    string key = communicationDriver.GetType().GetProperty("Id").GetValue(communicationDriver, null)?.ToString();
                    string val = communicationDriver.GetType().GetProperty("Value").GetValue(communicationDriver, null)?.ToString();

                    // An element is dropped when either property is empty. Its position is still
                    // counted, leaving a gap in the numbers.
                    if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(val))
                    {
                        items.Add(new SelectableDynamicPropertyBase<int>(val) { Key = val, Value = index });
                    }
                }
            }

            return items;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
