/*
 * Turns accelerometer reply frames into one flat list of X/Y/Z samples. AccResultParser walks the
 * responses in order and appends the samples that AccResult.Parse reads from each payload.
 * AccResult holds one sample and prints it as x;y;z.
 */
using System.Collections.Generic;
using Jalterex.Functional;
using SerialPortWrapper;

namespace UI.Core.Communication.Responses.AdvancedResponses.Parsers
{
    /// <summary>
    /// Accelerometer samples of GetAccResult replies: each payload is a run of [i16 x][i16 y][i16 z], big-endian
    /// </summary>
    public class AccResultParser : IResponseParser<Result<List<AccResult>>>
    {
        private readonly List<AdvancedResponse> _responses;

        public AccResultParser(List<AdvancedResponse> responses)
        {
            _responses = responses;
        }

        public Result<List<AccResult>> GetValue()
        {
            // A null list fails the result, but an empty list gives an empty successful result.
            if (_responses == null)
            {
                return Result.Fail<List<AccResult>>("No accelerometer data");
            }

            var results = new List<AccResult>();
            foreach (var response in _responses)
            {
                // A single null or invalid frame fails the whole result, so samples read from
                // earlier frames are discarded and no partial list is returned.
                if (response == null || !response.IsValid)
                {
                    return Result.Fail<List<AccResult>>("Invalid accelerometer data response");
                }

                results.AddRange(AccResult.Parse(response.Payload));
            }

            return Result.Ok(results);
        }
    }

    public class AccResult
    {
        public const int Size = 6;

        public AccResult(short x, short y, short z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public short X { get; private set; }

        public short Y { get; private set; }

        public short Z { get; private set; }

        public static List<AccResult> Parse(byte[] bytes)
        {
            var results = new List<AccResult>();
            // Reads only whole 6-byte samples: a 14-byte payload gives samples at offsets 0 and 6,
            // and its last 2 bytes are dropped.
            for (var index = 0; index + Size <= bytes.Length; index += Size)
            {
                results.Add(new AccResult(EndianBitConverter.ToInt16(bytes, index), EndianBitConverter.ToInt16(bytes, index + 2), EndianBitConverter.ToInt16(bytes, index + 4)));
            }

            return results;
        }

        public override string ToString()
        {
            return $"{X};{Y};{Z}";
        }
    }
}
