/*
 * Switches the device into its bootloader and succeeds once the received data match the
 * connection's CSequence within the UART boot-mode timeout.
 */
using System.Threading;
using System.Threading.Tasks;
using Jalterex.Firmware.Connections;
using Jalterex.Firmware.Connections.Requests;
using Jalterex.Firmware.Conventions;

namespace Jalterex.Firmware.Operations
{
    // After UartBootModeSetRequest the bootloader asks for a YModem-CRC transfer by sending 'C' repeatedly.
    internal class UartBootModeSetOperation : IOperation
    {
        private readonly Connection _connection;

        public UartBootModeSetOperation(Connection connection)
        {
            _connection = connection;
        }

        public async Task<FirmwareUpdateResult> Execute(CancellationToken cancellationToken)
        {
            // Cleared so that leftover bytes cannot satisfy the wait.
            _connection.ClearBuffer();
            if (!await _connection.WritePacket(new UartBootModeSetRequest(), _connection.CSequence, Constants.WaitUARTBootModeTimeout, cancellationToken))
            {
                // On timeout the failure carries whatever the device did send in that time, which
                // may be nothing.
                return new FirmwareUpdateResult(FirmwareUpdateResultType.UartBootModeFailed, _connection.Buffer);
            }

            return FirmwareUpdateResult.Ok();
        }
    }
}
