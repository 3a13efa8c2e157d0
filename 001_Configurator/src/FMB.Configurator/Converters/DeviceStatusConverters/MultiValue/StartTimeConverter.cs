/*
 * Derives the device start time from two statuses, its RTC time and its uptime in seconds; the
 * status stays hidden until both are reported.
 */
using System.Globalization;

namespace FMB.Configurator.Converters.DeviceStatusConverters.MultiValue
{
    /// <summary>
    /// When the device started: its clock (RTC time) less its uptime.
    /// </summary>
    public class StartTimeConverter : StatusMultiValueConverterBase
    {
        protected override string Name
        {
            get { return "status.start_time"; }
        }

        protected override string ConvertValues(object[] values)
        {
            if (values[0] == null || values[1] == null)
            {
                return null;
            }
            // For example, RTC 1000000 and uptime 3600 give 996400 seconds after Epoch, which is
            // then formatted as UTC.
            double started = System.Convert.ToDouble(values[0], CultureInfo.InvariantCulture) - System.Convert.ToDouble(values[1], CultureInfo.InvariantCulture);
            return RtcTimeConverter.Format(RtcTimeConverter.Epoch.AddSeconds(started));
        }
    }
}
