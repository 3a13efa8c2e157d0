using System;
using System.IO;
using System.Linq;
using System.Text;
using Jalterex.Firmware.Conventions;

namespace Jalterex.Firmware.YModem
{
    // The firmware container (*.e.XIM), big-endian:
    //   offset 0   "XIM1"         magic, 4 ASCII bytes
    //          4   version        major, minor, build: one byte each (the device shows it as MM.mm.bb)
    //          7   device id      u16: the device model the firmware is for (FirmwareCheckRequest sends it)
    //          9   spec id        u16: the device specification it is for; 0 = any
    //          11  image length   u32, the rest of the file
    //          15  image          the bytes the device's bootloader receives by YModem
    internal static class ContainerLoader
    {
        private const int HeaderLength = 15;
        private static readonly byte[] Magic = Encoding.ASCII.GetBytes("XIM1");

        public static FrameContainer FromFile(string path)
        {
            var file = File.ReadAllBytes(path);
            // A file shorter than the header or with the wrong magic is not a container. An empty
            // image is refused below.
            if (file.Length < HeaderLength || !file.Take(Magic.Length).SequenceEqual(Magic))
            {
                throw new InvalidDataException(string.Format("Not a firmware container: {0}", path));
            }

            // Big-endian u32 at offset 11: bytes 00 00 04 00 give 1024. A top byte of 0x80 or more
            // makes the int negative, which the test below refuses.
            var length = (file[11] << 24) | (file[12] << 16) | (file[13] << 8) | file[14];
            // The length must match exactly, so trailing bytes are refused too.
            if (length <= 0 || length != file.Length - HeaderLength)
            {
                throw new InvalidDataException(string.Format("Firmware image length {0} does not match the file: {1}", length, path));
            }

            var image = new byte[length];
            Buffer.BlockCopy(file, HeaderLength, image, 0, length);
            // Device id and spec id are big-endian u16 values: bytes 0x01 0x02 give 258.
            return new FrameContainer(new Version(file[4], file[5], file[6]), (file[7] << 8) | file[8], (file[9] << 8) | file[10], image);
        }
    }
}
