/*
 * Serializes one file management parameter value as a type byte followed by its bytes, and a
 * string also gets a one-byte length. Create looks up the type byte for T in ParameterTypeMap and
 * converts the value to bytes. It uses an empty array when the converter can't convert T.
 */
using System;
using UI.Core.Communication.Responses.AdvancedResponses;

namespace UI.Core.Communication.Models.FileManagement
{
    public abstract class FileManagementParameterValue
    {
        public abstract byte[] ToBytes(); 
        public byte ParameterType { get; set; }
        public byte[] ParameterBytes { get; set; }

        protected FileManagementParameterValue()
        { }
    }

    public class FileManagementParameterValue<T> : FileManagementParameterValue
    {
        public T ParameterValue { get; private set; } 
        
        public override byte[] ToBytes()
        {
            var isString = typeof(T) == typeof(string);
            // Example: a 5-byte string encodes as 7 bytes, in the order type byte, length 5, data,
            // while a 4-byte value encodes as 5 bytes with no length.
            var totalLength = ParameterBytes.Length + (isString ? 2 : 1);
            var bytes = new byte[totalLength];
            bytes[0] = ParameterType;
            if (isString)
            {
                bytes[1] = (byte) ParameterBytes.Length;
            }
            System.Buffer.BlockCopy(ParameterBytes, 0, bytes, isString ? 2 : 1, ParameterBytes.Length);
            return bytes;
        }
        
        public static FileManagementParameterValue Create(T value)
        {
            // For a T missing from the table, FirstOrDefault yields null, and the .Byte access
            // below then throws NullReferenceException.
            var paramType = ParameterTypeMap.GetParameterType<T>();
            var converter = new ValueToBytesDataConverter<T>();
            var isConvertable = converter.CanConvert;
            var keyBytes = isConvertable ? converter.Convert(value) : new byte[]{};
            return new FileManagementParameterValue<T>{ParameterBytes = keyBytes, ParameterType = paramType.Byte, ParameterValue = value};
        }
    }
}
