using Jalterex.WPF.Base;

namespace FMB.Configurator.Command
{
    /// <summary>
    /// Which groups of the command bar are offered: the device commands (online) and the file commands (online and offline).
    /// </summary>
    public sealed class CommandModel : Model
    {
        private bool _showDeviceCommands;
        private bool _showFileCommands;

        /// <summary>
        /// Set by CommandViewModel from the device's ConfigurationType. Both stay false while it is
        /// NotSet.
        /// </summary>
        public bool ShowDeviceCommands
        {
            get { return _showDeviceCommands; }
            set { SetProperty(ref _showDeviceCommands, value); }
        }

        public bool ShowFileCommands
        {
            get { return _showFileCommands; }
            set { SetProperty(ref _showFileCommands, value); }
        }
    }
}
