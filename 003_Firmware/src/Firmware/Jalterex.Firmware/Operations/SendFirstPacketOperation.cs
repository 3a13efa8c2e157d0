using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Jalterex.Firmware.Connections;
using Jalterex.Firmware.Conventions;
using Jalterex.Firmware.YModem;

namespace Jalterex.Firmware.Operations
{
    // Block 0 is answered with ACK, then 'C' for the first data block.
    internal class SendFirstPacketOperation : IOperation
    {
        private readonly Connection _connection;
        private readonly List<PacketBuffer> _packets;

        public SendFirstPacketOperation(Connection connection, List<PacketBuffer> packets)
        {
            _connection = connection;
            _packets = packets;
        }

        public Task<FirmwareUpdateResult> Execute(CancellationToken cancellationToken)
        {
            var packet = _packets.First();
            return PacketSender.Send(_connection,
                () => _connection.WritePacket(packet, _connection.AckWithC, Constants.WaitYModemPacketTimeout, cancellationToken),
                "First packet", cancellationToken);
        }
    }
}
