using System.Linq;
using FMB.Configurator.Converters.Helpers;

namespace FMB.Configurator.Converters.DeviceStatusConverters.MultiValue
{
    /// <summary>
    /// The data sent and received, in bytes, together in their highest unit.
    /// </summary>
    public class TotalTrafficConverter : StatusMultiValueConverterBase
    {
        protected override string Name
        {
            get { return "status.total_traffic"; }
        }

        protected override string ConvertValues(object[] values)
        {
            return values.Contains(null) ? null : StorageSize.FromBytes(Sum(values)).GetHighestUnitValue();
        }
    }
}
