using Jalterex.Functional;

namespace Jalterex.Firmware.Operations
{
    // Ends the wait for a reply when the device aborts the YModem transfer (two CANs in a row)
    // or asks for the packet again (a NAK as the last byte received).
    internal class CancellationChecker
    {
        private const byte Nak = 0x15;
        private const byte Can = 0x18;

        public Result IsNotCanceled(byte[] buffer, int length)
        {
            // Only the last byte is tested for NAK. An earlier NAK followed by other bytes does
            // not fail.
            if (length > 0 && buffer[length - 1] == Nak)
            {
                return Result.Fail("Packet not acknowledged by the device");
            }

            // Starting at 1 lets the test look one byte back. A single CAN never fails.
            for (var i = 1; i < length; i++)
            {
                if (buffer[i - 1] == Can && buffer[i] == Can)
                {
                    return Result.Fail("Transmission cancelled by the device");
                }
            }

            return Result.Ok();
        }
    }
}
