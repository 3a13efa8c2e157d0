using System.Globalization;

namespace FMB.Configurator.Converters.DeviceStatusConverters.MultiValue
{
    /// <summary>
    /// The battery: its charge level in percent, and whether it is charging when the device says.
    /// </summary>
    public class BatteryChargeStatusConverter : StatusMultiValueConverterBase
    {
        protected override string Name
        {
            get { return "status.battery"; }
        }

        protected override string ConvertValues(object[] values)
        {
            if (values[0] == null)
            {
                return null;
            }
            string level = string.Format(CultureInfo.InvariantCulture, "{0} %", values[0]);
            if (values[1] == null)
            {
                return level;
            }
            return level + (System.Convert.ToInt32(values[1], CultureInfo.InvariantCulture) == 0 ? " (not charging)" : " (charging)");
        }
    }
}
