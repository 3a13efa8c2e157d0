namespace Jalterex.Firmware.YModem
{
    // CRC-16/XMODEM (CCITT polynomial 0x1021, initial value 0), the check YModem puts after each block.
    internal static class Crc16Ccitt
    {
        private const int Polynomial = 0x1021;

        public static ushort Compute(byte[] data)
        {
            var crc = 0;
            foreach (var b in data)
            {
                // Each byte enters at the top of the 16 bits. The ASCII "123456789" gives 0x31C3.
                crc ^= b << 8;
                for (var bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 0x8000) != 0 ? (crc << 1) ^ Polynomial : crc << 1;
                }
            }

            // The cast drops the bits shifted above bit 15.
            return (ushort) crc;
        }
    }
}
