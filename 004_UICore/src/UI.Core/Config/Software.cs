/*
 * Models the XML tree Software, then Hardware, then Spec: a software version with a title and a
 * minimum configurator version, the hardware versions and FM types it lists, and the spec ids each
 * hardware entry lists.
 */
using System.Collections.Generic;
using System.Xml.Serialization;


namespace UI.Core.Config
{
    [XmlRoot(ElementName = "Hardware")]
    public sealed class Hardware
    {
        /// <summary>
        /// Specs starts empty, so enumerating it needs no null check when no Spec element is
        /// present; Software does the same for Hardwares.
        /// </summary>
        public Hardware()
        {
            Specs = new List<Spec>();
        }

        [XmlAttribute]
        public string Version
        {
            get; set;
        }

        [XmlAttribute]
        public string FmType
        {
            get; set;
        }

        [XmlElement(ElementName = "Spec")]
        public List<Spec> Specs
        {
            get;
            set;
        }
    }

    [XmlRoot(ElementName = "Software")]
    public sealed class Software
    {

        public Software()
        {
            Hardwares = new List<Hardware>();
        }
        [XmlAttribute]
        public string Version
        {
            get; set;
        }

        [XmlAttribute(AttributeName = "Title")]
        public string Title
        {
            get; set;
        }

        [XmlAttribute]
        public string MinimumConfigurator
        {
            get; set;
        }

        [XmlElement(ElementName = "Hardware")]
        public List<Hardware> Hardwares
        {
            get; set;
        }
    }

    [XmlRoot(ElementName = "Spec")]
    public sealed class Spec
    {
        [XmlAttribute]
        public int Id
        {
            get; set;
        }
    }

}
