using System.Xml.Serialization;

namespace UI.Core.Config
{
    /// <summary>
    /// License keyword settings: the parameter that holds the keyword.
    /// </summary>
    [XmlRoot]
    public sealed class Keyword
    {
        [XmlAttribute]
        public int ParameterId { get; set; }
    }
}
