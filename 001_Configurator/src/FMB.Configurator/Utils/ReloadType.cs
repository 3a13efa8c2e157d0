namespace FMB.Configurator.Utils
{
    /// <summary>
    /// What is loaded when a configuration opens (SettingsModel.LoadDefaultConfigurationState).
    /// </summary>
    public enum ReloadType
    {
        /// <summary>
        /// The device's parameters, when online.
        /// </summary>
        Device = 0,

        /// <summary>
        /// The configuration file SettingsHelper.GetReloadFileName names.
        /// </summary>
        File = 1,

        /// <summary>
        /// Nothing: the spec's defaults stay.
        /// </summary>
        None = 2
    }
}
