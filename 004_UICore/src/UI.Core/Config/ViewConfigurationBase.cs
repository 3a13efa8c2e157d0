using System.Collections.Generic;
using System.Xml.Serialization;

namespace UI.Core.Config
{
    /// <summary>
    /// A section of the configuration that is shown as one page: its name and the controls it lays out.
    /// </summary>
    public abstract class ViewConfigurationBase
    {
        protected ViewConfigurationBase()
        {
            UiControls = new List<UiControl>();
        }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlElement(ElementName = "UiControl")]
        public List<UiControl> UiControls { get; set; }
    }

    /// <summary>
    /// Describes Bluetooth commands.
    /// </summary>
    [XmlRoot]
    public sealed class BluetoothConfiguration : ViewConfigurationBase
    {
    }

    /// <summary>
    /// Describes Bluetooth 4.0 commands.
    /// </summary>
    [XmlRoot]
    public sealed class Bluetooth40Configuration : ViewConfigurationBase
    {
    }

    /// <summary>
    /// Describes /geozone commands: the zones' parameters and the output they drive.
    /// </summary>
    [XmlRoot]
    public sealed class GeofencingConfiguration : ViewConfigurationBase
    {
        [XmlElement]
        public GeozoneCollection GeozoneCollection { get; set; }

        [XmlElement]
        public UiControl OutputControl { get; set; }
    }
}
