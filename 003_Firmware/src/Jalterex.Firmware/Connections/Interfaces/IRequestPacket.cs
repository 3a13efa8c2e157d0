/*
 * Exposes a request packet's text as its only member.
 */
namespace Jalterex.Firmware.Connections.Interfaces
{
    public interface IRequestPacket
    {
        string Request { get; }
    }
}
