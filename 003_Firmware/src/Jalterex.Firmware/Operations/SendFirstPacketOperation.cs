using System.Collections.Generic;
using System.Linq;
using Jalterex.Firmware.Connections;
using Jalterex.Firmware.YModem;

namespace Jalterex.Firmware.Operations
{
    // Block 0 is answered with ACK, then 'C' for the first data block.
    internal class SendFirstPacketOperation : SendBlockOperation
    {
        /// <summary>
        /// Block 0 from the list BuildPacketsOperation made. First() throws on an empty list.
        /// </summary>
        public SendFirstPacketOperation(Connection connection, List<PacketBuffer> packets)
            : base(connection, packets.First(), connection.AckWithC, "First packet")
        {
        }
    }
}
