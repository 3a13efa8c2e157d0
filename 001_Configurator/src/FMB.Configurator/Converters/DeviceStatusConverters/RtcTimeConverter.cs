using System;
using System.Globalization;

namespace FMB.Configurator.Converters.DeviceStatusConverters
{
    /// <summary>
    /// A time of the device's clock (seconds since 1970-01-01 UTC) as a date and time; 0 (never) as "-".
    /// </summary>
    public class RtcTimeConverter : StatusConverterBase
    {
        public static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        protected override string ConvertValue(object value)
        {
            double seconds = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
            return seconds <= 0 ? "-" : Format(Epoch.AddSeconds(seconds));
        }

        public static string Format(DateTime utcTime)
        {
            return utcTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + " UTC";
        }
    }
}
