using System.Globalization;
using System.Linq;

namespace FMB.Configurator.Converters.DeviceStatusConverters.MultiValue
{
    /// <summary>
    /// The sum of counters (the SMS received and sent).
    /// </summary>
    public class TotalUIntConverter : StatusMultiValueConverterBase
    {
        protected override string Name
        {
            get { return "status.total"; }
        }

        protected override string ConvertValues(object[] values)
        {
            return values.Contains(null) ? null : Sum(values).ToString(CultureInfo.InvariantCulture);
        }
    }
}
