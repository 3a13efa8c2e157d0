/*
 * Immutable record of a device: its type, IMEI, parsed firmware version and the raw version text
 * it came from. Instances come from the Create factories or the Empty placeholder. The string
 * overload parses the version leniently and falls back to 0.0 on bad text instead of throwing.
 * DetectType returns a new instance rather than changing this one.
 */
using System;
using System.Text.RegularExpressions;
using Jalterex.Firmware.Conventions;

namespace Jalterex.Firmware
{
    public sealed class Device
    {
        /// <summary>
        /// Matches a leading run of two to four dot-separated numbers. For example, "1.2.3 beta"
        /// yields "1.2.3", while "v1.2" or a bare "7" does not match.
        /// </summary>
        private static readonly Regex VersionRegex = new Regex("^(?<Version>(\\d+)(\\.\\d+){1,3})", RegexOptions.Compiled | RegexOptions.CultureInvariant);

        public static readonly Device Empty = new Device(DeviceType.NoDevice, string.Empty, new Version(), string.Empty);

        private readonly DeviceType _type;
        private readonly string _imei;
        private readonly Version _firmwareVersion;
        private readonly string _versionText;

        private Device(DeviceType type, string imei, Version firmwareVersion, string versionText)
        {
            _type = type;
            _imei = imei;
            _firmwareVersion = firmwareVersion;
            _versionText = versionText;
        }

        public static Device Create(DeviceType type, string imei, Version version, string versionText)
        {
            return new Device(type, imei, version, versionText);
        }

        public static Device Create(DeviceType type, string imei, string version)
        {
            // Keeps the raw string as VersionText, so the original text survives even when parsing
            // falls back to 0.0.
            return Create(type, imei, ParseVersion(version), version);
        }

        public DeviceType Type
        {
            get { return _type; }
        }

        public string Imei
        {
            get { return _imei; }
        }

        public Version FirmwareVersion
        {
            get { return _firmwareVersion; }
        }

        public string VersionText
        {
            get { return _versionText; }
        }

        public Device DetectType(string filename)
        {
            // Returns this unchanged for a null name, for a device already typed FMB, or for a
            // name that does not end in ".xim" in any letter case. For example, "fw.XIM" on a
            // NoDevice instance gives an FMB copy with the same IMEI and versions.
            if (filename == null || _type == DeviceType.FMB ||
                !filename.EndsWith(".xim", StringComparison.OrdinalIgnoreCase))
            {
                return this;
            }

            return new Device(DeviceType.FMB, _imei, _firmwareVersion, _versionText);
        }

        private static Version ParseVersion(string version)
        {
            // Regex.Match throws on null, so the version argument must not be null. A component
            // too large for an int makes TryParse fail, which also yields 0.0.
            var match = VersionRegex.Match(version);
            if (!match.Success)
            {
                return new Version();
            }
            Version parsedVersion;
            if (!Version.TryParse(match.Groups["Version"].Value, out parsedVersion))
            {
                return new Version();
            }
            return parsedVersion;
        }

        public override string ToString()
        {
            // Empty prints as "NoDevice,,0.0", because new Version() formats as 0.0.
            return string.Format("{0},{1},{2}", _type, _imei, _firmwareVersion);
        }
    }
}
