/*
 * Holds the raw bytes of one YModem packet, ready to send.
 */
namespace Jalterex.Firmware.YModem
{
    internal class PacketBuffer
    {
        public PacketBuffer(byte[] buffer)
        {
            Buffer = buffer;
        }

        public byte[] Buffer { get; private set; }
    }
}
