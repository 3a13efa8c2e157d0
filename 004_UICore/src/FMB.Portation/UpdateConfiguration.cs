using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace FMB.Portation
{
    /// <summary>
    /// Configurations\UpdateConfiguration.xml: the intermediate firmware packages to flash first
    /// when a device between MinVersion and MaxVersion refuses the update (ErrorId: the refusal's code).
    /// </summary>
    [XmlRoot(ElementName = "UpdateConfiguration")]
    public sealed class UpdateConfiguration
    {
        public UpdateConfiguration()
        {
            Packages = new List<Package>();
        }

        [XmlElement(ElementName = "Package")]
        public List<Package> Packages { get; set; }
    }

    public sealed class Package
    {
        [XmlAttribute(AttributeName = "MinVersion")]
        public string MinVersionText { get; set; }

        [XmlAttribute(AttributeName = "MaxVersion")]
        public string MaxVersionText { get; set; }

        [XmlAttribute]
        public int ErrorId { get; set; }

        /// <summary>
        /// The package file, relative to the program's folder.
        /// </summary>
        [XmlAttribute]
        public string Path { get; set; }

        [XmlIgnore]
        public Version MinVersion => new Version(MinVersionText);

        [XmlIgnore]
        public Version MaxVersion => new Version(MaxVersionText);
    }
}
