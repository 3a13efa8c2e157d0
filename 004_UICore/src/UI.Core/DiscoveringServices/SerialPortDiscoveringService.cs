/*
 * Polls for USB serial ports in a loop while a Run state message is in effect, and reports ports
 * that appear or disappear through the shared Messenger. Each pass asks WMI for devices of one
 * class GUID whose device ID starts with a search pattern, and takes the port name from the
 * caption. If no WMI query finished, it uses SerialPort.GetPortNames instead. Ports that are gone
 * get a Removed event. Each new port gets an Arrived event, and the pass then waits for an OkPort
 * or InvalidPort reply. The handlers and the loop share the active-address list and the two reply
 * flags.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using log4net;
using SerialPortWrapper;
using UI.Core.EventMessenger;

namespace UI.Core.DiscoveringServices
{
    public class SerialPortDiscoveringService
    {
        private const string FilterFile = "UsbCom.ini";
        /// <summary>
        /// Backslashes are already doubled because this value skips the escaping that
        /// AddDeviceSearchPatterns applies to file lines.
        /// </summary>
        private const string DefaultVidPid = @"USB\\VID_0E8D&PID_0023&MI_00";
        private const string DefaultClassGuid = "{4d36e978-e325-11ce-bfc1-08002be10318}";

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly List<string> _searchPatterns;
        private readonly List<string> _activeAddresses;

        private bool _running;
        private bool _invalidPort;
        private bool _okPort;
        private Queue<string> _discoveredPorts;
        private Task _discovering;

        public SerialPortDiscoveringService()
        {
            _searchPatterns = new List<string>();
            _activeAddresses = new List<string>();

            Messenger.Instance.Subscribe<DiscoveringServiceStateEventArgs>(GetType(), OnDiscoveringServiceStateChanged);
            Messenger.Instance.Subscribe<InvalidPortEventArgs>(GetType(), OnInvalidPort);
            Messenger.Instance.Subscribe<OkPortEventArgs>(GetType(), OnOkPort);

            AddDeviceSearchPatterns();
        }

        /// <summary>
        /// Each line of the file becomes a WQL LIKE prefix: '*' turns into '%' and backslashes are
        /// doubled. For example, USB\VID_1234* becomes USB\\VID_1234%. The default is used only
        /// when the file is missing. An empty file leaves no patterns, so DiscoverSerialPorts runs
        /// no WMI query and falls back to GetPortNames.
        /// </summary>
        private void AddDeviceSearchPatterns()
        {
            var path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FilterFile);

            if (System.IO.File.Exists(path))
            {
                var filterLines = System.IO.File.ReadLines(path);
                foreach (var line in filterLines)
                    _searchPatterns.Add(line.Replace("*", "%").Replace("\\", "\\\\"));
            }
            else
            {
                _searchPatterns.Add(DefaultVidPid);
            }
        }

        /// <summary>
        /// Only cable replies with a non-blank name count. Setting _okPort releases the wait in
        /// AddNewPorts.
        /// </summary>
        void OnOkPort(OkPortEventArgs args)
        {
            if (args.ConnectionType != ConnectionType.Cable)
                return;

            if (string.IsNullOrWhiteSpace(args.PortName))
                return;

            Log.WarnFormat("Good port reported: {0}", args.PortName);
            if (!_activeAddresses.Contains(args.PortName))
            {
                _activeAddresses.Add(args.PortName);
                Log.WarnFormat("Good port added: {0}", args.PortName);
            }
            _okPort = true;
        }

        /// <summary>
        /// Unlike OnOkPort, a blank port name is not rejected here. Setting _invalidPort also ends
        /// the wait in AddNewPorts.
        /// </summary>
        void OnInvalidPort(InvalidPortEventArgs args)
        {
            if (args.ConnectionType != ConnectionType.Cable)
                return;

            Log.WarnFormat("Invalid port reported: {0}", args.PortName);
            if (_activeAddresses.Contains(args.PortName))
            {
                _activeAddresses.Remove(args.PortName);
                Log.WarnFormat("Invalid port removed: {0}", args.PortName);
            }
            _invalidPort = true;
        }

        void OnDiscoveringServiceStateChanged(DiscoveringServiceStateEventArgs args)
        {
            switch (args.State)
            {
                case DiscoveringServiceState.Run:
                    _running = true;
                    // A second Run while the loop is alive only sets the flag. Stop lets the
                    // current pass finish, so a Run sent before it ends keeps the same task going.
                    if (_discovering == null || _discovering.IsCompleted)
                    {
                        _discovering = InfiniteDiscovering();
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
                Messenger.Instance.Send(new DiscoveringEventArgs(ConnectionType.Cable, DiscoveringState.Running));

                // Stale ports are removed before new ones are announced, so the active list
                // matches this pass's results first.
                _discoveredPorts = await DiscoverSerialPorts();
                RemoveNonExistentPorts();

                await AddNewPorts();

                Messenger.Instance.Send(new DiscoveringEventArgs(ConnectionType.Cable, DiscoveringState.Stopped));
                await TaskEx.Delay(500);
            }
        }

        private void RemoveNonExistentPorts()
        {
            // ToList takes a snapshot, so removing from _activeAddresses in the loop below does
            // not change the sequence being enumerated.
            List<string> portsForRemove = _activeAddresses.Where(x => !_discoveredPorts.Contains(x)).ToList();

            foreach (string portName in portsForRemove)
            {
                if (_activeAddresses.Contains(portName))
                {
                    Log.DebugFormat("Port {0} removed", portName);
                    _activeAddresses.Remove(portName); // remove from active addresses
                }

                // send port removed event
                Messenger.Instance.Send(new PortChangedEventArgs(portName, PortState.Removed, ConnectionType.Cable));
            }
        }

        private async Task AddNewPorts()
        {
            while (_discoveredPorts.Count > 0)
            {
                // The flags are reset for each port, so a reply to an earlier port cannot release
                // this wait. The wait has no timeout and lasts until a cable reply arrives. Ports
                // that are already active are dequeued silently.
                _invalidPort = false;
                _okPort = false;

                string portName = _discoveredPorts.Dequeue();
                if (!_activeAddresses.Contains(portName))
                {
                    Log.DebugFormat("New port was found: {0}", portName);

                    Messenger.Instance.Send(new PortChangedEventArgs(portName, PortState.Arrived, ConnectionType.Cable));
                    while (!_invalidPort && !_okPort)
                        await TaskEx.Delay(1);
                }
            }
        }

        private async Task<Queue<string>> DiscoverSerialPorts()
        {
            var availablePorts = new Queue<string>();
            var osPortsQueried = false;

            try
            {
                foreach (var searchPattern in _searchPatterns)
                {
                    // Single quotes in the pattern are escaped, and '%' is appended, so the
                    // pattern matches as a prefix of DeviceID.
                    var wmiQuery = String.Format(@"SELECT * FROM Win32_PnPEntity WHERE ClassGuid='{0}' AND DeviceID LIKE '{1}%'", DefaultClassGuid, searchPattern.Replace("'", "\\'"));

                    using (var searcher = new System.Management.ManagementObjectSearcher(@"root\CIMV2", wmiQuery))
                    using (var found = searcher.Get())
                    {
                        foreach (System.Management.ManagementObject queryObj in found)
                        {
                            var caption = queryObj["Caption"].ToString();

                            // The name is the text inside the last pair of parentheses. For
                            // example, "USB Serial Device (COM7)" gives COM7. Captions without
                            // both parentheses are skipped.
                            int startPos = caption.LastIndexOf('(');
                            int endPost = caption.LastIndexOf(')');

                            if (startPos >= 0 && endPost >= 0 && endPost >= startPos)
                            {
                                string portName = caption.Substring(startPos + 1, endPost - startPos - 1);

                                if (!availablePorts.Contains(portName))
                                {
                                    availablePorts.Enqueue(portName);
                                }
                            }
                            queryObj.Dispose();
                        }

                        // Set after any one pattern's query completes. If a later pattern throws,
                        // the ports already found are kept and the fallback is skipped. If the
                        // first pattern throws, the fallback runs.
                        osPortsQueried = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Failed to get OS ports", ex);
            }

            if (!osPortsQueried)
            {
                try
                {
                    var additionalPorts = SerialPort.GetPortNames().ToList();
                    foreach (var portName in additionalPorts)
                    {
                        if (!availablePorts.Contains(portName))
                            availablePorts.Enqueue(portName);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Failed to get Serial ports", ex);
                }
            }

            // All work above runs synchronously, and the queue is returned in an already completed
            // task.
            return await TaskEx.FromResult(availablePorts);
        }
    }
}
