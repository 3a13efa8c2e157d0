namespace FMB.Configurator.Converters.DeviceStatusConverters
{
    /// <summary>
    /// Whether the GNSS receiver has a position fix.
    /// </summary>
    public class FixStatusConverter : StatusConverterBase
    {
        protected override string ConvertValue(object value)
        {
            return State(value, "No fix", "Fix");
        }
    }
}
