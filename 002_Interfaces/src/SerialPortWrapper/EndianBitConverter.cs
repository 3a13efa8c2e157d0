/*
 * Reads and writes integers most significant byte first, whatever the machine's byte order.
 * Integer conversions go through the shift loops ReadBigEndian and WriteBigEndian, which do not
 * depend on BitConverter.IsLittleEndian. Float and double take the platform's BitConverter bytes
 * and reverse them only on a little-endian machine.
 */
using System;
using System.Text;

namespace SerialPortWrapper
{
    // Big-endian (network order) conversions of the advanced protocol; strings are ASCII.
    public static class EndianBitConverter
    {
        /// <summary>
        /// The u16 bits are reinterpreted as signed: bytes FF FE read as 65534, which the cast
        /// turns into -2.
        /// </summary>
        public static short ToInt16(byte[] value, int startIndex)
        {
            return (short)ToUInt16(value, startIndex);
        }

        public static ushort ToUInt16(byte[] value, int startIndex)
        {
            return (ushort)ReadBigEndian(value, startIndex, 2);
        }

        public static uint ToUInt32(byte[] value, int startIndex)
        {
            return (uint)ReadBigEndian(value, startIndex, 4);
        }

        /// <summary>
        /// A negative short becomes its two's-complement bytes: -2 gives FF FE.
        /// </summary>
        public static byte[] GetBytes(short value)
        {
            return WriteBigEndian((ushort)value, 2);
        }

        public static byte[] GetBytes(ushort value)
        {
            return WriteBigEndian(value, 2);
        }

        public static byte[] GetBytes(int value)
        {
            return WriteBigEndian((uint)value, 4);
        }

        public static byte[] GetBytes(uint value)
        {
            return WriteBigEndian(value, 4);
        }

        public static byte[] GetBytes(long value)
        {
            return WriteBigEndian((ulong)value, 8);
        }

        public static byte[] GetBytes(ulong value)
        {
            return WriteBigEndian(value, 8);
        }

        public static byte[] GetBytes(float value)
        {
            return Reversed(BitConverter.GetBytes(value));
        }

        public static byte[] GetBytes(double value)
        {
            return Reversed(BitConverter.GetBytes(value));
        }

        public static byte[] GetBytes(string value)
        {
            // A null string gives an empty array rather than throwing.
            return Encoding.ASCII.GetBytes(value ?? string.Empty);
        }

        /// <summary>
        /// Throws when startIndex + size runs past the array end, for example a 4-byte read at
        /// index 3 of a 6-byte array. Each step shifts the total left by 8 and ORs in the next
        /// byte, so 12 34 becomes 0x12 and then 0x1234.
        /// </summary>
        private static ulong ReadBigEndian(byte[] value, int startIndex, int size)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            if (startIndex < 0 || startIndex + size > value.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(startIndex));
            }

            ulong result = 0;
            for (var i = 0; i < size; i++)
            {
                result = (result << 8) | value[startIndex + i];
            }

            return result;
        }

        /// <summary>
        /// Fills from the last byte back, taking the low 8 bits each time: 0x1234 with size 2 gives
        /// 12 34. Signed values arrive cast to unsigned, so they keep their two's-complement bytes.
        /// </summary>
        private static byte[] WriteBigEndian(ulong value, int size)
        {
            var bytes = new byte[size];
            for (var i = size - 1; i >= 0; i--)
            {
                bytes[i] = (byte)value;
                value >>= 8;
            }

            return bytes;
        }

        /// <summary>
        /// BitConverter gives the machine's order. Reversing the fresh array in place on a
        /// little-endian machine puts the most significant byte first; on a big-endian machine the
        /// bytes are already in that order.
        /// </summary>
        private static byte[] Reversed(byte[] bytes)
        {
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }

            return bytes;
        }
    }
}
