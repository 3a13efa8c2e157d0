// Stand-in for 32feet.NET (InTheHand.Net): the device found and the client that connects to it (see BluetoothAddress.cs).
using System;
using System.Net;
using System.Net.Sockets;
using InTheHand.Net.Bluetooth;

namespace InTheHand.Net.Sockets
{
    public class BluetoothDeviceInfo
    {
        internal BluetoothDeviceInfo(BluetoothAddress address, ClassOfDevice classOfDevice, bool authenticated)
        {
            DeviceAddress = address;
            ClassOfDevice = classOfDevice;
            Authenticated = authenticated;
        }

        public BluetoothAddress DeviceAddress { get; }

        public ClassOfDevice ClassOfDevice { get; }

        public bool Authenticated { get; }
    }

    // Connecting to a known address opens a TCP connection to 127.0.0.1 at the port the radio lists for it.
    public class BluetoothClient : IDisposable
    {
        private TcpClient _tcpClient;

        /// <summary>
        /// The service Guid is ignored in this stub: a listed address reaches its single TCP port,
        /// where 32feet.NET opens an RFCOMM connection to that service on the device.
        /// </summary>
        public void Connect(BluetoothAddress address, Guid service)
        {
            if (address == null)
            {
                throw new ArgumentNullException(nameof(address));
            }

            if (_tcpClient != null)
            {
                throw new InvalidOperationException("The client is already connected.");
            }

            if (!StandInRadio.Devices().TryGetValue(address.ToString(), out var port))
            {
                throw new SocketException((int)SocketError.HostNotFound);
            }

            var tcpClient = new TcpClient(AddressFamily.InterNetwork) { NoDelay = true };
            try
            {
                tcpClient.Connect(IPAddress.Loopback, port);
            }
            catch
            {
                tcpClient.Close();
                throw;
            }

            _tcpClient = tcpClient;
        }

        public NetworkStream GetStream()
        {
            if (_tcpClient == null)
            {
                throw new InvalidOperationException("The client is not connected.");
            }

            return _tcpClient.GetStream();
        }

        public void Dispose()
        {
            var tcpClient = _tcpClient;
            _tcpClient = null;
            tcpClient?.Close();
        }
    }
}
