/*
 * Formats a latitude as its absolute degrees with six decimals plus a hemisphere letter;
 * LongitudeConverter reuses Coordinate with E and W.
 */
using System;
using System.Globalization;

namespace FMB.Configurator.Converters.DeviceStatusConverters
{
    /// <summary>
    /// A latitude in degrees, north or south.
    /// </summary>
    public class LatitudeConverter : StatusConverterBase
    {
        protected override string ConvertValue(object value)
        {
            return Coordinate(value, "N", "S");
        }

        public static string Coordinate(object value, string positive, string negative)
        {
            double degrees = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
            // -12.5 gives "12.500000° S"; 0 counts as positive, giving "0.000000° N".
            return Math.Abs(degrees).ToString("0.000000", CultureInfo.InvariantCulture) + "° " + (degrees < 0 ? negative : positive);
        }
    }
}
