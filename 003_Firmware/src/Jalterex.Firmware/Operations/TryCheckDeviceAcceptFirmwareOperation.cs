/*
 * Asks the device whether it will take the loaded firmware and maps its numeric answer onto a
 * FirmwareUpdateResult. No reply, or a reply that cannot be read, becomes CantReadWrite. A nonzero
 * code becomes FirmwareNotAccepted, carrying that code as a Transmission.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Jalterex.Firmware.Connections;
using Jalterex.Firmware.Connections.Requests;
using Jalterex.Firmware.Conventions;

namespace Jalterex.Firmware.Operations
{
    // Reply to FirmwareCheckRequest: "<UPDQUERY>:<code>\r",
    // code 0 = the device accepts the firmware, any other code is a Transmission refusal.
    internal class TryCheckDeviceAcceptFirmwareOperation : IOperation
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(TryCheckDeviceAcceptFirmwareOperation));
        private static readonly Regex ReplyRegex = new Regex("<UPDQUERY>:(?<Code>-?\\d+)", RegexOptions.Compiled | RegexOptions.CultureInvariant);
        /// <summary>
        /// This request's own reply timeout, used instead of the shared Constants timeouts.
        /// </summary>
        private const int ResponseTimeout = 5000;
        private readonly FrameContainer _container;
        private readonly Device _device;
        private readonly Connection _connection;

        public TryCheckDeviceAcceptFirmwareOperation(FrameContainer container, Device device, Connection connection)
        {
            _container = container;
            _device = device;
            _connection = connection;
        }

        public async Task<FirmwareUpdateResult> Execute(CancellationToken cancellationToken)
        {
            // Clearing first keeps an earlier reply from matching the regex below.
            _connection.ClearBuffer();
            if (!await _connection.WritePacket(new FirmwareCheckRequest(_container), _connection.CR, ResponseTimeout, cancellationToken))
            {
                return new FirmwareUpdateResult(FirmwareUpdateResultType.CantReadWrite, "No reply to the firmware check");
            }

            var match = ReplyRegex.Match(_connection.Buffer);
            int code;
            // The reply is searched for anywhere in the buffer. Text with no <UPDQUERY>:number, or
            // a number too large for an int, is handed back raw in the result.
            if (!match.Success || !int.TryParse(match.Groups["Code"].Value, NumberStyles.Integer, Globalization.FormatProvider, out code))
            {
                return new FirmwareUpdateResult(FirmwareUpdateResultType.CantReadWrite, _connection.Buffer);
            }

            // For example, '<UPDQUERY>:2' gives WrongFirmwareVersion; a code outside the enum,
            // such as 9, is still cast and logs as 9.
            if (code != (int) Transmission.Accepted)
            {
                Log.ErrorFormat("Device {0} does not accept the firmware: {1}", _device, (Transmission) code);
                return new FirmwareUpdateResult(FirmwareUpdateResultType.FirmwareNotAccepted, (Transmission) code);
            }

            return FirmwareUpdateResult.Ok();
        }
    }
}
