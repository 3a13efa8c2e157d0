/*
 * Bundles a firmware image with its version and optional device and spec ids. Each value is set
 * once in the constructor and cannot be changed from outside the class.
 */
using System;

namespace Jalterex.Firmware.Conventions
{
    internal class FrameContainer
    {
        public FrameContainer(Version version, int? deviceId, int? specId, byte[] image)
        {
            Version = version;
            DeviceId = deviceId;
            SpecId = specId;
            Image = image;
        }

        public Version Version { get; private set; }

        public int? DeviceId { get; private set; }

        public int? SpecId { get; private set; }

        public byte[] Image { get; private set; }
    }
}
