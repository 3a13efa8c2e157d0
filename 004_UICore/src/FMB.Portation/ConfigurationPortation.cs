/*
 * The XML shape of a configuration file: a ConfigurationPortation root with SpecId, Version and
 * HwVersion elements, and one Parameter element per item that carries Id and Value attributes.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace FMB.Portation
{
    /// <summary>
    /// A configuration file: the parameter values of one device spec (spec id, version, hardware version).
    /// </summary>
    [XmlRoot(ElementName = "ConfigurationPortation")]
    public sealed class ConfigurationPortation
    {
        public ConfigurationPortation()
        {
            // SpecId defaults to 1, so XML or text without a SpecId entry yields 1. The item list
            // starts empty, not null, so parsers can add to it directly.
            SpecId = 1;
            ConfigurationPortationItems = new List<ConfigurationPortationItem>();
        }

        [XmlElement]
        public int SpecId { get; set; }

        [XmlElement]
        public string Version { get; set; }

        [XmlElement]
        public string HwVersion { get; set; }

        [XmlElement(ElementName = "Parameter")]
        public List<ConfigurationPortationItem> ConfigurationPortationItems { get; set; }
    }

    public sealed class ConfigurationPortationItem
    {
        [XmlAttribute]
        public int Id { get; set; }

        [XmlAttribute]
        public string Value { get; set; }
    }
}
