/*
 * Describes one configurable control read from XML: its parameter id, label, value range, text
 * limits, layout, visibility dependencies, nested controls and the kind of control to show. Most
 * properties are plain serialized values, with a few exceptions. Increment never reads as zero,
 * and TextWrap maps its zero value. Setting CollectionConfiguration or ListConfiguration
 * overwrites ParameterType, and DetectedControlType picks a control kind from the other settings
 * when ControlType is Automatic.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using UI.Core.Conventions;
using Jalterex.WPF.Base;

namespace UI.Core.Config
{
    [XmlRoot]
    public class UiControl : Model
    {
        /// <summary>
        /// double.MinValue and double.MaxValue serve as "no limit". They are both the constructor's
        /// starting values and the DefaultValue of Min and Max, so XmlSerializer omits unlimited
        /// bounds when writing, and absent attributes keep them when reading.
        /// </summary>
        public const double DefaultMinValue = double.MinValue;
        public const double DefaultMaxValue = double.MaxValue;
        private const int DefaultTextMaxLength = 160;

        private double _increment;
        private TextWrapping _textWrap;
        private CollectionConfiguration _collectionConfiguration;
        private ListConfiguration _listConfiguration;

        public UiControl()
        {
            TextMaxLength = DefaultTextMaxLength;
            Orientation = Orientation.Vertical;
            Min = DefaultMinValue;
            Max = DefaultMaxValue;
        }

        [XmlAttribute]
        public int ParameterId { get; set; }
        [XmlAttribute]
        public string Label { get; set; }
        [XmlAttribute]
        public string List { get; set; }
        [XmlAttribute]
        public string ParameterType { get; set; }
        [XmlAttribute]
        public string Collection { get; set; }
        [XmlAttribute]
        public string SourceBindToList { get; set; }
        [XmlAttribute]
        public string Series { get; set; }
        [XmlAttribute]
        public string GroupName { get; set; }
        [XmlAttribute, DefaultValue(DefaultMinValue)]
        public double Min { get; set; }
        [XmlAttribute, DefaultValue(DefaultMaxValue)]
        public double Max { get; set; }
        [XmlAttribute]
        public double Increment
        {
            // A zero or near-zero step, below 1e-12 in magnitude, reads as 1, so an absent
            // attribute gives a step of 1; 0.5 reads back as 0.5 and -2 as -2.
            get { return Math.Abs(_increment) < 1e-12 ? 1d : _increment; }
            set
            {
                SetProperty(ref _increment, value);
            }
        }

        [XmlAttribute]
        public string Action { get; set; }
        [XmlAttribute]
        public string ActionParameter { get; set; }
        [XmlAttribute]
        public int MinId { get; set; }
        [XmlAttribute]
        public int MaxId { get; set; }
        [XmlAttribute]
        public string Default { get; set; }
        [XmlAttribute, DefaultValue(DefaultTextMaxLength)]
        public int TextMaxLength { get; set; }
        [XmlAttribute]
        public int TextMinLength { get; set; }
        [XmlAttribute]
        public bool Optional { get; set; }
        [XmlAttribute]
        public TextWrapping TextWrap
        {
            // TextWrapping's zero value is WrapWithOverflow, so both an unset field and an
            // explicit WrapWithOverflow read as NoWrap.
            get { return _textWrap == 0 ? TextWrapping.NoWrap : _textWrap; }
            set { _textWrap = value; }
        }
        [XmlAttribute]
        public Orientation Orientation { get; set; }
        [XmlAttribute]
        public int VisibilityDependOnId { get; set; }
        [XmlAttribute]
        public string VisibilityDependOnValues { get; set; }
        [XmlAttribute]
        public string InvisibilityDependOnValues { get; set; }
        [XmlAttribute]
        public string Units { get; set; }

        [XmlElement]
        public CollectionConfiguration CollectionConfiguration
        {
            get { return _collectionConfiguration; }
            set
            {
                // The collection's type replaces any ParameterType attribute. Because
                // XmlSerializer reads attributes before child elements, the element wins, and if
                // both CollectionConfiguration and ListConfiguration are present, the one assigned
                // later sets the type. Null leaves ParameterType unchanged.
                _collectionConfiguration = value;
                if (value != null)
                    ParameterType = value.CollectionType;
            }
        }

        [XmlElement]
        public ListConfiguration ListConfiguration
        {
            get { return _listConfiguration; }
            set
            {
                _listConfiguration = value;
                if (value != null)
                    ParameterType = value.ListType;
            }
        }

        [XmlElement(ElementName = "UiControl")]
        public ObservableCollection<UiControl> NestedControls { get; set; }

        [XmlAttribute]
        public ControlType ControlType { get; set; }

        [XmlAttribute]
        public string Validate { get; set; }

        [XmlAttribute]
        public bool Disabled { get; set; }

        [XmlAttribute]
        public bool ReadOnly { get; set; }

        [XmlAttribute]
        public int Connection { get; set; }

        [XmlAttribute]
        public string Service { get; set; }

        [XmlAttribute]
        public string Characteristic { get; set; }

        [XmlIgnore]
        public ControlType DetectedControlType
        {
            get
            {
                // Checks run top to bottom and the first match wins. The order is an explicit
                // ControlType, then Action, List, Series, GroupName, Collection with a
                // configuration (masked or not), and the four named ParameterType strings. After
                // those come the zero-range text box, DoubleUpDown, and IntegerUpDown last. For
                // example, with ControlType Automatic, a control with both List and ParameterType
                // "string" becomes a List.
                if (ControlType != ControlType.Automatic)
                    return ControlType;

                if (!String.IsNullOrEmpty(Action))
                    return ControlType.Button;

                if (!String.IsNullOrEmpty(List))
                    return ControlType.List;

                if (!String.IsNullOrEmpty(Series))
                    return ControlType.Series;

                if (!String.IsNullOrEmpty(GroupName))
                    return ControlType.GroupBox;

                // A Collection name without a CollectionConfiguration matches neither state-switch
                // case and falls through to the ParameterType checks.
                if (!String.IsNullOrEmpty(Collection) && CollectionConfiguration != null && String.IsNullOrEmpty(CollectionConfiguration.Mask))
                    return ControlType.StateSwitch;

                if (!String.IsNullOrEmpty(Collection) && CollectionConfiguration != null && !String.IsNullOrEmpty(CollectionConfiguration.Mask))
                    return ControlType.StateSwitchMasked;

                if (String.Equals(ParameterType, "string", StringComparison.OrdinalIgnoreCase))
                    return ControlType.TextBox;

                if (String.Equals(ParameterType, "mac", StringComparison.OrdinalIgnoreCase))
                    return ControlType.Mac;

                if (String.Equals(ParameterType, "pin", StringComparison.OrdinalIgnoreCase))
                    return ControlType.Pin;

                if (String.Equals(ParameterType, "lls", StringComparison.OrdinalIgnoreCase))
                    return ControlType.Lls;

                // show textbox for strings
                if (Min.Equals(Max) && Min.Equals(default(double)) && MinId == 0 && MaxId == 0)
                    return ControlType.TextBox;

                // Min and Max start at double.MinValue and double.MaxValue, which differ, so a
                // "double" control with no limits gets DoubleUpDown. An equal Min and Max, such as
                // both 5, falls through to IntegerUpDown.
                if (!Min.Equals(Max) && String.Equals(ParameterType, "double", StringComparison.OrdinalIgnoreCase))
                    return ControlType.DoubleUpDown;

                return ControlType.IntegerUpDown;
            }
        }
    }

    /// <summary>
    /// Adds no members; its constructor only runs UiControl's defaults.
    /// </summary>
    public sealed class GeozoneItem : UiControl
    {
        public GeozoneItem()
        {
        }
    }

}
