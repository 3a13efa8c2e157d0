using System;
using System.Globalization;
using System.Linq;

namespace FMB.Configurator.Converters.DeviceStatusConverters
{
    /// <summary>
    /// The LV-CAN adapter's software version: a name as it is, a number as its bytes joined by dots (0x0102 is 1.2).
    /// </summary>
    public class LvCanSwVersionConverter : StatusConverterBase
    {
        protected override string ConvertValue(object value)
        {
            if (value is string text)
            {
                return text;
            }
            ulong number = System.Convert.ToUInt64(value, CultureInfo.InvariantCulture);
            byte[] bytes = BitConverter.GetBytes(number).Reverse().SkipWhile(x => x == 0).DefaultIfEmpty().ToArray();
            return string.Join(".", bytes.Select(x => x.ToString(CultureInfo.InvariantCulture)));
        }
    }
}
