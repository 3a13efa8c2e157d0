/*
 * Sends the data blocks one at a time through PacketSender and stops at the first block that
 * fails. Progress is reported through the supplied callback only after a block is acknowledged.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Jalterex.Firmware.Connections;
using Jalterex.Firmware.Conventions;
using Jalterex.Firmware.YModem;

namespace Jalterex.Firmware.Operations
{
    // Sends the data blocks (every packet between the first and the last), each answered with ACK,
    // and reports the percentage sent after each one.
    internal class SendPacketsOperation : IOperation
    {
        private readonly Connection _connection;
        private readonly List<PacketBuffer> _packets;
        private readonly Action<int> _progress;

        public SendPacketsOperation(Connection connection, List<PacketBuffer> packets, Action<int> progress)
        {
            _connection = connection;
            _packets = packets;
            _progress = progress;
        }

        public async Task<FirmwareUpdateResult> Execute(CancellationToken cancellationToken)
        {
            // The first and last packets are sent by their own steps. With 10 packets, count is 8
            // and indices 1 to 8 are sent; with two or fewer packets the loop sends nothing and
            // returns Ok.
            var count = _packets.Count - 2;
            for (var i = 1; i <= count; i++)
            {
                var packet = _packets[i];
                var result = await PacketSender.Send(_connection,
                    () => _connection.WritePacket(packet, _connection.Ack, Constants.WaitYModemPacketTimeout, cancellationToken),
                    string.Format("Packet {0} of {1}", i, count), cancellationToken);
                if (result.FirmwareUpdateResultType != FirmwareUpdateResultType.Ok)
                {
                    return result;
                }

                // Integer percentage: after block 3 of 8 this gives 300 / 8 = 37, and the last
                // block always gives 100.
                _progress(i * 100 / count);
            }

            return FirmwareUpdateResult.Ok();
        }
    }
}
