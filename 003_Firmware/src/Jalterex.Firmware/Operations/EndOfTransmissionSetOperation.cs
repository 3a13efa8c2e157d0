/*
 * Sends the YModem end-of-transmission request and counts it done only when the device answers
 * with ACK followed by 'C', resending through PacketSender on a NAK or on silence.
 */
using System.Threading;
using System.Threading.Tasks;
using Jalterex.Firmware.Connections;
using Jalterex.Firmware.Connections.Requests;
using Jalterex.Firmware.Conventions;
using Jalterex.Functional;

namespace Jalterex.Firmware.Operations
{
    // EOT is answered with ACK, then 'C' for the closing block 0.
    internal class EndOfTransmissionSetOperation : IOperation
    {
        private readonly Connection _connection;

        public EndOfTransmissionSetOperation(Connection connection)
        {
            _connection = connection;
        }

        public Task<FirmwareUpdateResult> Execute(CancellationToken cancellationToken)
        {
            // WritePacket's true or false is turned into a Result here because PacketSender reads
            // only success, the error text and the connection's buffer.
            return PacketSender.Send(_connection, async () =>
                    await _connection.WritePacket(new EndOfTransmissionSetRequest(), _connection.AckWithC,
                        Constants.WaitYModemPacketTimeout, cancellationToken)
                        ? Result.Ok()
                        : Result.Fail("No acknowledgement"),
                "End of transmission", cancellationToken);
        }
    }
}
