/*
 * Decodes the payload of a binary status reply into a list of id/value pairs. GetValues walks the
 * payload as repeated records of a two-byte id, a one-byte type code, an optional length byte and
 * the value bytes. Each value is converted by the converter that its type code selects.
 */
using SerialPortWrapper;
using SerialPortWrapper.Response;
using System;
using System.Collections.Generic;
using System.Reflection;
using log4net;

namespace UI.Core.Communication.Responses.AdvancedResponses 
{
    internal sealed class StatusDataResponse : AdvancedResponse 
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public StatusDataResponse(byte[] bytes) : base(bytes)
        {
        }

        public List<ResponseValue> GetValues()
        {
            var values = new List<ResponseValue>();
            // Decoding starts at index 1, skipping the payload's first byte.
            var byteIndex = 1;
            var bytes = Payload;
            var payloadLength = PayloadLength;
            while (byteIndex < payloadLength)
            {
                var typeId = EndianBitConverter.ToUInt16(bytes, byteIndex);
                byteIndex += 2;
                var byteValue = bytes[byteIndex++];
                var converter = ByteToValueConverterFactory.Default.Get(byteValue);
                // An unknown type code ends decoding and returns the values read so far, because
                // the size of the remaining records cannot be known.
                if (!converter.CanConvert)
                {
                    return values;
                }
                var size = converter.Size;
                // Size 0 marks a variable-length type whose length is the next byte; for example,
                // a length byte of 5 copies the following 5 bytes.
                if (size == 0)
                {
                    size = bytes[byteIndex++];
                }
                var valueBytes = new byte[size];
                Buffer.BlockCopy(bytes, byteIndex, valueBytes, 0, size);
                byteIndex += size;
                var value = converter.Convert(valueBytes);
                Log.DebugFormat("id: {0}, type: {1}, bytes: {2}, value: {3}", typeId, converter.Type.Name, BitConverter.ToString(valueBytes), value);
                values.Add(new ResponseValue(typeId, value));
            }
            return values;
        }
    }
}
