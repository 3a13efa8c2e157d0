/*
 * Shows the first value, the GPS satellite count, as invariant text; the status stays hidden while
 * it is missing.
 */
using System.Globalization;

namespace FMB.Configurator.Converters.DeviceStatusConverters.MultiValue
{
    /// <summary>
    /// The GPS satellites in view.
    /// </summary>
    public class TotalGpsConverter : StatusMultiValueConverterBase
    {
        protected override string Name
        {
            get { return "status.total_gps"; }
        }

        protected override string ConvertValues(object[] values)
        {
            // Only values[0] is read; any further bound values do not affect the text.
            return values[0] == null ? null : System.Convert.ToString(values[0], CultureInfo.InvariantCulture);
        }
    }
}
