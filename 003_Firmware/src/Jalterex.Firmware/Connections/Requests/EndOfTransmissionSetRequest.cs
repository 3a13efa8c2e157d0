/*
 * Builds a request packet from the single ASCII byte 0x04, with no request end token appended.
 */
using System.Text;
using Jalterex.Firmware.Connections.Interfaces;

namespace Jalterex.Firmware.Connections.Requests
{
    internal class EndOfTransmissionSetRequest : IRequestPacket
    {
        public string Request
        {
            get { return Encoding.ASCII.GetString(new byte[]{0x04}); }
        }
    }
}
