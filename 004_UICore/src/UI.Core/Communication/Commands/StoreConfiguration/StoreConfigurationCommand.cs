namespace UI.Core.Communication.Commands.StoreConfiguration
{
    /// <summary>
    /// cfg_store (format in TextCommand); the device answers &lt;STORE_RESULT&gt;:0 when the configuration is stored.
    /// </summary>
    public sealed class StoreConfigurationCommand : TextCommand
    {
        /// <summary>
        /// A reply of 1 means the device refused to store.
        /// </summary>
        public StoreConfigurationCommand() : base("cfg_store")
        {
        }
    }
}
