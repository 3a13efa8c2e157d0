using System;
using System.Collections.Generic;
using Jalterex.Functional;
using SerialPortWrapper;
using SerialPortWrapper.Response;
using UI.Core.Communication.Responses.AdvancedResponses;

namespace UI.Core.Helpers
{
    public static class ResponseValuesHelper
    {
        /// <summary>
        /// Reads [u16 id][u8 type][u8 length if string][value]… (types of ParameterTypeMap) into values keyed by id
        /// </summary>
        public static Result<List<ResponseValue>> ConvertBytesIntoResponseValues(List<byte> bytes)
        {
            var data = bytes.ToArray();
            var values = new List<ResponseValue>();
            var index = 0;
            // Empty input gives Ok with no values. A 4-byte fixed type takes 3 + 4 = 7 bytes; a
            // 5-byte string takes 3 + 1 + 5 = 9.
            while (index < data.Length)
            {
                // Needs the id (2 bytes) and the type (1 byte). Trailing 1 or 2 bytes fail instead
                // of being ignored.
                if (index + 3 > data.Length)
                {
                    return Result.Fail<List<ResponseValue>>($"Truncated value at byte {index}");
                }

                var id = EndianBitConverter.ToUInt16(data, index);
                var converter = ByteToValueConverterFactory.Default.Get(data[index + 2]);
                index += 3;
                // One unknown type fails the whole parse, and values read before it are dropped.
                // index - 1 is the type byte.
                if (!converter.CanConvert)
                {
                    return Result.Fail<List<ResponseValue>>($"Unknown type {data[index - 1]} of value {id}");
                }

                var size = converter.Size;
                // Size 0 means a length byte (0–255) follows. If the data ends right after the
                // type, the value is empty.
                if (size == 0 && index < data.Length)
                {
                    size = data[index++];
                }

                // Catches a length byte that points past the end.
                if (index + size > data.Length)
                {
                    return Result.Fail<List<ResponseValue>>($"Truncated value {id}");
                }

                var valueBytes = new byte[size];
                Buffer.BlockCopy(data, index, valueBytes, 0, size);
                index += size;
                values.Add(new ResponseValue((int)id, converter.Convert(valueBytes)));
            }

            return Result.Ok(values);
        }
    }
}
