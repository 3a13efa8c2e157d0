using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Jalterex.Firmware.Connections;
using Jalterex.Firmware.Conventions;
using Jalterex.Firmware.YModem;

namespace Jalterex.Firmware.Operations
{
    // The empty block 0 closes the batch and is answered with ACK.
    internal class SendLastPacketOperation : IOperation
    {
        private readonly Connection _connection;
        private readonly List<PacketBuffer> _packets;

        public SendLastPacketOperation(Connection connection, List<PacketBuffer> packets)
        {
            _connection = connection;
            _packets = packets;
        }

        public Task<FirmwareUpdateResult> Execute(CancellationToken cancellationToken)
        {
            var packet = _packets.Last();
            return PacketSender.Send(_connection,
                () => _connection.WritePacket(packet, _connection.Ack, Constants.WaitYModemPacketTimeout, cancellationToken),
                "Last packet", cancellationToken);
        }
    }
}
