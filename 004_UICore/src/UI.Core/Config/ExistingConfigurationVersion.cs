using System;
using UI.Core.Services.ExtensionsService;

namespace UI.Core.Config
{
    /// <summary>
    /// One shipped configuration spec, as its file's header names it.
    /// </summary>
    public sealed class ExistingConfigurationVersion
    {
        public ExistingConfigurationVersion(string filePath, string softwareVersion, string hardwareVersion, string fmType, int specId)
        {
            Identity = Guid.NewGuid();
            FilePath = filePath;
            SoftwareVersion = softwareVersion;
            HardwareVersion = hardwareVersion;
            FmType = fmType;
            SpecId = specId;
        }

        public Guid Identity { get; }

        public string FilePath { get; }

        /// <summary>
        /// The firmware version the spec describes.
        /// </summary>
        public string SoftwareVersion { get; }

        public string HardwareVersion { get; }

        public string FmType { get; }

        public int SpecId { get; }

        /// <summary>
        /// The extension key that opens a customer spec; none for the standard spec (id 1).
        /// </summary>
        public Key Key { get; set; }

        public override string ToString()
        {
            return $"{FmType} {SoftwareVersion} (spec id {SpecId})";
        }
    }
}
