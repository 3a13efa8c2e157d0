/*
 * Appends "/5" to the raw level, so 3 shows as "3/5".
 */
using System.Globalization;

namespace FMB.Configurator.Converters.DeviceStatusConverters
{
    /// <summary>
    /// The GSM signal level, 0 to 5.
    /// </summary>
    public class SignalLevelConverter : StatusConverterBase
    {
        protected override string ConvertValue(object value)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}/5", value);
        }
    }
}
