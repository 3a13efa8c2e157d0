/*
 * Parses the reply to a file download request into a DownloadItem, then collects the file's chunks
 * into one byte array. The parser reads a payload at fixed offsets. Parameter 1 must give answer
 * type 2 and parameter 2 gives a return code. On code 0, parameters 4 to 7 give the packet count,
 * chunk size, file size and CRC bytes, and every other code maps to a failure message.
 * DownloadItem takes chunks through AddChunck, assembles the file once the chunk count matches,
 * and reports missing chunk ids and whether the size and CRC16 agree.
 */
using System;
using System.Linq;
using UI.Core.Helpers.Enums.FileManagement;
using SerialPortWrapper;
using Jalterex.Functional;

namespace UI.Core.Communication.Responses.AdvancedResponses.Parsers
{
    /// <summary>
    /// Every field check that fails returns the same "Invalid response" text, so the message
    /// doesn't say which field was wrong.
    /// </summary>
    public sealed class FileDownloadAckParser : IResponseParser<Result<DownloadItem>>
    {
        private readonly AdvancedResponse _response;
        public FileDownloadAckParser(AdvancedResponse response)
        {
            _response = response;
        }

        public Result<DownloadItem> GetValue()
        {
            if (_response == null || !_response.IsValid)
            {
                return Result.Fail<DownloadItem>("Invalid response");
            }

            var shortConverter = ByteToValueConverterFactory.Default.Get<short>();
            var ushortConverter = ByteToValueConverterFactory.Default.Get<ushort>();
            var uintConverter = ByteToValueConverterFactory.Default.Get<uint>();

            #region Id
            var idBytes = new byte[2];
            // Each parameter is a two-byte id, one skipped byte, then its value, so the offsets
            // are fixed: id at 0-1 and answer type at 3.
            Buffer.BlockCopy(_response.Payload, 0, idBytes, 0, 2);
            var id = (short)shortConverter.Convert(idBytes);
            if (id != 1)
            {
                return Result.Fail<DownloadItem>("Invalid response");
            }
            #endregion

            #region Answer Type

            var answerType = _response.Payload[3];
            if (answerType != 2)
            {
                return Result.Fail<DownloadItem>("Invalid response");
            }
            #endregion

            #region Command ID

            // The second parameter's id sits at 4-5.
            var commandIdBytes = new byte[2];
            Buffer.BlockCopy(_response.Payload, 4, commandIdBytes, 0, 2);
            var commandId = (short)shortConverter.Convert(commandIdBytes);
            if (commandId != 2)
            {
                return Result.Fail<DownloadItem>("Invalid response");
            }
            #endregion

            #region Return code

            // The return code sits at offset 7, after the skipped byte at 6.
            var returnCode = _response.Payload[7];

            // Code 2 has no case of its own, so it falls to the default message together with any
            // unknown code.
            switch (returnCode)
            {
                case 0:
                    {
                        #region Download item packets

                        var packetsIdBytes = new byte[2];
                        Buffer.BlockCopy(_response.Payload, 8, packetsIdBytes, 0, 2);
                        var packetsId = (short)shortConverter.Convert(packetsIdBytes);
                        if (packetsId != 4)
                        {
                            return Result.Fail<DownloadItem>("Invalid response");
                        }
                        var expeptedPacketsBytes = new byte[4];
                        // The packet count is four bytes at 11-14, after its id at 8-9 and the
                        // skipped byte at 10.
                        Buffer.BlockCopy(_response.Payload, 11, expeptedPacketsBytes, 0, 4);
                        var expeptedPackets = (uint)uintConverter.Convert(expeptedPacketsBytes);
                        #endregion

                        #region Chunk size 
                        var chunkSizeIdBytes = new byte[2];
                        Buffer.BlockCopy(_response.Payload, 15, chunkSizeIdBytes, 0, 2);
                        var chunkSizeId = (short)shortConverter.Convert(chunkSizeIdBytes);
                        if (chunkSizeId != 5)
                        {
                            return Result.Fail<DownloadItem>("Invalid response");
                        }

                        var chunkSizeBytes = new byte[2];
                        // The chunk size id is at 15-16, the skipped byte at 17, and the two-byte
                        // value at 18-19.
                        Buffer.BlockCopy(_response.Payload, 18, chunkSizeBytes, 0, 2);
                        var chunkSize = (ushort)ushortConverter.Convert(chunkSizeBytes);
                        #endregion

                        #region File total size
                        var sizeIdBytes = new byte[2];
                        Buffer.BlockCopy(_response.Payload, 20, sizeIdBytes, 0, 2);
                        var sizeId = (short)shortConverter.Convert(sizeIdBytes);
                        if (sizeId != 6)
                        {
                            return Result.Fail<DownloadItem>("Invalid response");
                        }

                        var sizeBytes = new byte[2];
                        // Only two bytes, 23-24, are read for the file size, so the size handed to
                        // DownloadItem is at most 65535.
                        Buffer.BlockCopy(_response.Payload, 23, sizeBytes, 0, 2);

                        #endregion

                        #region File crc
                        var crcIdBytes = new byte[2];
                        Buffer.BlockCopy(_response.Payload, 25, crcIdBytes, 0, 2);
                        var crcId = (short)shortConverter.Convert(crcIdBytes);
                        if (crcId != 7)
                        {
                            return Result.Fail<DownloadItem>("Invalid response");
                        }

                        var crcBytes = new byte[4];
                        // The CRC takes four bytes at 28-31, and DownloadItem later uses only the
                        // last two of them.
                        Buffer.BlockCopy(_response.Payload, 28, crcBytes, 0, 4);
                        #endregion
                        var item = new DownloadItem(expeptedPackets, chunkSize, (ushort)ushortConverter.Convert(sizeBytes), crcBytes);
                        return Result.Ok(item);
                    }
                case 1:
                    {
                        return Result.Fail<DownloadItem>("General error");
                    }
                case 3:
                    {
                        return Result.Fail<DownloadItem>("File was not found");
                    }
                case 4:
                    {
                        return Result.Fail<DownloadItem>("Wrong download path was specified");
                    }
                case 5:
                    {
                        return Result.Fail<DownloadItem>("One or more incorrect parameters were passed");
                    }

                default:
                    return Result.Fail<DownloadItem>($"Unexpected return code was received. Code ID - {returnCode}, command ID - 0x0029");
            }
            #endregion
        }
    }

