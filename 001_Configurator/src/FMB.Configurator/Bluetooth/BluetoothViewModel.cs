/*
 * Runs the Bluetooth page of the configurator. A view model sends discoverable, scan, pairing and
 * paired-list commands to the device through an IBluetoothDiscoverable executor and copies the
 * replies into the model's found and paired collections. The private flags _busy and _discovering
 * are shared by every handler and feed the commands' can-execute checks, so stopping a scan is
 * offered only while a scan is running. Scanning and pairing poll the device for its state in
 * loops. Each loop exits on a failed result, an unexpected reply type, a finished state or
 * cancellation.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Jalterex.Functional;
using Jalterex.WPF.Base;
using UI.Core;
using UI.Core.Communication;
using UI.Core.Communication.Events;
using UI.Core.Config;
using UI.Core.Device;
using UI.Core.EventMessenger;
using UI.Core.Factory;
using UI.Core.Factory.Controls;
using UI.Core.Interfaces;

namespace FMB.Configurator.Bluetooth {
  public class BluetoothViewModel : ConfigurableViewModelAbstract<BluetoothConfiguration, BluetoothModel> {
    private readonly IBluetoothDiscoverable _commandExecutor;
    private readonly CurrentDevice _currentDevice;
    public BluetoothViewModel() {
      // Both dependencies are looked up by string key when the view model is built. The executor
      // is stored only through its IBluetoothDiscoverable interface.
      _currentDevice = ResourceLocator.Find<CurrentDevice>("CurrentDevice");
      _commandExecutor = ResourceLocator.Find<CommandExecutor>("CommandExecutor");
      // The Bluetooth controls are visible only for a device connected by cable. This is computed
      // once here and is not re-evaluated when the connection changes later.
      Model = new BluetoothModel { BluetoothControlVisible = _currentDevice.Connected && _currentDevice.ConnectionType == SerialPortWrapper.ConnectionType.Cable };

      // These lambdas read the shared flags, so scan, pair and clear are unavailable while any
      // handler has _busy set.
      ScanAsyncCommand = new AsyncCommand(OnScanAsyncCommand, () => !_busy);
      StopScanAsyncCommand = new AsyncCommand(OnStopScanAsyncCommand, () => _discovering && _busy);
      PairAsyncCommand = new AsyncCommand(OnPairAsyncCommand, () => !_busy);
      ClearAllPairedListAsyncCommand = new AsyncCommand(OnClearAllPairedListAsyncCommand, () => !_busy);
      ClearByAddressAsyncCommand = new AsyncCommand(OnClearByAddressAsyncCommand, () => !_busy);

      CopyToClipboard = new RelayCommand<string>(OnCopyToClipboard);
    }

    public Result CreateControls(BluetoothConfiguration configuration) {
      Model.Controls = Generators.GenerateControls(configuration.UiControls);
      return Result.Ok();
    }

    public sealed override BluetoothModel Model {
      get; set;
    }

    /// <summary>
    /// The paired list is emptied and then reloaded without awaiting. It uses the default token, so
    /// the reload cannot be cancelled and its errors are not observed here.
    /// </summary>
    public override void OnChangedInit() {
      Model.PairedDevices.Clear();
      Model.SelectedPairedDevice = null;
      UpdatePairedList(default(CancellationToken));
    }

    public RelayCommand<string> CopyToClipboard { get; set; }

    /// <summary>
    /// Any clipboard exception is swallowed, so a failed copy is silent.
    /// </summary>
    private void OnCopyToClipboard(string item) {
      try {
        System.Windows.Clipboard.SetText(item);
      } catch (Exception) {
      }
    }
    public AsyncCommand ScanAsyncCommand { get; private set; }
    /// <summary>
    /// Both flags are set before the first await, which blocks the other commands and enables
    /// StopScanAsyncCommand. The finally block resets both flags on every exit path, including
    /// early returns and cancellation.
    /// </summary>
    private async Task OnScanAsyncCommand(CancellationToken cancellationToken) {
      Model.FoundDevices.Clear();
      Model.SelectedFoundDevice = null;
      try {
        _discovering = true;
        _busy = true;
        var info = await _commandExecutor.EnableDiscoverable(cancellationToken);
        if (info.IsFailure) {
          return;
        }
        var cmd = await _commandExecutor.StartScan(cancellationToken);
        if (cmd.IsFailure) {
          return;
        }

        // The loop also ends when OnStopScanAsyncCommand clears _discovering. Each pass merges the
        // current discovered list, then checks the scan state, then waits one second.
        while (_discovering) {
          await UpdateFoundList(cancellationToken);
          var result = await _commandExecutor.GetScanState(cancellationToken);
          if (result.IsFailure) {
            return;
          }
          if (!(result.Value is BluetoothControlInfoScanState)) {
            return;
          }
          var state = result.Value as BluetoothControlInfoScanState;
          if (!state.Running) {
            _discovering = false;
            break;
          }
          await TaskEx.Delay(1000, cancellationToken);
        }
      } finally {
        _discovering = false;
        _busy = false;
      }
    }

    private bool _discovering;
    private bool _busy;
    public AsyncCommand StopScanAsyncCommand { get; private set; }
    /// <summary>
    /// After asking the device to stop, this polls every 100 ms until the device reports the scan
    /// is not running. It then clears _discovering so the scan loop ends at its next check. It
    /// leaves _busy to the scan handler's finally block.
    /// </summary>
    private async Task OnStopScanAsyncCommand(CancellationToken cancellationToken) {
      var info = await _commandExecutor.StopScan(cancellationToken);
      if (info.IsFailure) {
        return;
      }
      do {
        var result = await _commandExecutor.GetScanState(cancellationToken);
        if (result.IsFailure) {
          return;
        }
        if (!(result.Value is BluetoothControlInfoScanState)) {
          return;
        }
        var state = result.Value as BluetoothControlInfoScanState;
        if (!state.Running) {
          _discovering = false;
          break;
        }
        await TaskEx.Delay(100, cancellationToken);
      } while (true);
    }

    public AsyncCommand PairAsyncCommand { get; private set; }
    /// <summary>
    /// Pairing targets the found device selected in the list. The handler then polls the pairing
    /// status every 100 ms until the PIN prompt is cancelled or the device reports state 4 or 5.
    /// </summary>
    private async Task OnPairAsyncCommand(CancellationToken cancellationToken) {
      if (Model.SelectedFoundDevice == null) {
        Messenger.Instance.Send(MessageNotificationEventArgs.Failure("Can't pair. Device not selected."));
        return;
      }
      try {
        _busy = true;
        var info = await _commandExecutor.StartPairing(Model.SelectedFoundDevice.Address, cancellationToken);

        if (info.IsFailure) {
          return;
        }

        do {
          var result = await _commandExecutor.GetPairingStatus(cancellationToken);
          if (result.IsFailure) {
            return;
          }
          if (!(result.Value is BluetoothControlInfoPairingState)) {
            return;
          }

          var pinEnterCanceled = false;
          var state = result.Value as BluetoothControlInfoPairingState;
          // When the device reports state 2, the user is asked for a PIN through a messenger
          // callback. The loop then waits for that callback.
          if (state.State == 2) {
            bool wait = true;
            // A non-empty PIN is sent to the device before wait is cleared. An empty PIN or the
            // cancel callback sets pinEnterCanceled instead, which ends pairing.
            Messenger.Instance.Send(CallbackNotificationEventArgs.Pin(Model.SelectedFoundDevice.Name, async s => {
              if (!string.IsNullOrEmpty(s)) {
                await _commandExecutor.EnterPin(s, cancellationToken);
              } else {
                pinEnterCanceled = true;
              }

              wait = false;
            }, () => {
              pinEnterCanceled = true;
              wait = false;
            }));

            // This waits in 100 ms steps until one of the callbacks clears wait. Only the token
            // can interrupt it if neither callback runs.
            while (wait) {
              await TaskEx.Delay(100, cancellationToken);
            }
          }

          if (pinEnterCanceled) {
            break;
          }

          // On state 4 or 5, the paired list is rebuilt from the device and pairing ends.
          if (state.State == 4 || state.State == 5) {
            Model.PairedDevices.Clear();
            Model.SelectedPairedDevice = null;
            await UpdatePairedList(cancellationToken);

            break;
          }

          await TaskEx.Delay(100, cancellationToken);
        } while (true);
      } finally {
        _busy = false;
      }

    }

    public AsyncCommand ClearAllPairedListAsyncCommand { get; private set; }
    /// <summary>
    /// The local paired list is cleared and reloaded only when the device accepts the clear
    /// command.
    /// </summary>
    private async Task OnClearAllPairedListAsyncCommand(CancellationToken cancellationToken) {
      try {
        _busy = true;
        var info = await _commandExecutor.ClearAllPairedList(cancellationToken);

        if (info.IsFailure) {
          return;
        }

        Model.PairedDevices.Clear();
        Model.SelectedPairedDevice = null;
        await UpdatePairedList(cancellationToken);
      } finally {
        _busy = false;
      }
    }

    public AsyncCommand ClearByAddressAsyncCommand { get; private set; }
    /// <summary>
    /// Removes the selected paired device by its address, then reloads the whole paired list from
    /// the device.
    /// </summary>
    private async Task OnClearByAddressAsyncCommand(CancellationToken cancellationToken) {
      if (Model.SelectedPairedDevice == null) {
        Messenger.Instance.Send(MessageNotificationEventArgs.Failure("Select device to remove"));
        return;
      }
      try {
        _busy = true;
        var info = await _commandExecutor.ClearPairedByAddress(Model.SelectedPairedDevice.Address, cancellationToken);
        if (info.IsFailure) {
          return;
        }

        Model.PairedDevices.Clear();
        Model.SelectedPairedDevice = null;
        await UpdatePairedList(cancellationToken);
      } finally {
        _busy = false;
      }
    }

    /// <summary>
    /// OnSuccess runs the merge only when the device returns a successful result. Failures leave
    /// the list unchanged.
    /// </summary>
    private async Task UpdateFoundList(CancellationToken cancellationToken) {
      await _commandExecutor.GetDiscoveredList(cancellationToken).OnSuccess(AddFoundDevices);
    }
    private async Task UpdatePairedList(CancellationToken cancellationToken) {
      await _commandExecutor.GetPairedList(cancellationToken).OnSuccess(AddPairedDevices);
    }
    /// <summary>
    /// New entries are merged by ordinal address match, and existing entries are never removed or
    /// renamed. For example, if the list holds address A and the reply contains A and B, only B is
    /// added.
    /// </summary>
    private void AddFoundDevices(BluetoothControlInfo info) {
      if (!(info is BluetoothControlInfoDevList)) {
        return;
      }
      var list = info as BluetoothControlInfoDevList;
      foreach (var pair in list.List) {
        var foundDevice = Model.FoundDevices.FirstOrDefault(x => string.Equals(x.Address, pair.Key, StringComparison.Ordinal));
        if (foundDevice == null) {
          Model.FoundDevices.Add(new FoundDevice { Address = pair.Key, Name = pair.Value });
        }
      }
    }

    /// <summary>
    /// Uses the same merge as AddFoundDevices. Callers clear PairedDevices first so that removed
    /// pairings disappear.
    /// </summary>
    private void AddPairedDevices(BluetoothControlInfo info) {
      if (!(info is BluetoothControlInfoDevList)) {
        return;
      }
      var list = info as BluetoothControlInfoDevList;
      foreach (var pair in list.List) {
        var pairedDevice = Model.PairedDevices.FirstOrDefault(x => string.Equals(x.Address, pair.Key, StringComparison.Ordinal));
        if (pairedDevice == null) {
          Model.PairedDevices.Add(new PairedDevice { Address = pair.Key, Name = pair.Value });
        }
      }
    }
  }
}
