/*
 * Asks whether the device is ready to switch to UART boot mode and reads the numeric status from
 * its reply, returning Ok only for status 0.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Jalterex.Firmware.Connections;
using Jalterex.Firmware.Connections.Requests;
using Jalterex.Firmware.Conventions;

namespace Jalterex.Firmware.Operations
{
    // Reply to UartBootModeCheckStatusRequest: "<UPDATEFWST>:<code>\r",
    // code 0 = the device can enter UART boot mode.
    internal class UartBootModeCheckStatusOperation : IOperation
    {
        private static readonly Regex ReplyRegex = new Regex("<UPDATEFWST>:(?<Code>-?\\d+)", RegexOptions.Compiled | RegexOptions.CultureInvariant);
        private readonly Connection _connection;

        public UartBootModeCheckStatusOperation(Connection connection)
        {
            _connection = connection;
        }

        public async Task<FirmwareUpdateResult> Execute(CancellationToken cancellationToken)
        {
            // Emptied first so that only the reply to this request is matched.
            _connection.ClearBuffer();
            if (!await _connection.WritePacket(new UartBootModeCheckStatusRequest(), _connection.CR, Constants.WaitUARTBootModeTimeout, cancellationToken))
            {
                return new FirmwareUpdateResult(FirmwareUpdateResultType.CantReadWrite, "No reply to the UART boot mode check");
            }

            var match = ReplyRegex.Match(_connection.Buffer);
            int code;
            // A missing tag, or a value that does not fit in an int, leaves the raw buffer as the
            // result's detail.
            if (!match.Success || !int.TryParse(match.Groups["Code"].Value, NumberStyles.Integer, Globalization.FormatProvider, out code))
            {
                return new FirmwareUpdateResult(FirmwareUpdateResultType.CantReadWrite, _connection.Buffer);
            }

            // Any other status, for example '<UPDATEFWST>:-1', gives UartBootModeFailed carrying
            // the number -1 itself, not the reply text.
            return code == 0
                ? FirmwareUpdateResult.Ok()
                : new FirmwareUpdateResult(FirmwareUpdateResultType.UartBootModeFailed, code);
        }
    }
}
