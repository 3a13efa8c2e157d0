/*
 * Decodes a payload of property records into a list of id/value pairs. Parsing starts after the
 * first two payload bytes and walks records until PayloadLength is reached. Each record is a
 * 2-byte property id, then a type byte that picks a converter from the shared factory, then an
 * optional length byte, then the value bytes.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using log4net;
using SerialPortWrapper;
using SerialPortWrapper.Response;

namespace UI.Core.Communication.Responses.AdvancedResponses.Parsers
{
    internal sealed class BleServicesParser : IResponseParser<List<ResponseValue>>
    {
        private readonly AdvancedResponse _response;

        public BleServicesParser(AdvancedResponse response)
        {
            _response = response;
        }

        public List<ResponseValue> GetValue()
        {
            var result = new List<ResponseValue>();

            // The first two payload bytes are skipped and never read.
            int index = 2;

            var data = _response.Payload;

            var dataLength = _response.PayloadLength;

            while (index < dataLength)
            {
                var property = EndianBitConverter.ToUInt16(data, index);

                index += 2;

                byte typeOfData = data[index++];

                var converter = ByteToValueConverterFactory.Default.Get(typeOfData);

                // An unknown type byte ends parsing at once, because the value's size cannot be
                // known; the records decoded so far are returned.
                if (!converter.CanConvert)
                {
                    return result;
                }

                // A converter Size of 0 marks a variable-length value whose byte count follows the
                // type byte. For example, a 3-byte value uses 2+1+1+3 = 7 bytes, and a fixed
                // 4-byte value uses 2+1+4 = 7.
                int propertySize = converter.Size == 0 ?
                    data[index++] : converter.Size;

                var toConvert = new byte[propertySize];

                Buffer.BlockCopy(data, index, toConvert, 0, propertySize);

                index += propertySize;

                var value = converter.Convert(toConvert);

                Log.DebugFormat("id: {0}, type: {1}, bytes: {2}, value: {3}", property, converter.Type.Name,
                       BitConverter.ToString(toConvert), value);

                result.Add(new ResponseValue(property, value));
            }

            return result;
        }

        // Log
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
