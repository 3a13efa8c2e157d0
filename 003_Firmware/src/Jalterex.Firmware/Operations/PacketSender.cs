/*
 * Holds the retry loop for the YModem packet steps. It calls the supplied send function, and on a
 * failure it inspects what the device wrote back to decide whether to give up or send again.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Jalterex.Firmware.Connections;
using Jalterex.Firmware.Conventions;
using Jalterex.Functional;

namespace Jalterex.Firmware.Operations
{
    // Sends one YModem packet until the device acknowledges it: a NAK or no answer means send again
    // (at most MaxAttempts times), two CANs mean the device gave up.
    internal static class PacketSender
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(PacketSender));
        private const int MaxAttempts = 4;
        private const char Nak = '\x15';
        private const string CanSequence = "\x18\x18";

        public static async Task<FirmwareUpdateResult> Send(Connection connection, Func<Task<Result>> send,
            string packetName, CancellationToken cancellationToken)
        {
            var error = string.Empty;
            for (var attempt = 1; attempt <= MaxAttempts; attempt++)
            {
                // Clearing before each attempt leaves only this attempt's reply in Buffer, so a
                // NAK or CAN pair from an earlier try is not read again.
                connection.ClearBuffer();
                var result = await send();
                if (result.IsSuccess)
                {
                    return FirmwareUpdateResult.Ok();
                }

                var received = connection.Buffer;
                if (received.Contains(CanSequence))
                {
                    return new FirmwareUpdateResult(FirmwareUpdateResultType.GeneralTransmissionError,
                        string.Format("Device cancelled the transmission at {0}", packetName));
                }

                // Cancellation is checked only after a failed attempt; a successful send returns
                // Ok even if the token was cancelled meanwhile.
                if (cancellationToken.IsCancellationRequested)
                {
                    return new FirmwareUpdateResult(FirmwareUpdateResultType.Cancelled);
                }

                // The last attempt's reason ends up in the final message; for example, a reply
                // ending in NAK on all four tries gives 'Packet 3 of 8 not acknowledged: NAK'.
                error = received.EndsWith(Nak.ToString()) ? "NAK" : result.Error;
                Log.WarnFormat("{0} not acknowledged ({1}), attempt {2} of {3}", packetName, error, attempt, MaxAttempts);
            }

            return new FirmwareUpdateResult(FirmwareUpdateResultType.GeneralTransmissionError,
                string.Format("{0} not acknowledged: {1}", packetName, error));
        }
    }
}
