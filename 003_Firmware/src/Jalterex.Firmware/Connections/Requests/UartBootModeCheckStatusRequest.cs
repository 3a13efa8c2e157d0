/*
 * Request packet that asks the device for its UART boot mode status; the question mark is what
 * separates it from the set request.
 */
using Jalterex.Firmware.Connections.Interfaces;
using Jalterex.Firmware.Conventions;

namespace Jalterex.Firmware.Connections.Requests
{
    internal class UartBootModeCheckStatusRequest : IRequestPacket
    {
        public string Request
        {
            get { return string.Format(Globalization.FormatProvider, ".run_uart_boot_mode?{0}", Constants.RequestPacketEndToken); }
        }
    }
}
