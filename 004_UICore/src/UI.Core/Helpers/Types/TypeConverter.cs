using System;
using System.Globalization;

namespace UI.Core.Helpers.Types
{
    /// <summary>
    /// Converts parameter values between the forms they travel in (device and file text, boxed numbers) and the types
    /// the dynamic properties and controls hold. Text is read and written in the invariant culture.
    /// </summary>
    public static class TypeConverter
    {
        public static T Convert<T>(object value)
        {
            return (T)Convert(typeof(T), value);
        }

        public static object Convert(Type type, object value)
        {
            if (value == null || type.IsInstanceOfType(value))
            {
                // Null becomes the default for value types (0, false) and stays null for reference
                // types.
                return value == null && type.IsValueType ? Activator.CreateInstance(type) : value;
            }

            if (type == typeof(string))
            {
                var formattable = value as IFormattable;
                // Invariant culture, so 1.5 becomes "1.5" in every locale.
                return formattable != null ? formattable.ToString(null, CultureInfo.InvariantCulture) : value.ToString();
            }

            var text = value as string;
            // Blank or whitespace text gives the type's default instead of a parse error.
            if (text != null && text.Trim().Length == 0)
            {
                return Activator.CreateInstance(type);
            }

            // " 12 " becomes 12. Unparsable text throws from ChangeType.
            return System.Convert.ChangeType(text != null ? text.Trim() : value, type, CultureInfo.InvariantCulture);
        }
    }
}
