namespace FMB.Configurator.Converters.DeviceStatusConverters
{
    /// <summary>
    /// The GSM modem's state.
    /// </summary>
    public class ModemStatusConverter : StatusConverterBase
    {
        protected override string ConvertValue(object value)
        {
            return State(value, "Off", "On");
        }
    }
}
