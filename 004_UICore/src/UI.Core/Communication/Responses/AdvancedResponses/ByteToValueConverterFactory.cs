/*
 * Maps a type byte from a reply to a converter. Get(byte) asks ParameterTypeMap for the .NET type
 * and then picks the converter registered for that type. Each converter knows how many bytes its
 * value takes, and ReadParameters uses that count to slice the payload before calling Convert. A
 * type with no entry, or a type byte the map does not know, gets the shared Unknown converter,
 * whose CanConvert is false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SerialPortWrapper;

namespace UI.Core.Communication.Responses.AdvancedResponses
{
    /// <summary>
    /// Converters from big-endian bytes to values, by the type byte of ParameterTypeMap (the reverse of ValueToBytesDataConverter)
    /// </summary>
    public sealed class ByteToValueConverterFactory
    {
        public static readonly ByteToValueConverterFactory Default = new ByteToValueConverterFactory();

        /// <summary>
        /// It has no function, so CanConvert is false and Convert throws; ReadParameters stops
        /// parsing when it meets this converter.
        /// </summary>
        private static readonly ByteToValueConverter Unknown = new ByteToValueConverter(null, 0, null);

        /// <summary>
        /// Integers are read big-endian. The signed 32-bit entry reinterprets the unsigned value,
        /// so FF FF FF FE gives -2 in the default unchecked context.
        /// </summary>
        private readonly List<ByteToValueConverter> _converters = new List<ByteToValueConverter>
        {
            new ByteToValueConverter(typeof(byte), 1, bytes => bytes[0]),
            new ByteToValueConverter(typeof(sbyte), 1, bytes => (sbyte)bytes[0]),
            new ByteToValueConverter(typeof(short), 2, bytes => EndianBitConverter.ToInt16(bytes, 0)),
            new ByteToValueConverter(typeof(ushort), 2, bytes => EndianBitConverter.ToUInt16(bytes, 0)),
            new ByteToValueConverter(typeof(int), 4, bytes => (int)EndianBitConverter.ToUInt32(bytes, 0)),
            new ByteToValueConverter(typeof(uint), 4, bytes => EndianBitConverter.ToUInt32(bytes, 0)),
            new ByteToValueConverter(typeof(long), 8, bytes => (long)ToUInt64(bytes)),
            new ByteToValueConverter(typeof(ulong), 8, bytes => ToUInt64(bytes)),
            new ByteToValueConverter(typeof(float), 4, bytes => BitConverter.ToSingle(HostOrder(bytes), 0)),
            new ByteToValueConverter(typeof(double), 8, bytes => BitConverter.ToDouble(HostOrder(bytes), 0)),
            new ByteToValueConverter(typeof(string), 0, bytes => Encoding.ASCII.GetString(bytes)),
            new ByteToValueConverter(typeof(byte[]), 0, bytes => bytes),
        };

        public ByteToValueConverter Get(byte parameterType)
        {
            var type = ParameterTypeMap.GetParameterType(parameterType);
            return type == null ? Unknown : Get(type.Type);
        }

        public ByteToValueConverter Get<T>()
        {
            return Get(typeof(T));
        }

        private ByteToValueConverter Get(Type type)
        {
            return _converters.FirstOrDefault(x => x.Type == type) ?? Unknown;
        }

        private static ulong ToUInt64(byte[] bytes)
        {
            // Bytes 0 to 3 form the high half and bytes 4 to 7 the low half, so 00 00 00 01 00 00
            // 00 02 gives 4294967298.
            return ((ulong)EndianBitConverter.ToUInt32(bytes, 0) << 32) | EndianBitConverter.ToUInt32(bytes, 4);
        }

        private static byte[] HostOrder(byte[] bytes)
        {
            // BitConverter reads host byte order, so on little-endian hosts a reversed copy is
            // passed, and copying leaves the caller's array unchanged. The float 1.0 arrives as 3F
            // 80 00 00 and is read from 00 00 80 3F.
            var copy = (byte[])bytes.Clone();
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(copy);
            }

            return copy;
        }
    }

    public sealed class ByteToValueConverter
    {
        private readonly Func<byte[], object> _func;

        public ByteToValueConverter(Type type, int size, Func<byte[], object> func)
        {
            Type = type;
            Size = size;
            _func = func;
        }

        public bool CanConvert
        {
            get { return _func != null; }
        }

        /// <summary>
        /// Number of bytes of a value; 0 = the value is preceded by its length (u8)
        /// </summary>
        public int Size { get; private set; }

        public Type Type { get; private set; }

        public object Convert(byte[] bytes)
        {
            if (_func == null)
            {
                throw new InvalidOperationException("No converter");
            }

            // The bytes go to the function with no length check. The fixed-size functions index
            // into the array, so a shorter array throws.
            return _func(bytes);
        }
    }
}
