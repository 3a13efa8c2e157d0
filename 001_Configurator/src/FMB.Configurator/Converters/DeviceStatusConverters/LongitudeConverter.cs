namespace FMB.Configurator.Converters.DeviceStatusConverters
{
    /// <summary>
    /// A longitude in degrees, east or west.
    /// </summary>
    public class LongitudeConverter : StatusConverterBase
    {
        protected override string ConvertValue(object value)
        {
            return LatitudeConverter.Coordinate(value, "E", "W");
        }
    }
}
