/*
 * Runs a repeating Bluetooth scan and announces found and vanished device addresses over the
 * shared messenger. A Run message starts InfiniteDiscovering. Each pass asks
 * DiscoverBluetoothAddresses for addresses and sends Removed for known addresses no longer seen.
 * It then sends Arrived for each new address one at a time and waits for OnOkAddress or
 * OnInvalidAddress to answer. Those handlers keep _activeAddresses and set the flags the loop
 * polls, so each Arrived message needs an Ok or Invalid reply of the Bluetooth type before the
 * loop moves on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using InTheHand.Net.Bluetooth;
using log4net;
using SerialPortWrapper;
using UI.Core.EventMessenger;

namespace UI.Core.DiscoveringServices
{
    public class BluetoothDiscoveringService
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly BluetoothComponent _component;
        /// <summary>
        /// Addresses confirmed good by OnOkAddress. A discovered address already here is not
        /// announced again, and one missing from a scan is dropped and announced as Removed.
        /// </summary>
        private readonly List<string> _activeAddresses = new List<string>();
        /// <summary>
        /// Checked only at the top of each pass, so a Stop takes effect after the current pass and
        /// its 5 second pause finish.
        /// </summary>
        private bool _running;
        private Task _discovering;
        /// <summary>
        /// These two flags are set by the reply handlers and reset before each Arrived message. The
        /// loop waits until either one is true.
        /// </summary>
        private bool _invalidPort;
        private bool _okPort;

        public BluetoothDiscoveringService()
        {
            try
            {
                // If the radio is unsupported or the check throws, the constructor returns with no
                // component and no subscriptions, so the service never reacts to any message.
                if (!BluetoothRadio.IsSupported)
                    return;
            }
            catch (Exception ex)
            {
                Log.Error(nameof(BluetoothDiscoveringService), ex);
                return;
            }

            _component = new BluetoothComponent();
            Messenger.Instance.Subscribe<DiscoveringServiceStateEventArgs>(GetType(), OnDiscoveringServiceStateChanged);
            Messenger.Instance.Subscribe<InvalidPortEventArgs>(GetType(), OnInvalidAddress);
            Messenger.Instance.Subscribe<OkPortEventArgs>(GetType(), OnOkAddress);
        }

        private void OnOkAddress(OkPortEventArgs args)
        {
            // Replies for other connection types are ignored, so they neither change the list nor
            // release the waiting loop.
            if (args.ConnectionType != ConnectionType.BLUETOOTH) return;

            Log.WarnFormat("Good address reported: {0}", args.PortName);
            if (!_activeAddresses.Contains(args.PortName))
            {
                _activeAddresses.Add(args.PortName);
                Log.WarnFormat("Good address added: {0}", args.PortName);
            }
            _okPort = true;
        }

        private void OnInvalidAddress(InvalidPortEventArgs args)
        {
            if (args.ConnectionType != ConnectionType.BLUETOOTH) return;

            Log.WarnFormat("Invalid address reported: {0}", args.PortName);
            if (_activeAddresses.Contains(args.PortName))
            {
                _activeAddresses.Remove(args.PortName);
                Log.WarnFormat("Invalid address removed: {0}", args.PortName);
            }
            _invalidPort = true;
        }

        private void OnDiscoveringServiceStateChanged(DiscoveringServiceStateEventArgs args)
        {
            switch (args.State)
            {
                case DiscoveringServiceState.Run:
                    _running = true;
                    // A second Run while a loop is still going only sets the flag again instead of
                    // starting a parallel loop.
                    if (_discovering == null || _discovering.IsCompleted)
                    {
                        _discovering = InfiniteDiscovering();
                        // Faults are only logged. The next Run then finds the task completed and
                        // starts a new loop.
                        _discovering.ContinueWith(t => Log.Error(nameof(InfiniteDiscovering), t.Exception), TaskContinuationOptions.OnlyOnFaulted);
                    }
                    break;
                case DiscoveringServiceState.Stop:
                    _running = false;
                    break;
            }
        }

        private async Task InfiniteDiscovering()
        {
            while (_running)
            {
                Messenger.Instance.Send(new DiscoveringEventArgs(ConnectionType.BLUETOOTH, DiscoveringState.Running));

                Queue<string> discoveredQueue;
                int counter = 0;

                // Up to three scans are tried while each comes back empty. For example, empty,
                // empty, then two devices stops after the third scan with two addresses.
                do
                {
                    discoveredQueue = await DiscoverBluetoothAddresses();
                    counter++;
                } while (discoveredQueue.Count == 0 && counter < 3);
                // Compared after the retries, so if all three scans are empty, every active
                // address is announced as Removed.
                var removedPorts = _activeAddresses.Where(x => !discoveredQueue.Contains(x)).ToList();
                foreach (var activeAddress in removedPorts)
                {
                    if (_activeAddresses.Contains(activeAddress))
                    {
                        Log.DebugFormat("Address {0} removed", activeAddress);
                        _activeAddresses.Remove(activeAddress);
                    }

                    Messenger.Instance.Send(new PortChangedEventArgs(activeAddress, PortState.Removed,
                        ConnectionType.BLUETOOTH));
                }

                while (discoveredQueue.Count > 0)
                {
                    _invalidPort = false;
                    _okPort = false;

                    var portName = discoveredQueue.Dequeue();
                    // Known good addresses are skipped, so only new ones go through the Arrived
                    // handshake.
                    if (_activeAddresses.Contains(portName)) continue;

                    Log.DebugFormat("Next address: {0}", portName);
                    Messenger.Instance.Send(new PortChangedEventArgs(portName, PortState.Arrived, ConnectionType.BLUETOOTH));
                    // Polls every millisecond until OnOkAddress or OnInvalidAddress answers. There
                    // is no timeout here.
                    while (!_invalidPort && !_okPort)
                    {
                        await TaskEx.Delay(1);
                    }
                }

                Messenger.Instance.Send(new DiscoveringEventArgs(ConnectionType.BLUETOOTH, DiscoveringState.Stopped));
                await TaskEx.Delay(5000);
            }
        }

        private async Task<Queue<string>> DiscoverBluetoothAddresses()
        {
            bool discovering = true;
            var result = new Queue<string>();

            // Queues the addresses of authenticated devices whose service class equals 776, each
            // once, in the order reported. A batch carrying an error is logged and skipped.
            EventHandler<DiscoverDevicesEventArgs> onProgress = (s, a) =>
            {
                if (a.Error != null)
                {
                    Log.Debug(a.Error);
                    return;
                }

                var discovered =
                    a.Devices.Where(x => (int)x.ClassOfDevice.Service == 776 &&
                                         x.Authenticated).ToList();

                foreach (var t in discovered)
                {
                    var portName = t.DeviceAddress.ToString();
                    if (!result.Contains(portName))
                        result.Enqueue(portName);
                }
            };
            // Completion ends the polling loop below. Both handlers are detached afterwards so the
            // next scan does not attach them twice.
            EventHandler<DiscoverDevicesEventArgs> onComplete = (s, a) => { discovering = false; };
            _component.DiscoverDevicesProgress += onProgress;
            _component.DiscoverDevicesComplete += onComplete;
            // Requests up to 255 devices and passes the component itself as the state object.
            _component.DiscoverDevicesAsync(255, true, false, false, true, _component);

            while (discovering)
            {
                await TaskEx.Delay(1);
            }

            _component.DiscoverDevicesProgress -= onProgress;
            _component.DiscoverDevicesComplete -= onComplete;

            return await TaskEx.FromResult(result);
        }
    }
}
