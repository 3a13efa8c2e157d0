using System.Collections.Generic;
using System.Xml.Serialization;

namespace UI.Core.Config
{
    /// <summary>
    /// The values a control offers, each with its text.
    /// </summary>
    [XmlRoot]
    public sealed class CollectionConfiguration
    {
        public CollectionConfiguration()
        {
            CollectionItems = new List<CollectionItem>();
        }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string CollectionType { get; set; }

        [XmlAttribute]
        public string Mask { get; set; }

        [XmlElement(ElementName = "CollectionItem")]
        public List<CollectionItem> CollectionItems { get; set; }
    }

    [XmlRoot]
    public sealed class CollectionItem
    {
        [XmlAttribute]
        public string Text { get; set; }

        [XmlAttribute]
        public string Value { get; set; }
    }

    /// <summary>
    /// A control whose values are the list published under StartId.
    /// </summary>
    [XmlRoot]
    public sealed class ListConfiguration
    {
        [XmlAttribute]
        public string ListType { get; set; }

        [XmlAttribute]
        public int StartId { get; set; }
    }
}
