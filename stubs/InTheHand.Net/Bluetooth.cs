// Stand-in for 32feet.NET (InTheHand.Net): the radio, its discovery and the device classes (see BluetoothAddress.cs).
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using InTheHand.Net.Sockets;

namespace InTheHand.Net.Bluetooth
{
    public static class BluetoothRadio
    {
        public static bool IsSupported => StandInRadio.HasDevices;
    }

    public static class BluetoothService
    {
        public static readonly Guid SerialPort = new Guid("00001101-0000-1000-8000-00805F9B34FB");
    }

    /// <summary>
    /// The 32feet.NET enum names more service bits, such as Network, Rendering and ObjectTransfer;
    /// only these four exist here.
    /// </summary>
    [Flags]
    public enum ServiceClass
    {
        None = 0,
        Positioning = 0x8,
        Audio = 0x100,
        Telephony = 0x200
    }

    public sealed class ClassOfDevice
    {
        private readonly uint _cod;

        public ClassOfDevice(uint cod)
        {
            _cod = cod;
        }

        public ServiceClass Service => (ServiceClass)((_cod >> 13) & 0x7FF);
    }

    public class DiscoverDevicesEventArgs : AsyncCompletedEventArgs
    {
        public DiscoverDevicesEventArgs(BluetoothDeviceInfo[] devices, object userState)
            : base(null, false, userState)
        {
            Devices = devices;
        }

        public DiscoverDevicesEventArgs(Exception error, object userState)
            : base(error, false, userState)
        {
            Devices = new BluetoothDeviceInfo[0];
        }

        public BluetoothDeviceInfo[] Devices { get; }
    }

    // Discovery reports the radio's known devices, all paired, with the tracker's class of device (service 776).
    public class BluetoothComponent : IDisposable
    {
        internal const uint TrackerClassOfDevice = 776u << 13;

        public BluetoothComponent()
        {
        }

        public event EventHandler<DiscoverDevicesEventArgs> DiscoverDevicesProgress;

        public event EventHandler<DiscoverDevicesEventArgs> DiscoverDevicesComplete;

        /// <summary>
        /// Ignores unknown and discoverableOnly; authenticated or remembered yields every listed
        /// device, marked authenticated, with Service 776 = Positioning | Audio | Telephony, where
        /// 32feet.NET filters real devices and reports each one's own class.
        /// </summary>
        public void DiscoverDevicesAsync(int maxDevices, bool authenticated, bool remembered, bool unknown, bool discoverableOnly, object state)
        {
            Task.Run(() =>
            {
                DiscoverDevicesEventArgs result;
                try
                {
                    var devices = authenticated || remembered
                        ? StandInRadio.Devices().Keys
                            .Take(Math.Max(0, maxDevices))
                            .Select(address => new BluetoothDeviceInfo(BluetoothAddress.Parse(address), new ClassOfDevice(TrackerClassOfDevice), true))
                            .ToArray()
                        : new BluetoothDeviceInfo[0];
                    result = new DiscoverDevicesEventArgs(devices, state);
                }
                catch (Exception ex)
                {
                    result = new DiscoverDevicesEventArgs(ex, state);
                }

                DiscoverDevicesProgress?.Invoke(this, result);
                DiscoverDevicesComplete?.Invoke(this, result);
            });
        }

        public void Dispose()
        {
        }
    }
}
