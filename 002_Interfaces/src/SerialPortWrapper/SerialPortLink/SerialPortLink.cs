/*
 * Gives LinkBase the stream of a serial port. Open builds the port, opens it and keeps it, and
 * Close drops it and disposes it.
 */
using System.IO;
using System.IO.Ports;
using SerialPortWrapper.Links;

namespace SerialPortWrapper.SerialPortLink
{
    // The link over a serial (USB CDC) port: 115200 baud, 8N1, no handshake.
    public class SerialPortLink : LinkBase
    {
        private SerialPort _serialPort;

        protected override Stream Open(string port)
        {
            var serialPort = new SerialPort(port, 115200, Parity.None, 8, StopBits.One)
            {
                Handshake = Handshake.None
            };
            serialPort.Open();
            // The port is stored only after Open succeeds, so Close sees either an opened port or
            // null.
            _serialPort = serialPort;
            return serialPort.BaseStream;
        }

        protected override void Close()
        {
            var serialPort = _serialPort;
            _serialPort = null;
            serialPort?.Dispose();
        }
    }
}
