/*
 * Turns one download data reply into a DownloadChunk. The first four payload bytes are the chunk
 * id, and everything after them is the chunk data.
 */
using UI.Core.Helpers.Enums.FileManagement;
using System;
using Jalterex.Functional;

namespace UI.Core.Communication.Responses.AdvancedResponses.Parsers
{
    public class FileDownloadChunkParser : IResponseParser<Result<DownloadChunk>>
    {
        private readonly AdvancedResponse _response;
        public FileDownloadChunkParser(AdvancedResponse response)
        {
            _response = response;
        }

        public Result<DownloadChunk> GetValue()
        {
            if (_response == null || !_response.IsValid)
            {
                return Result.Fail<DownloadChunk>("Invalid response");
            }

            var converter = ByteToValueConverterFactory.Default.Get<uint>();

            #region ID
            var idBytes = new byte[4];
            Buffer.BlockCopy(_response.Payload, 0, idBytes, 0, 4);
            var id = (uint)converter.Convert(idBytes);
            #endregion

            // Example: a 254-byte payload gives an id from bytes 0-3 and 250 data bytes, while a
            // payload shorter than 4 bytes makes the array length negative and throws.
            var chunkBytes = new byte[_response.PayloadLength - 4];

            Buffer.BlockCopy(_response.Payload, 4, chunkBytes, 0, chunkBytes.Length);

            var chunck = new DownloadChunk(id, chunkBytes);
            return Result.Ok(chunck);
        }
    }

    public class DownloadChunk
    {
        public uint Id { get; set; }
        public byte[] ChunckBytes { get; set; }

        public DownloadChunk(uint id, byte[] chunckBytes)
        {
            Id = id;
            ChunckBytes = chunckBytes;
        }

        /// <summary>
        /// A null byte array counts as length 0 instead of throwing.
        /// </summary>
        public int Length => ChunckBytes != null ? ChunckBytes.Length : 0;
    }
}
