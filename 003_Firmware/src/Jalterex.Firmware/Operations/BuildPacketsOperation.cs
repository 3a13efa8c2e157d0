/*
 * Builds the whole YModem packet list from the container's image up front and returns it as an
 * already completed task: a header packet, one packet per 1024 bytes of image, then the closing
 * empty block. A missing or empty image yields a failed Result instead. The device is used only in
 * the debug log line. The header is numbered 0 and data blocks count from 1, wrapping modulo 256
 * through the byte casts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Jalterex.Firmware.Conventions;
using Jalterex.Firmware.YModem;
using Jalterex.Functional;

namespace Jalterex.Firmware.Operations
{
    // YModem-1K: block 0 ("<file name>\0<size>\0"), 1024-byte data blocks padded with 0x1A,
    // then an empty block 0 that ends the batch. Each block: SOH|STX, number, 255 - number, data, CRC16 (high byte first).
    internal class BuildPacketsOperation : IOperation<List<PacketBuffer>>
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(BuildPacketsOperation));
        private const byte Soh = 0x01;
        private const byte Stx = 0x02;
        private const byte Padding = 0x1A;
        private readonly FrameContainer _container;
        private readonly Device _device;
        private readonly FileInfo _fileInfo;

        public BuildPacketsOperation(FrameContainer container, Device device, FileInfo fileInfo)
        {
            _container = container;
            _device = device;
            _fileInfo = fileInfo;
        }

        public Task<Result<List<PacketBuffer>>> Execute(CancellationToken cancellationToken)
        {
            if (_container == null || _container.Image == null || _container.Image.Length == 0)
            {
                return TaskEx.FromResult(Result.Fail<List<PacketBuffer>>("Firmware image is empty"));
            }

            var image = _container.Image;
            // The header takes the file's name from disk and the size from the image length, not
            // from the file.
            var packets = new List<PacketBuffer> {CreatePacket(0, CreateHeaderBlock(_fileInfo.Name, image.Length))};

            var number = 1;
            // A 2500-byte image gives blocks at offsets 0, 1024 and 2048. The last copies 452
            // bytes and pads 572 with 0x1A, for 5 packets in all with the header and end blocks.
            for (var offset = 0; offset < image.Length; offset += Constants.DATA_BLOCK_LENGTH_1024)
            {
                var block = new byte[Constants.DATA_BLOCK_LENGTH_1024];
                var count = Math.Min(block.Length, image.Length - offset);
                Buffer.BlockCopy(image, offset, block, 0, count);
                for (var i = count; i < block.Length; i++)
                {
                    block[i] = Padding;
                }

                packets.Add(CreatePacket(number++, block));
            }

            // The end block is 128 zero bytes numbered 0, so CreatePacket marks it SOH.
            packets.Add(CreatePacket(0, new byte[Constants.DATA_BLOCK_LENGTH_128]));

            Log.DebugFormat("{0}: {1} bytes in {2} packets for {3}", _fileInfo.Name, image.Length, packets.Count, _device);
            return TaskEx.FromResult(Result.Ok(packets));
        }

        private static byte[] CreateHeaderBlock(string fileName, int size)
        {
            // The size is written in decimal through Globalization.FormatProvider.
            var text = Encoding.ASCII.GetBytes(string.Format(Globalization.FormatProvider, "{0}\0{1}\0", fileName, size));
            // The header fits a 128-byte SOH block unless the name and size text exceeds 128
            // bytes. In that case a 1024-byte block is used and any text beyond 1024 bytes is cut.
            var block = new byte[text.Length <= Constants.DATA_BLOCK_LENGTH_128
                ? Constants.DATA_BLOCK_LENGTH_128
                : Constants.DATA_BLOCK_LENGTH_1024];
            Buffer.BlockCopy(text, 0, block, 0, Math.Min(text.Length, block.Length));
            return block;
        }

        private static PacketBuffer CreatePacket(int number, byte[] block)
        {
            // EXTRA_BYTES must cover the 3 leading bytes and the 2 CRC bytes written below.
            var buffer = new byte[block.Length + Constants.EXTRA_BYTES];
            // Only 1024-byte blocks get STX; all others, including the 128-byte header and end
            // blocks, get SOH.
            buffer[0] = block.Length == Constants.DATA_BLOCK_LENGTH_1024 ? Stx : Soh;
            buffer[1] = (byte) number;
            // Complement of the number: block 1 gives 01 FE, and block 256 wraps to 00 FF.
            buffer[2] = (byte) (0xFF - (byte) number);
            Buffer.BlockCopy(block, 0, buffer, 3, block.Length);

            // The CRC covers only the data block, not the three leading bytes. A CRC of 0x1234 is
            // written as 12 34.
            var crc = Crc16Ccitt.Compute(block);
            buffer[buffer.Length - 2] = (byte) (crc >> 8);
            buffer[buffer.Length - 1] = (byte) crc;

            return new PacketBuffer(buffer);
        }
    }
}
