/*
 * Disconnecting ends the current session. Only an online session has a link to close through
 * CommandExecutor; in either case CurrentDevice is reset to no configuration type.
 */
using System.Threading;
using System.Threading.Tasks;
using Jalterex.WPF.Base;
using UI.Core;
using UI.Core.Conventions;
using UI.Core.Device;

namespace FMB.Configurator.ConnectedDeviceStatus
{
    /// <summary>
    /// The status bar: the device or configuration in use, and leaving it (disconnecting a device).
    /// </summary>
    public class ConnectedDeviceStatusViewModel : ViewModel
    {
        private readonly CommandExecutor _commandExecutor = ResourceLocator.Find<CommandExecutor>(nameof(CommandExecutor));

        public CurrentDevice CurrentDevice { get; } = ResourceLocator.Find<CurrentDevice>(nameof(CurrentDevice));

        public AsyncCommand DisconnectAsyncCommand { get; private set; }

        public override void RunTimeConstructor()
        {
            DisconnectAsyncCommand = new AsyncCommand(OnDisconnectAsyncCommand);
        }

        private async Task OnDisconnectAsyncCommand(CancellationToken cancellationToken)
        {
            // An offline configuration has no link, so it skips the disconnect.
            if (CurrentDevice.ConfigurationType == ConfigurationType.Online)
            {
                await _commandExecutor.OnDisconnectAsyncCommand(cancellationToken);
            }
            // The type is reset whatever the disconnect returns.
            CurrentDevice.SetConfigurationTypeNotSet();
        }
    }
}