    public class DownloadItem
    {
        private readonly byte[] _crcBytes;
        private byte[] _fileBytes;
        public uint ExpectedChunkCount { get; private set; }
        public ushort ChunckSize { get; private set; }
        public uint FileSize { get; private set; }

        /// <summary>
        /// Reads the last two stored CRC bytes, which are bytes 2 and 3 of the four taken from the
        /// reply.
        /// </summary>
        public ushort Crc => EndianBitConverter.ToUInt16(_crcBytes, _crcBytes.Length - 2);

        public DownloadItem(uint expectedPacketsCount, ushort chunckSize, uint fileSize, byte[] crc)
        {
            Chunks = new System.Collections.Generic.List<DownloadChunk>();
            ExpectedChunkCount = expectedPacketsCount;
            ChunckSize = chunckSize;
            FileSize = fileSize;
            _crcBytes = crc;
        }

        /// <summary>
        /// File size 0 makes IsValid skip the CRC check for an item built this way.
        /// </summary>
        public DownloadItem(uint expectedPacketsCount, ushort chunckSize)
            : this(expectedPacketsCount, chunckSize, 0, new byte[2])
        {
        }

        public System.Collections.Generic.List<DownloadChunk> Chunks { get; private set; }

        /// <summary>
        /// Every chunk is appended, duplicates included, and each one counts toward the total.
        /// BuildFile runs only at the moment the count equals ExpectedChunkCount, so chunks added
        /// after that leave the built array as it was.
        /// </summary>
        public void AddChunck(DownloadChunk chunk)
        {
            Chunks.Add(chunk);
            if (HaveAllChunks)
            {
                BuildFile();
            }
        }

        private void BuildFile()
        {
            // Chunks are joined in ascending Id order, whatever order they arrived in. For
            // example, chunk 2 (250 bytes) arriving before chunk 1 (250 bytes) still gives a
            // 500-byte array with chunk 1 first.
            var totalLength = Chunks.Sum(x => x.Length);
            _fileBytes = new byte[totalLength];
            var offset = 0;
            foreach (var chunk in Chunks.OrderBy(x => x.Id))
            {
                Buffer.BlockCopy(chunk.ChunckBytes, 0, _fileBytes, offset, chunk.Length);
                offset += chunk.Length;
            }
        }

        public bool CrcValid
        {
            get
            {
                // Compares the CRC16 of the assembled bytes with the stored value, so the result
                // means something only after BuildFile has run.
                var crc = Crc16.ComputeChecksum(_fileBytes);
                return crc == Crc;
            }
        }

        public byte[] FileBytes
        {
            get
            {
                // With no chunks an empty array is returned, but with some chunks and not all of
                // them _fileBytes is still null.
                if (Chunks.Count == 0)
                {
                    return new byte[]
                    {
                    };
                }
                return _fileBytes;
            }
        }

        public bool HaveAllChunks
        {
            get { return Chunks.Count == ExpectedChunkCount; }
        }

        public System.Collections.Generic.List<int> MissingChunks
        {
            get
            {
                var result = new System.Collections.Generic.List<int>();
                if (HaveAllChunks)
                {
                    return result;
                }
                // Ids are expected to run from 1 to ExpectedChunkCount. With 3 expected and ids 1
                // and 3 present, the result is [2].
                for (var i = 1; i < ExpectedChunkCount + 1; i++)
                {
                    if (Chunks.FirstOrDefault(x => x.Id == i) == null)
                    {
                        result.Add(i);
                    }
                }
                return result;
            }
        }

        public bool IsValid
        {
            // With FileSize 0 the short-circuit skips the CRC computation, so an empty file is
            // valid once its chunk count and length match.
            get { return HaveAllChunks && MissingChunks.Count == 0 && FileBytes.Length == FileSize && (FileSize == 0 || CrcValid); }
        }
    }
}
