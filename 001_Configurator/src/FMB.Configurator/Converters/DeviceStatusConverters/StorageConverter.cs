using System.Globalization;
using FMB.Configurator.Converters.Helpers;

namespace FMB.Configurator.Converters.DeviceStatusConverters
{
    /// <summary>
    /// An amount of data in bytes in its highest unit.
    /// </summary>
    public class StorageConverter : StatusConverterBase
    {
        protected override string ConvertValue(object value)
        {
            return StorageSize.FromBytes(System.Convert.ToUInt64(value, CultureInfo.InvariantCulture)).GetHighestUnitValue();
        }
    }
}
