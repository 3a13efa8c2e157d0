using System.IO;
using Jalterex.Firmware.Conventions;

namespace Jalterex.Firmware.YModem
{
    // No first-commit file defines the firmware container format: the whole file is taken as the image,
    // and the version, device id and spec id stay unknown (FirmwareCheckRequest then sends -1,00.00.00).
    internal static class ContainerLoader
    {
        public static FrameContainer FromFile(string path)
        {
            var image = File.ReadAllBytes(path);
            if (image.Length == 0)
            {
                throw new InvalidDataException(string.Format("Firmware file is empty: {0}", path));
            }

            return new FrameContainer(null, null, null, image);
        }
    }
}
