using System.Collections.Generic;
using System.Linq;
using Jalterex.Firmware.Connections;
using Jalterex.Firmware.YModem;

namespace Jalterex.Firmware.Operations
{
    // The empty block 0 closes the batch and is answered with ACK.
    internal class SendLastPacketOperation : SendBlockOperation
    {
        /// <summary>
        /// The last list entry, the empty block 0. Last() throws on an empty list.
        /// </summary>
        public SendLastPacketOperation(Connection connection, List<PacketBuffer> packets)
            : base(connection, packets.Last(), connection.Ack, "Last packet")
        {
        }
    }
}
