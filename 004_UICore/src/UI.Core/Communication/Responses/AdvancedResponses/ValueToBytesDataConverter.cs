/*
 * Picks a byte converter for T at construction from a table covering the built-in numeric types
 * and string. Multi-byte values go through EndianBitConverter, while byte and sbyte become a
 * single byte. For any other T, no converter is found.
 */
using System;
using System.Collections;
using System.Text;
using SerialPortWrapper;

namespace UI.Core.Communication.Responses.AdvancedResponses
{
    public class ValueToBytesDataConverter<T>
    {
        private readonly ValueToBytesConverter<T> _valueToBytesConverter;
        /// <summary>
        /// The table is an instance field, so each new converter builds its own copy of all eleven
        /// entries.
        /// </summary>
        private readonly Hashtable _convertersHashtable = new Hashtable
        {
            {typeof (byte), new ValueToBytesConverter<byte>(value=>new[] {value})},
            {typeof (sbyte), new ValueToBytesConverter<sbyte>(value=>new[] {(byte)value})},
            {typeof (short), new ValueToBytesConverter<short>(value=>EndianBitConverter.GetBytes(value))},
            {typeof (ushort), new ValueToBytesConverter<ushort>(value=>EndianBitConverter.GetBytes(value))},
            {typeof (int), new ValueToBytesConverter<int>(value=>EndianBitConverter.GetBytes(value))},
            {typeof (uint), new ValueToBytesConverter<uint>(value=>EndianBitConverter.GetBytes(value))},
            {typeof (long), new ValueToBytesConverter<long>(value=>EndianBitConverter.GetBytes(value))},
            {typeof (ulong), new ValueToBytesConverter<ulong>(value=>EndianBitConverter.GetBytes(value))},
            {typeof (float), new ValueToBytesConverter<float>(value=>EndianBitConverter.GetBytes(value))},
            {typeof (double), new ValueToBytesConverter<double>(value=>EndianBitConverter.GetBytes(value))},
            {typeof (string), new ValueToBytesConverter<string>(value=>EndianBitConverter.GetBytes(value))},
        };

        public bool CanConvert
        {
            get { return _valueToBytesConverter != null; }
        }

        public Type Type
        {
            get
            {
                // Type throws for an unsupported T, so check CanConvert first.
                if (_valueToBytesConverter == null)
                {
                    throw new NullReferenceException("converter");
                }

                return _valueToBytesConverter.Type;
            }
        }

        public ValueToBytesDataConverter()
        {
            // The as cast gives null when typeof(T) has no entry, which leaves the instance unable
            // to convert.
            _valueToBytesConverter = _convertersHashtable[typeof(T)] as ValueToBytesConverter<T>;
        }

        public byte[] Convert(T data)
        {
            // An unsupported T yields null here rather than an exception, unlike the Type
            // property.
            if (_valueToBytesConverter == null)
            {
                return null;
            }

            return _valueToBytesConverter.Convert(data);
        }
    }
}
