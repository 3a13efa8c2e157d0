/*
 * Maps GNSS module states 0, 1 and 2 to Off, On and Sleep; any other number is shown as the number
 * itself.
 */
namespace FMB.Configurator.Converters.DeviceStatusConverters
{
    /// <summary>
    /// The GNSS module's state.
    /// </summary>
    public class ModuleStatusConverter : StatusConverterBase
    {
        protected override string ConvertValue(object value)
        {
            return State(value, "Off", "On", "Sleep");
        }
    }
}
