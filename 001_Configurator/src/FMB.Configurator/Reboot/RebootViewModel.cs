using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Jalterex.Functional;
using Jalterex.WPF.Base;
using log4net;
using UI.Core;
using UI.Core.Communication.Events;

namespace FMB.Configurator.Reboot
{
    /// <summary>
    /// The page shown while the device reboots: it sends the reboot (IConnectionManager.Reboot), waits for the device to
    /// come back and reconnects, raising <see cref="OnReboot"/> with Starting, then Completed or FailedToConnect.
    /// </summary>
    public class RebootViewModel : ViewModel
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly CommandExecutor _commandExecutor = ResourceLocator.Find<CommandExecutor>(nameof(CommandExecutor));
        private string _message;

        public event EventHandler<RebootEventArgs> OnReboot = (sender, args) => { };

        /// <summary>
        /// How long the device may take to come back after the reboot.
        /// </summary>
        public TimeSpan RebootTimeout { get; set; } = TimeSpan.FromSeconds(60);

        /// <summary>
        /// The pause between two attempts to reach the rebooting device.
        /// </summary>
        public TimeSpan RetryInterval { get; set; } = TimeSpan.FromSeconds(1);

        public string Message
        {
            get { return _message; }
            private set { SetProperty(ref _message, value); }
        }

        public AsyncCommand RebootAsyncCommand { get; private set; }

        public override void RunTimeConstructor()
        {
            RebootAsyncCommand = new AsyncCommand(OnRebootAsyncCommand);
        }

        /// <summary>
        /// If the reboot command or the waiting fails, the rest of the chain is skipped. The device
        /// is then disconnected and FailedToConnect is raised.
        /// </summary>
        private async Task OnRebootAsyncCommand(CancellationToken cancellationToken)
        {
            OnReboot(this, new RebootEventArgs(DeviceRebootState.Starting));
            Message = "Rebooting the device";

            Result back = await _commandExecutor.OnRebootAsyncCommand(cancellationToken)
                .OnSuccess(() => { Message = "Waiting for the device"; })
                .OnSuccess(() => WaitForDevice(cancellationToken));

            if (back.IsSuccess)
            {
                Log.Info("The device is back after the reboot");
                Message = "The device rebooted";
                OnReboot(this, new RebootEventArgs(DeviceRebootState.Completed));
                return;
            }

            Log.ErrorFormat("The device did not come back after the reboot: {0}", back.Error);
            Message = "The device did not come back after the reboot";
            // CancellationToken.None lets the disconnect still run after the user has cancelled.
            await _commandExecutor.OnDisconnectAsyncCommand(CancellationToken.None);
            OnReboot(this, new RebootEventArgs(DeviceRebootState.FailedToConnect));
        }

        // Reconnects and asks the device for its info until it answers or RebootTimeout runs out.
        private async Task<Result> WaitForDevice(CancellationToken cancellationToken)
        {
            // The source is linked, so either the caller's cancel or RebootTimeout ends the
            // waiting. With the defaults that is at most about 60 pauses of one second, each
            // followed by one connect attempt.
            using (var waiting = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
            {
                waiting.CancelAfter(RebootTimeout);
                Result answered = Result.Fail("The device did not answer");
                while (!waiting.IsCancellationRequested)
                {
                    try
                    {
                        // The pause comes before each attempt, so the first attempt is made
                        // RetryInterval after the reboot command.
                        await Task.Delay(RetryInterval, waiting.Token);
                    }
                    catch (OperationCanceledException)
                    {
                        // A cancel or timeout during the pause ends the waiting with the last
                        // failure.
                        break;
                    }

                    answered = await _commandExecutor.OnConnectAsyncCommand(waiting.Token, true)
                        .OnSuccess(() => _commandExecutor.OnGetDeviceInfo(waiting.Token));
                    if (answered.IsSuccess)
                    {
                        return answered;
                    }
                    Log.DebugFormat("The device is not back yet: {0}", answered.Error);
                }
                // Returns the last attempt's error, or the initial failure if no attempt ran.
                return answered;
            }
        }
    }
}
