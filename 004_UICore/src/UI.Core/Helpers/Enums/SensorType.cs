namespace UI.Core.Helpers.Enums
{
    /// <summary>
    /// Describes sensor type
    /// </summary>
    public enum SensorType
    {
        /// <summary>
        /// Describes LLS fuel sensor type
        /// </summary>
        LlsFuel = 0,

        /// <summary>
        /// Describes dallas temperature sensor type
        /// </summary>
        DallasTemperature
    }
}
