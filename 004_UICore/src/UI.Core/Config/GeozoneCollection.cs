/*
 * A geozone block as it appears in the XML: numeric StartId, Offset and Count attributes, plus
 * UiControl elements for priority, event generation, frame and shape, coordinates, overspeeding
 * and SMS settings. All members are auto-properties. Unlike DataAcquisitionConfiguration, no
 * setter here stamps a ParameterId from StartId and Offset, so each control keeps whatever
 * ParameterId its own XML attribute gave it.
 */
using System.Xml.Serialization;
using Jalterex.WPF.Base;

namespace UI.Core.Config
{
    public sealed class GeozoneCollection : Model
    {
        [XmlAttribute]
        public int StartId
        {
            get;
            set;
        }

        [XmlAttribute]
        public int Offset
        {
            get;
            set;
        }

        /// <summary>
        /// Count is only stored; nothing here repeats or indexes the controls by it.
        /// </summary>
        [XmlAttribute]
        public int Count
        {
            get;
            set;
        }

        [XmlElement(ElementName = "Priority")]
        public UiControl Priority
        {
            set; get;
        }

        [XmlElement(ElementName = "GenerateEvent")]
        public UiControl GenerateEvent
        {
            set; get;
        }

        [XmlElement(ElementName = "EventualRecords")]
        public UiControl EventualRecords
        {
            set; get;
        }

        [XmlElement(ElementName = "FrameBorder")]
        public UiControl FrameBorder
        {
            set; get;
        }

        [XmlElement(ElementName = "ShapeType")]
        public UiControl ShapeType
        {
            set; get;
        }

        [XmlElement(ElementName = "Radius")]
        public UiControl Radius
        {
            set; get;
        }

        /// <summary>
        /// The two latitude and longitude pairs are kept as separate controls; nothing here ties
        /// the second pair to a particular ShapeType value.
        /// </summary>
        [XmlElement(ElementName = "LatitudeY1")]
        public UiControl LatitudeY1
        {
            set; get;
        }

        [XmlElement(ElementName = "LongitudeX1")]
        public UiControl LongitudeX1
        {
            set; get;
        }

        [XmlElement(ElementName = "LatitudeY2")]
        public UiControl LatitudeY2
        {
            set; get;
        }

        [XmlElement(ElementName = "LongitudeX2")]
        public UiControl LongitudeX2
        {
            set; get;
        }

        [XmlElement(ElementName = "Overspeeding")]
        public UiControl Overspeeding
        {
            set;
            get;
        }

        [XmlElement(ElementName = "MaxSpeed")]
        public UiControl MaxSpeed
        {
            set;
            get;
        }

        [XmlElement(ElementName = "SendSmsTo")]
        public UiControl SendSmsTo
        {
            set; get;
        }

        [XmlElement(ElementName = "SmsText")]
        public UiControl SmsText
        {
            set;
            get;
        }
    }
}
