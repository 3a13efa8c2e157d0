/*
 * Defines the XML-serialized description of a device configuration: a root Configuration with
 * version fields, an optional Keyword and several lists of view sections, plus the section types
 * for data acquisition, IO, iButton and plain views. GeneratedViewsList flattens every section
 * list into one ViewConfigurationBase list. In DataAcquisitionConfiguration and IoItem, every
 * non-null UiControl assigned to a property gets a ParameterId computed by PropertyIdCalulator
 * from fixed coordinates and the section's numeric attributes. The level pair also gets MinId or
 * MaxId. Because the id is computed at the moment of assignment, those numeric attributes must
 * hold their final values before the controls are assigned.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace UI.Core.Config
{
    /// <summary>
    /// XmlElement and XmlAttribute - serialized only, XmlIgnore - ignores serialization.
    /// </summary>
    [XmlRoot(ElementName = "Configuration")]
    public sealed class Configuration
    {
        /// <summary>
        /// Default parameter values
        /// </summary>
        public Configuration()
        {
            // SpecId starts at 1 to match its DefaultValue(1). XmlSerializer does not write a
            // value equal to its DefaultValue, and when reading, an absent element leaves this
            // constructor value in place, so 1 round-trips either way. Every list starts empty, so
            // callers can enumerate the lists with no null checks when the XML has none of their
            // elements. Keyword is left null, which is how a missing Keyword element reads.
            SpecId = 1;
            this.ViewConfigurations = new List<ViewConfiguration>();
            this.IoConfigurations = new List<IoConfiguration>();
            DataAcquisitionConfigurations = new List<DataAcquisitionConfiguration>();
            IbuttonConfiguration = new List<IbuttonConfiguration>();
            GeofencingConfigurations = new List<GeofencingConfiguration>();
            this.BluetoothConfigurations = new List<BluetoothConfiguration>();
            this.Bluetooth40Configurations = new List<Bluetooth40Configuration>();
        }

        /// <summary>
        /// Example: 0.2.3.4
        /// </summary>
        [XmlElement]
        public string Version { get; set; }

        /// <summary>
        /// Hardware version.
        /// </summary>
        [XmlElement]
        public string HwVersion { get; set; }

        /// <summary>
        /// Default = 1.
        /// </summary>
        [System.ComponentModel.DefaultValue(1)]
        [XmlElement]
        public int SpecId { get; set; }

        /// <summary>
        /// Title, MinimumConfiguratorVersion and FmType are plain strings with no default; they
        /// stay null when their elements are absent.
        /// </summary>
        [XmlElement]
        public string Title { get; set; }

        [XmlElement]
        public string MinimumConfiguratorVersion { get; set; }

        [XmlElement]
        public string FmType { get; set; }

        /// <summary>
        /// License keyword settings. Null if not used.
        /// </summary>
        [XmlElement]
        public Keyword Keyword { get; set; }

        /// <summary>
        /// Empty list if no data.
        /// Represents the view div for a particular configuration.
        /// </summary>
        [XmlElement(ElementName = "ViewConfiguration")]
        public List<ViewConfiguration> ViewConfigurations { get; set; }

        /// <summary>
        /// Empty list if no data.
        /// Describes an IO.
        /// </summary>
        [XmlElement(ElementName = "IO")]
        public List<IoConfiguration> IoConfigurations { get; set; }

        /// <summary>
        /// Describes /di, /ai, /do, /av commands.
        /// </summary>
        [XmlElement(ElementName = "DataAcquisition")]
        public List<DataAcquisitionConfiguration> DataAcquisitionConfigurations { get; set; }

        /// <summary>
        /// Describes /geozone commands.
        /// </summary>
        [XmlElement(ElementName = "Geofencing")]
        public List<GeofencingConfiguration> GeofencingConfigurations { get; set; }

        /// <summary>
        /// Describes iButton commands.
        /// </summary>
        [XmlElement(ElementName = "IButton")]
        public List<IbuttonConfiguration> IbuttonConfiguration { get; set; }

        /// <summary>
        /// Describes Bluetooth commands.
        /// </summary>
        [XmlElement(ElementName = "Bluetooth")]
        public List<BluetoothConfiguration> BluetoothConfigurations { get; set; }

        /// <summary>
        /// /btBcon, /btTagFromIO commands
        /// </summary>
        [XmlElement(ElementName = "Bluetooth40")]
        public List<Bluetooth40Configuration> Bluetooth40Configurations { get; set; }

        /// <summary>
        /// A list of configurations used to generate Views.
        /// </summary>
        [XmlIgnore]
        public List<ViewConfigurationBase> GeneratedViewsList
        {
            get
            {
                // A new list is built on every read. Adding to or removing from the result never
                // changes the stored section lists, though the section objects themselves are
                // shared. The order is fixed: plain views, geofencing, IO, data acquisition,
                // iButton, Bluetooth, then Bluetooth40, which differs from the order in which the
                // properties are declared. A section list set to null makes AddRange throw
                // ArgumentNullException.
                var list = new List<ViewConfigurationBase>();
                list.AddRange(ViewConfigurations);
                list.AddRange(GeofencingConfigurations);
                list.AddRange(IoConfigurations);
                list.AddRange(DataAcquisitionConfigurations);
                list.AddRange(IbuttonConfiguration);
                list.AddRange(BluetoothConfigurations);
                list.AddRange(Bluetooth40Configurations);

                return list;
            }
        }

        public override string ToString()
        {
            return string.Format("Configuration {0} - {1}", Version, HwVersion);
        }
    }

    /// <summary>
    /// Keeps the id passed to the constructor in a private property, so no outside code can read it
    /// back.
    /// </summary>
    public sealed class SmsEvent
    {
        public SmsEvent(int smsEventId)
        {
            SmsEventId = smsEventId;
        }

        private int SmsEventId { get; set; }
    }

    /// <summary>
    /// Contains properties with settings for /di, /ai, /do and /av commands.
    /// </summary>
    [XmlRoot]
    public sealed class DataAcquisitionConfiguration : ViewConfigurationBase
    {
        /// <summary>
        /// StartId is the third CalculatePropertyId argument for every period and records control
        /// below. XmlSerializer reads an element's attributes before its child elements, so StartId
        /// and Offset are in place by the time the controls are deserialized. Code that assigns
        /// controls by hand must set StartId and Offset first, because changing them later leaves
        /// ParameterIds that were already stamped untouched.
        /// </summary>
        [XmlAttribute]
        public int StartId { get; set; }

        /// <summary>
        /// Offset defaults to 0 when the attribute is absent, and that value is then what every
        /// control's id is computed with.
        /// </summary>
        [XmlAttribute]
        public int Offset { get; set; }

        private UiControl _minSpeedSourceUiControl;

        /// <summary>
        /// Navigation → Minimum speed source
        /// </summary>
        [XmlElement(ElementName = "MinSpeedSource")]
        public UiControl MinSpeedSourceUiControl
        {
            get { return _minSpeedSourceUiControl; }
            set
            {
                if (value != null)
                {
                    // Unlike the other controls here, this id ignores StartId and Offset and
                    // always passes 10999 with zeros. It is therefore the same in every
                    // DataAcquisition section and does not depend on when the attributes are read.
                    value.ParameterId = PropertyIdCalulator.CalculatePropertyId(0, 0, 10999, 0);
                }
                _minSpeedSourceUiControl = value;
            }
        }


        #region Home

        private UiControl _homeMinPeriodOnStopUiControl;

        /// <summary>
        /// Data acquisition settings → Home/CommunicationPeriodicity → Minimal period
        /// </summary>
        [XmlElement(ElementName = "HomeMinPeriodOnStop")]
        public UiControl HomeMinPeriodOnStopUiControl
        {
            get { return _homeMinPeriodOnStopUiControl; }
            set
            {
                // A null assignment, such as a missing element, is stored as it is with no id
                // computed; the same holds for every setter below.
                if (value != null)
                {
                    // The first two arguments place each control in a grid. The first picks the
                    // setting: 0 minimal period, 1 min distance, 2 min angle, 3 min speed delta, 4
                    // min saved records, 5 send period. The second picks the group: 0 home on
                    // stop, 1 home moving, 2 roaming on stop, 3 roaming moving, 4 unknown on stop,
                    // 5 unknown moving. This control sits at (0, 0).
                    value.ParameterId = PropertyIdCalulator.CalculatePropertyId(0, 0, StartId, Offset);
                }
                _homeMinPeriodOnStopUiControl = value;
            }
        }

        private UiControl _homeMinSavedRecordsOnStopUiControl;

        /// <summary>
        /// Data acquisition settings → Home/CommunicationPeriodicity → Min saved records
        /// </summary>
        [XmlElement(ElementName = "HomeMinSavedRecordsOnStop")]
        public UiControl HomeMinSavedRecordsOnStopUiControl
        {
            get { return _homeMinSavedRecordsOnStopUiControl; }
            set
            {
                if (value != null)
                {
                    // (4, 0): on-stop columns use only settings 0, 4 and 5; settings 1 to 3 appear
                    // only in the moving columns.
                    value.ParameterId = PropertyIdCalulator.CalculatePropertyId(4, 0, StartId, Offset);
                }
                _homeMinSavedRecordsOnStopUiControl = value;
            }
        }

        private UiControl _homeSendPeriodOnStopUiControl;

        /// <summary>
        /// Data acquisition settings → Home/CommunicationPeriodicity → Send to server
        /// </summary>
        [XmlElement(ElementName = "HomeSendPeriodOnStop")]
        public UiControl HomeSendPeriodOnStopUiControl
        {
            get { return _homeSendPeriodOnStopUiControl; }
            set
            {
                if (value != null)
                {
                    // (5, 0): the last on-stop setting of the home group; the matching moving
                    // control sits at (5, 1).
                    value.ParameterId = PropertyIdCalulator.CalculatePropertyId(5, 0, StartId, Offset);
                }
                _homeSendPeriodOnStopUiControl = value;
            }
        }

        private UiControl _homeMinPeriodMovingControl;

        /// <summary>
        /// Data acquisition settings → Home/CommunicationPeriodicity → Minimal period
        /// </summary>
        [XmlElement(ElementName = "HomeMinPeriodMoving")]
        public UiControl HomeMinPeriodMovingControl
        {
            get { return _homeMinPeriodMovingControl; }
            set
            {
                if (value != null)
                {
                    // (0, 1): shares the Minimal period summary with the on-stop control above, so
                    // only the second coordinate, 1 instead of 0, separates their arguments.
                    value.ParameterId = PropertyIdCalulator.CalculatePropertyId(0, 1, StartId, Offset);
                }
                _homeMinPeriodMovingControl = value;
            }
        }

        private UiControl _homeMinDistanceMovingUiControl;

        /// <summary>
        /// Data acquisition settings → Home/CommunicationPeriodicity → Min distance
        /// </summary>
        [XmlElement(ElementName = "HomeMinDistanceMoving")]
        public UiControl HomeMinDistanceMovingUiControl
        {
            get { return _homeMinDistanceMovingUiControl; }
            set
            {
                if (value != null)
                {
                    // (1, 1): the first of the three moving-only settings, with no on-stop
                    // counterpart.
                    value.ParameterId = PropertyIdCalulator.CalculatePropertyId(1, 1, StartId, Offset);
                }
                _homeMinDistanceMovingUiControl = value;
            }
        }

        private UiControl _homeMinAngleMovingUiControl;

        /// <summary>
        /// Data acquisition settings → Home/CommunicationPeriodicity → Min angle
        /// </summary>
        [XmlElement(ElementName = "HomeMinAngleMoving")]
        public UiControl HomeMinAngleMovingUiControl
        {
            get { return _homeMinAngleMovingUiControl; }
            set
            {
                if (value != null)
                {
                    // (2, 1): min angle, the second moving-only setting.
                    value.ParameterId = PropertyIdCalulator.CalculatePropertyId(2, 1, StartId, Offset);
                }
                _homeMinAngleMovingUiControl = value;
            }
        }

        private UiControl _homeMinSpeedDeltaMovingUiControl;

        /// <summary>
        /// Data acquisition settings → Home/CommunicationPeriodicity → Min speed delta
        /// </summary>
        [XmlElement(ElementName = "HomeMinSpeedDeltaMoving")]
        public UiControl HomeMinSpeedDeltaMovingUiControl
        {
            get { return _homeMinSpeedDeltaMovingUiControl; }
            set
            {
                if (value != null)
                {
                    // (3, 1): the last moving-only setting; its roaming and unknown twins sit at
                    // (3, 3) and (3, 5).
                    value.ParameterId = PropertyIdCalulator.CalculatePropertyId(3, 1, StartId, Offset);
                }
                _homeMinSpeedDeltaMovingUiControl = value;
            }
        }

        private UiControl _homeMinSavedRecordsMovingUiControl;

        /// <summary>
        /// Data acquisition settings → Home/CommunicationPeriodicity → Min saved records
        /// </summary>
        [XmlElement(ElementName = "HomeMinSavedRecordsMoving")]
        public UiControl HomeMinSavedRecordsMovingUiControl
        {
            get { return _homeMinSavedRecordsMovingUiControl; }
            set
            {
                if (value != null)
                {
                    // (4, 1): the saved-records row again, here for the home moving column.
                    value.ParameterId = PropertyIdCalulator.CalculatePropertyId(4, 1, StartId, Offset);
                }
                _homeMinSavedRecordsMovingUiControl = value;
            }
        }

        private UiControl _homeSendPeriodMovingUiControl;

        /// <summary>
        /// Data acquisition settings → Home/CommunicationPeriodicity → Send to server
        /// </summary>
        [XmlElement(ElementName = "HomeSendPeriodMoving")]
        public UiControl HomeSendPeriodMovingUiControl
        {
            get { return _homeSendPeriodMovingUiControl; }
            set
            {
                if (value != null)
                {
                    // (5, 1): closes the home block. The same setting in the three groups differs
                    // only in the second coordinate, which steps through 1, 3 and 5 for the moving
                    // columns.
                    value.ParameterId = PropertyIdCalulator.CalculatePropertyId(5, 1, StartId, Offset);
                }
                _homeSendPeriodMovingUiControl = value;
            }
        }

        #endregion

        #region Roaming

        private UiControl _roamingMinPeriodOnStopUiControl;

        /// <summary>
        /// Data acquisition settings → Roaming/CommunicationPeriodicity → Minimal period
        /// </summary>
        [XmlElement(ElementName = "RoamingMinPeriodOnStop")]
        public UiControl RoamingMinPeriodOnStopUiControl
        {
            get { return _roamingMinPeriodOnStopUiControl; }
            set
            {
                if (value != null)
                {
                    // (0, 2): roaming repeats the home layout with the second coordinate raised by
                    // 2, putting on-stop in column 2 and moving in column 3.
                    value.ParameterId = PropertyIdCalulator.CalculatePropertyId(0, 2, StartId, Offset);
                }
                _roamingMinPeriodOnStopUiControl = value;
            }
        }

        private UiControl _roamingMinSavedRecordsOnStopUiControl;

        /// <summary>
        /// Data acquisition settings → Roaming/CommunicationPeriodicity → Min saved records
        /// </summary>
        [XmlElement(ElementName = "RoamingMinSavedRecordsOnStop")]
        public UiControl RoamingMinSavedRecordsOnStopUiControl
        {
            get { return _roamingMinSavedRecordsOnStopUiControl; }
            set
            {
                if (value != null)
                {
                    // (4, 2): the saved-records control for roaming on stop; rows 1 to 3 are
                    // skipped here, as in every on-stop column.
                    value.ParameterId = PropertyIdCalulator.CalculatePropertyId(4, 2, StartId, Offset);
                }
                _roamingMinSavedRecordsOnStopUiControl = value;
            }
        }

        private UiControl _roamingSendPeriodOnStopUiControl;

        /// <summary>
        /// Data acquisition settings → Roaming/CommunicationPeriodicity → Send to server
        /// </summary>
        [XmlElement(ElementName = "RoamingSendPeriodOnStop")]
        public UiControl RoamingSendPeriodOnStopUiControl
        {
            get { return _roamingSendPeriodOnStopUiControl; }
            set
            {
                if (value != null)
                {
                    // (5, 2): roaming's send period on stop, matching (5, 0) for home and (5, 4)
                    // for unknown.
                    value.ParameterId = PropertyIdCalulator.CalculatePropertyId(5, 2, StartId, Offset);
                }
                _roamingSendPeriodOnStopUiControl = value;
            }
        }

        private UiControl _roamingMinPeriodMovingControl;

        /// <summary>
        /// Data acquisition settings → Roaming/CommunicationPeriodicity → Minimal period
        /// </summary>
        [XmlElement(ElementName = "RoamingMinPeriodMoving")]
        public UiControl RoamingMinPeriodMovingControl
        {
            get { return _roamingMinPeriodMovingControl; }
            set
            {
                if (value != null)
                {
                    // (0, 3): the first roaming moving control; the six moving settings for
                    // roaming use first coordinates 0 to 5 with column 3.
                    value.ParameterId = PropertyIdCalulator.CalculatePropertyId(0, 3, StartId, Offset);
                }
                _roamingMinPeriodMovingControl = value;
            }
        }

        private UiControl _roamingMinDistanceMovingUiControl;

        /// <summary>
        /// Data acquisition settings → Roaming/CommunicationPeriodicity → Min distance
        /// </summary>
        [XmlElement(ElementName = "RoamingMinDistanceMoving")]
        public UiControl RoamingMinDistanceMovingUiControl
        {
            get { return _roamingMinDistanceMovingUiControl; }
            set
            {
                if (value != null)
                {
                    value.ParameterId = PropertyIdCalulator.CalculatePropertyId(1, 3, StartId, Offset);
                }
                _roamingMinDistanceMovingUiControl = value;
            }
        }

        private UiControl _roamingMinAngleMovingUiControl;

        /// <summary>
        /// Data acquisition settings → Roaming/CommunicationPeriodicity → Min angle
        /// </summary>
        [XmlElement(ElementName = "RoamingMinAngleMoving")]
        public UiControl RoamingMinAngleMovingUiControl
        {
            get { return _roamingMinAngleMovingUiControl; }
            set
            {
                if (value != null)
                {
                    value.ParameterId = PropertyIdCalulator.CalculatePropertyId(2, 3, StartId, Offset);
                }
                _roamingMinAngleMovingUiControl = value;
            }
        }

        private UiControl _roamingMinSpeedDeltaMovingUiControl;

        /// <summary>
        /// Data acquisition settings → Roaming/CommunicationPeriodicity → Min speed delta
        /// </summary>
        [XmlElement(ElementName = "RoamingMinSpeedDeltaMoving")]
        public UiControl RoamingMinSpeedDeltaMovingUiControl
        {
            get { return _roamingMinSpeedDeltaMovingUiControl; }
            set
            {
                if (value != null)
                {
                    value.ParameterId = PropertyIdCalulator.CalculatePropertyId(3, 3, StartId, Offset);
                }
                _roamingMinSpeedDeltaMovingUiControl = value;
            }
        }

        private UiControl _roamingMinSavedRecordsMovingUiControl;

        /// <summary>
        /// Data acquisition settings → Roaming/CommunicationPeriodicity → Min saved records
        /// </summary>
        [XmlElement(ElementName = "RoamingMinSavedRecordsMoving")]
        public UiControl RoamingMinSavedRecordsMovingUiControl
        {
            get { return _roamingMinSavedRecordsMovingUiControl; }
            set
            {
                if (value != null)
                {
                    value.ParameterId = PropertyIdCalulator.CalculatePropertyId(4, 3, StartId, Offset);
                }
                _roamingMinSavedRecordsMovingUiControl = value;
            }
        }

        private UiControl _roamingSendPeriodMovingUiControl;

        /// <summary>
        /// Data acquisition settings → Roaming/CommunicationPeriodicity → Send to server
        /// </summary>
        [XmlElement(ElementName = "RoamingSendPeriodMoving")]
        public UiControl RoamingSendPeriodMovingUiControl
        {
            get { return _roamingSendPeriodMovingUiControl; }
            set
            {
                if (value != null)
                {
                    // (5, 3): a new roaming control must pick a first coordinate not already used
                    // in column 3, or two controls would pass identical arguments to
                    // CalculatePropertyId.
                    value.ParameterId = PropertyIdCalulator.CalculatePropertyId(5, 3, StartId, Offset);
                }
                _roamingSendPeriodMovingUiControl = value;
            }
        }

        #endregion

        #region Unknown

        private UiControl _unknownMinPeriodOnStopUiControl;

        /// <summary>
        /// Data acquisition settings → Unknown/CommunicationPeriodicity → Minimal period
        /// </summary>
        [XmlElement(ElementName = "UnknownMinPeriodOnStop")]
        public UiControl UnknownMinPeriodOnStopUiControl
        {
            get { return _unknownMinPeriodOnStopUiControl; }
            set
            {
                if (value != null)
                {
                    // (0, 4): unknown repeats the pattern once more, with on-stop in column 4 and
                    // moving in column 5.
                    value.ParameterId = PropertyIdCalulator.CalculatePropertyId(0, 4, StartId, Offset);
                }
                _unknownMinPeriodOnStopUiControl = value;
            }
        }

        private UiControl _unknownMinSavedRecordsOnStopUiControl;

        /// <summary>
        /// Data acquisition settings → Unknown/CommunicationPeriodicity → Min saved records
        /// </summary>
        [XmlElement(ElementName = "UnknownMinSavedRecordsOnStop")]
        public UiControl UnknownMinSavedRecordsOnStopUiControl
        {
            get { return _unknownMinSavedRecordsOnStopUiControl; }
            set
            {
                if (value != null)
                {
                    value.ParameterId = PropertyIdCalulator.CalculatePropertyId(4, 4, StartId, Offset);
                }
                _unknownMinSavedRecordsOnStopUiControl = value;
            }
        }

        private UiControl _unknownSendPeriodOnStopUiControl;

        /// <summary>
        /// Data acquisition settings → Unknown/CommunicationPeriodicity → Send to server
        /// </summary>
        [XmlElement(ElementName = "UnknownSendPeriodOnStop")]
        public UiControl UnknownSendPeriodOnStopUiControl
        {
            get { return _unknownSendPeriodOnStopUiControl; }
            set
            {
                if (value != null)
                {
                    value.ParameterId = PropertyIdCalulator.CalculatePropertyId(5, 4, StartId, Offset);
                }
                _unknownSendPeriodOnStopUiControl = value;
            }
        }

        private UiControl _unknownMinPeriodMovingControl;

        /// <summary>
        /// Data acquisition settings → Unknown/CommunicationPeriodicity → Minimal period
        /// </summary>
        [XmlElement(ElementName = "UnknownMinPeriodMoving")]
        public UiControl UnknownMinPeriodMovingControl
        {
            get { return _unknownMinPeriodMovingControl; }
            set
            {
                if (value != null)
                {
                    value.ParameterId = PropertyIdCalulator.CalculatePropertyId(0, 5, StartId, Offset);
                }
                _unknownMinPeriodMovingControl = value;
            }
        }

        private UiControl _unknownMinDistanceMovingUiControl;

        /// <summary>
        /// Data acquisition settings → Unknown/CommunicationPeriodicity → Min distance
        /// </summary>
        [XmlElement(ElementName = "UnknownMinDistanceMoving")]
        public UiControl UnknownMinDistanceMovingUiControl
        {
            get { return _unknownMinDistanceMovingUiControl; }
            set
            {
                if (value != null)
                {
                    value.ParameterId = PropertyIdCalulator.CalculatePropertyId(1, 5, StartId, Offset);
                }
                _unknownMinDistanceMovingUiControl = value;
            }
        }

        private UiControl _unknownMinAngleMovingUiControl;

        /// <summary>
        /// Data acquisition settings → Unknown/CommunicationPeriodicity → Min angle
        /// </summary>
        [XmlElement(ElementName = "UnknownMinAngleMoving")]
        public UiControl UnknownMinAngleMovingUiControl
        {
            get { return _unknownMinAngleMovingUiControl; }
            set
            {
                if (value != null)
                {
                    value.ParameterId = PropertyIdCalulator.CalculatePropertyId(2, 5, StartId, Offset);
                }
                _unknownMinAngleMovingUiControl = value;
            }
        }

        private UiControl _unknownMinSpeedDeltaMovingUiControl;

        /// <summary>
        /// Data acquisition settings → Unknown/CommunicationPeriodicity → Min speed delta
        /// </summary>
        [XmlElement(ElementName = "UnknownMinSpeedDeltaMoving")]
        public UiControl UnknownMinSpeedDeltaMovingUiControl
        {
            get { return _unknownMinSpeedDeltaMovingUiControl; }
            set
            {
                if (value != null)
                {
                    value.ParameterId = PropertyIdCalulator.CalculatePropertyId(3, 5, StartId, Offset);
                }
                _unknownMinSpeedDeltaMovingUiControl = value;
            }
        }

        private UiControl _unknownMinSavedRecordsMovingUiControl;

        /// <summary>
        /// Data acquisition settings → Unknown/CommunicationPeriodicity → Min saved records
        /// </summary>
        [XmlElement(ElementName = "UnknownMinSavedRecordsMoving")]
        public UiControl UnknownMinSavedRecordsMovingUiControl
        {
            get { return _unknownMinSavedRecordsMovingUiControl; }
            set
            {
                if (value != null)
                {
                    value.ParameterId = PropertyIdCalulator.CalculatePropertyId(4, 5, StartId, Offset);
                }
                _unknownMinSavedRecordsMovingUiControl = value;
            }
        }

        private UiControl _unknownSendPeriodMovingUiControl;

        /// <summary>
        /// Data acquisition settings → Unknown/CommunicationPeriodicity → Send to server
        /// </summary>
        [XmlElement(ElementName = "UnknownSendPeriodMoving")]
        public UiControl UnknownSendPeriodMovingUiControl
        {
            get { return _unknownSendPeriodMovingUiControl; }
            set
            {
                if (value != null)
                {
                    // (5, 5): closes the grid, which holds nine controls per group (three on-stop,
                    // six moving) across three groups.
                    value.ParameterId = PropertyIdCalulator.CalculatePropertyId(5, 5, StartId, Offset);
                }
                _unknownSendPeriodMovingUiControl = value;
            }
        }

        #endregion
    }

    /// <summary>
    /// Describes iButton commands.
    /// </summary>
    [XmlRoot]
    public sealed class IbuttonConfiguration : ViewConfigurationBase
    {
    }

    /// <summary>
    /// One IO section. ExternalData is a plain flag read from its attribute, and IoItems has no
    /// constructor to create it, so code that builds an IoConfiguration by hand gets null until it
    /// assigns a list.
    /// </summary>
    [XmlRoot]
    public sealed class IoConfiguration : ViewConfigurationBase
    {
        [XmlAttribute]
        public bool ExternalData { get; set; }

        [XmlElement(ElementName = "IOItem")]
        public List<IoItem> IoItems { get; set; }
    }

    /// <summary>
    /// Each control has an ID. MinId - if a control is a Max → has an ID of a Min
    /// </summary>
    [XmlRoot]
    public sealed class IoItem
    {
        /// <summary>
        /// Name and Units are display strings only; no id calculation uses them.
        /// </summary>
        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>
        /// IoId is the third CalculatePropertyId argument for the six parameter controls below. As
        /// with DataAcquisition, it must be set before those controls are assigned, which
        /// attribute-first deserialization provides.
        /// </summary>
        [XmlAttribute]
        public int IoId { get; set; }

        [XmlAttribute]
        public string Units { get; set; }

        /// <summary>
        /// SmsEventId feeds the Phone and Text controls: Text uses it as it is and Phone uses it
        /// minus 1000, so it must be set before either control is assigned.
        /// </summary>
        [XmlAttribute]
        public int SmsEventId { get; set; }

        private UiControl _priorityUiControl;

        /// <summary>
        /// Input/Output → IO ID x → Parameters → Priority
        /// </summary>
        [XmlElement(ElementName = "Priority")]
        public UiControl PriorityUiControl
        {
            get { return _priorityUiControl; }
            set
            {
                if (value != null)
                {
                    // The parameter controls use first coordinates 0 to 5 in column 0 together
                    // with IoId: priority 0, operand 1, high level 2, low level 3, event only 4,
                    // averaging constant 5.
                    value.ParameterId = PropertyIdCalulator.CalculatePropertyId(0, 0, IoId, 0);
                }
                _priorityUiControl = value;
            }
        }

        private UiControl _operandUiControl;

        /// <summary>
        /// Input/Output → IO ID x → Parameters → Operand
        /// </summary>
        [XmlElement(ElementName = "Operand")]
        public UiControl OperandUiControl
        {
            get { return _operandUiControl; }
            set
            {
                if (value != null)
                {
                    value.ParameterId = PropertyIdCalulator.CalculatePropertyId(1, 0, IoId, 0);
                }
                _operandUiControl = value;
            }
        }


        private UiControl _highLevelUiControl;

        /// <summary>
        /// Input/Output → IO ID x → Parameters → High-level
        /// </summary>
        [XmlElement(ElementName = "HighLevel")]
        public UiControl HighLevelUiControl
        {
            get { return _highLevelUiControl; }
            set
            {
                if (value != null)
                {
                    value.ParameterId = PropertyIdCalulator.CalculatePropertyId(2, 0, IoId, 0);
                    // The high-level control also records in MinId the id that LowLevelUiControl
                    // receives (first coordinate 3), so the pair agrees whichever control is
                    // assigned first. When that id is non-zero, it also rules out
                    // DetectedControlType's text-box case for a control whose Min and Max are both
                    // zero.
                    value.MinId = PropertyIdCalulator.CalculatePropertyId(3, 0, IoId, 0);
                }
                _highLevelUiControl = value;
            }
        }

        private UiControl _lowLevelUiControl;

        /// <summary>
        /// Input/Output → IO ID x → Parameters → Low-level
        /// </summary>
        [XmlElement(ElementName = "LowLevel")]
        public UiControl LowLevelUiControl
        {
            get { return _lowLevelUiControl; }
            set
            {
                if (value != null)
                {
                    value.ParameterId = PropertyIdCalulator.CalculatePropertyId(3, 0, IoId, 0);
                    // Mirror of the high-level setter: MaxId takes the first-coordinate-2 id,
                    // which is the one the high-level control receives as its ParameterId.
                    value.MaxId = PropertyIdCalulator.CalculatePropertyId(2, 0, IoId, 0);
                }
                _lowLevelUiControl = value;
            }
        }

        private UiControl _eventOnlyUiControl;

        /// <summary>
        /// Input/Output → IO ID x → Parameters → Event only
        /// </summary>
        [XmlElement(ElementName = "EventOnly")]
        public UiControl EventOnlyUiControl
        {
            get { return _eventOnlyUiControl; }
            set
            {
                if (value != null)
                {
                    // Event only is coordinate 4 and averaging constant is 5; neither links to
                    // another control the way the level pair does.
                    value.ParameterId = PropertyIdCalulator.CalculatePropertyId(4, 0, IoId, 0);
                }
                _eventOnlyUiControl = value;
            }
        }

        private UiControl _averagingConstantUiControl;

        /// <summary>
        /// Input/Output → IO ID x → Parameters → Averaging constant
        /// </summary>
        [XmlElement(ElementName = "AveragingConstant")]
        public UiControl AveragingConstantUiControl
        {
            get { return _averagingConstantUiControl; }
            set
            {
                if (value != null)
                {
                    value.ParameterId = PropertyIdCalulator.CalculatePropertyId(5, 0, IoId, 0);
                }
                _averagingConstantUiControl = value;
            }
        }


        private UiControl _phoneUiControl;

        /// <summary>
        /// Input/Output → IO ID x → SMS/Call → Phone number
        /// </summary>
        [XmlElement(ElementName = "Phone")]
        public UiControl PhoneUiControl
        {
            get { return _phoneUiControl; }
            set
            {
                if (value != null)
                {
                    // Phone passes SmsEventId minus 1000, where Text passes SmsEventId itself,
                    // with the same zero coordinates. For SmsEventId 1500, Phone passes 500 and
                    // Text passes 1500.
                    value.ParameterId = PropertyIdCalulator.CalculatePropertyId(0, 0, SmsEventId - 1000, 0);
                }
                _phoneUiControl = value;
            }
        }

        private UiControl _textUiControl;

        /// <summary>
        /// Input/Output → IO ID x → SMS/Call → Text
        /// </summary>
        [XmlElement(ElementName = "Text")]
        public UiControl TextUiControl
        {
            get { return _textUiControl; }
            set
            {
                if (value != null)
                {
                    // Text passes SmsEventId unchanged, so its id follows SmsEventId directly and
                    // does not change with IoId.
                    value.ParameterId = PropertyIdCalulator.CalculatePropertyId(0, 0, SmsEventId, 0);
                }
                _textUiControl = value;
            }
        }
    }

    /// <summary>
    /// Adds no members to ViewConfigurationBase; Configuration uses it as the element type of its
    /// ViewConfiguration list.
    /// </summary>
    [XmlRoot]
    public sealed class ViewConfiguration : ViewConfigurationBase
    {
    }
}
