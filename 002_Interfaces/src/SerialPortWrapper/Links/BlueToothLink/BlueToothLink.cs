using System.IO;
using InTheHand.Net;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;

namespace SerialPortWrapper.Links.BlueToothLink
{
    // The link over Bluetooth: the port is the device address; the serial port profile's stream carries the protocol.
    public class BlueToothLink : LinkBase
    {
        private BluetoothClient _client;

        protected override Stream Open(string port)
        {
            var client = new BluetoothClient();
            try
            {
                client.Connect(BluetoothAddress.Parse(port), BluetoothService.SerialPort);
                _client = client;
                return client.GetStream();
            }
            catch
            {
                client.Dispose();
                throw;
            }
        }

        protected override void Close()
        {
            var client = _client;
            _client = null;
            client?.Dispose();
        }
    }
}
