/*
 * Shows seconds as a TimeSpan in the constant "c" format.
 */
using System;
using System.Globalization;

namespace FMB.Configurator.Converters.DeviceStatusConverters
{
    /// <summary>
    /// A duration in seconds as [days.]hours:minutes:seconds.
    /// </summary>
    public class TimeConverter : StatusConverterBase
    {
        protected override string ConvertValue(object value)
        {
            // 90061 seconds gives "1.01:01:01"; under a day there is no day part, so 61 gives
            // "00:01:01".
            return TimeSpan.FromSeconds(System.Convert.ToDouble(value, CultureInfo.InvariantCulture)).ToString("c", CultureInfo.InvariantCulture);
        }
    }
}
