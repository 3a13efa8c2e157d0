// Stand-in for the maker's Jalterex.WPF.Base: commands that run a cancellable task.
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Jalterex.WPF.Base
{
    public interface IAsyncCommand : ICommand
    {
        Task ExecuteAsync(object parameter);
    }

    /// <summary>
    /// Runs a <see cref="Func{CancellationToken, Task}"/>. It cannot execute while it runs or while the optional
    /// can-execute delegate says no; <see cref="CancelCommand"/> cancels the token of the running call. A call that
    /// ends by that cancellation ends quietly; any other failure reaches the caller.
    /// </summary>
    public class AsyncCommand : IAsyncCommand
    {
        private readonly Func<CancellationToken, Task> _command;
        private readonly Func<bool> _canExecute;
        private readonly CanExecuteNotifier _notifier;
        private readonly CancelAsyncCommand _cancelCommand;
        private CancellationTokenSource _cancellation;

        public AsyncCommand(Func<CancellationToken, Task> command, Func<bool> canExecute = null)
        {
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            _command = command;
            _canExecute = canExecute;
            _notifier = new CanExecuteNotifier(this);
            _cancelCommand = new CancelAsyncCommand(this);
        }

        public event EventHandler CanExecuteChanged
        {
            add { _notifier.Add(value); }
            remove { _notifier.Remove(value); }
        }

        public ICommand CancelCommand
        {
            get { return _cancelCommand; }
        }

        public bool CanExecute(object parameter)
        {
            return _cancellation == null && (_canExecute == null || _canExecute());
        }

        public async void Execute(object parameter)
        {
            await ExecuteAsync(parameter);
        }

        public async Task ExecuteAsync(object parameter)
        {
            var cancellation = new CancellationTokenSource();
            _cancellation = cancellation;
            CanExecuteNotifier.RaiseAll();
            try
            {
                await _command(cancellation.Token);
            }
            catch (OperationCanceledException) when (cancellation.IsCancellationRequested)
            {
            }
            finally
            {
                if (_cancellation == cancellation)
                {
                    _cancellation = null;
                }

                CanExecuteNotifier.RaiseAll();
            }
        }

        private sealed class CancelAsyncCommand : ICommand
        {
            private readonly AsyncCommand _owner;
            private readonly CanExecuteNotifier _notifier;

            public CancelAsyncCommand(AsyncCommand owner)
            {
                _owner = owner;
                _notifier = new CanExecuteNotifier(this);
            }

            public event EventHandler CanExecuteChanged
            {
                add { _notifier.Add(value); }
                remove { _notifier.Remove(value); }
            }

            public bool CanExecute(object parameter)
            {
                var cancellation = _owner._cancellation;
                return cancellation != null && !cancellation.IsCancellationRequested;
            }

            public void Execute(object parameter)
            {
                var cancellation = _owner._cancellation;
                if (cancellation != null)
                {
                    cancellation.Cancel();
                }

                CanExecuteNotifier.RaiseAll();
            }
        }
    }
}
