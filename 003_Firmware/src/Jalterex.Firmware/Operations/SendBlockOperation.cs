/*
 * Base for steps that send one prebuilt block. A derived class picks the block, the reply bytes
 * that count as acknowledgement, and the name used in logs and errors.
 */
using System.Threading;
using System.Threading.Tasks;
using Jalterex.Firmware.Connections;
using Jalterex.Firmware.Conventions;
using Jalterex.Firmware.YModem;

namespace Jalterex.Firmware.Operations
{
    // Sends one YModem block and waits for the given answer, resending as PacketSender does.
    internal abstract class SendBlockOperation : IOperation
    {
        private readonly Connection _connection;
        private readonly PacketBuffer _packet;
        private readonly byte[] _expectedResponse;
        private readonly string _name;

        protected SendBlockOperation(Connection connection, PacketBuffer packet, byte[] expectedResponse, string name)
        {
            _connection = connection;
            _packet = packet;
            _expectedResponse = expectedResponse;
            _name = name;
        }

        public Task<FirmwareUpdateResult> Execute(CancellationToken cancellationToken)
        {
            // The same packet, expected reply and shared YModem packet timeout are used on every
            // retry that PacketSender makes.
            return PacketSender.Send(_connection,
                () => _connection.WritePacket(_packet, _expectedResponse, Constants.WaitYModemPacketTimeout, cancellationToken),
                _name, cancellationToken);
        }
    }
}
