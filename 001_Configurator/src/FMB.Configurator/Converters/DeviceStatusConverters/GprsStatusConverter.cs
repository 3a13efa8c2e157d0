namespace FMB.Configurator.Converters.DeviceStatusConverters
{
    /// <summary>
    /// Whether the device has a GPRS (data) connection.
    /// </summary>
    public class GprsStatusConverter : StatusConverterBase
    {
        protected override string ConvertValue(object value)
        {
            return State(value, "Disconnected", "Connected");
        }
    }
}
