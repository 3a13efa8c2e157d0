/*
 * Computes a 16-bit CRC over a byte array, least significant bit first, using a 256-entry lookup
 * table that the static constructor fills once before first use.
 */
namespace UI.Core.Communication 
{
    public static class Crc16 
    {
        #region Constants

        const ushort polynomial = 0xA001;

        #endregion

        #region Fields

        static readonly ushort[] table = new ushort[256];

        #endregion

        #region Methods Public

        public static ushort ComputeChecksum(byte[] bytes) 
        {
            // Starts at zero and applies no final XOR, so an empty array returns 0.
            ushort crc = 0;
            for (int i = 0; i < bytes.Length; ++i) 
            {
                // The low byte of the running CRC XOR the input byte selects the table entry, and
                // the remaining high byte is shifted down and folded in.
                byte index = (byte) (crc ^ bytes[i]);
                crc = (ushort) ((crc >> 8) ^ table[index]);
            }
            return crc;
        }

        #endregion

        #region Constructors

        static Crc16() 
        {
            for (ushort i = 0; i < table.Length; ++i) 
            {
                ushort value = 0;
                ushort temp = i;
                for (byte j = 0; j < 8; ++j) 
                {
                    if (((value ^ temp) & 0x0001) != 0) 
                    {
                        value = (ushort)((value >> 1) ^ polynomial);
                    }
                    else 
                    {
                        value >>= 1;
                    }
                    temp >>= 1;
                }
                table[i] = value;
            }
        }

        #endregion
    }
}
