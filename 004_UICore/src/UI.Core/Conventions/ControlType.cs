/*
 * Control kinds read and written by XmlSerializer; each XmlEnum string is the text used in XML, so
 * renaming a member keeps the format while changing an attribute string breaks existing files.
 */
using System;
using System.Xml.Serialization;

namespace UI.Core.Conventions
{
    [Serializable]
    public enum ControlType
    {
        [XmlEnum("Automatic")]
        Automatic = 0,

        /// <summary>
        /// Label is written and read as "Name", not "Label".
        /// </summary>
        [XmlEnum("Name")]
        Label,

        [XmlEnum("TextBox")]
        TextBox,

        [XmlEnum("IntegerUpDown")]
        IntegerUpDown,

        [XmlEnum("DoubleUpDown")]
        DoubleUpDown,

        [XmlEnum("StateSwitch")]
        StateSwitch,

        [XmlEnum("StateSwitchMasked")]
        StateSwitchMasked,

        [XmlEnum("DropDownList")]
        DropDownList,

        [XmlEnum("GroupBox")]
        GroupBox,

        [XmlEnum("DataGrid")]
        DataGrid,

        [XmlEnum("Series")]
        Series,

        [XmlEnum("List")]
        List,

        [XmlEnum("Button")]
        Button,

        [XmlEnum("Mac")]
        Mac,

        [XmlEnum("Pin")]
        Pin,

        /// <summary>
        /// Lls is written and read as the upper-case "LLS".
        /// </summary>
        [XmlEnum("LLS")]
        Lls,
    }
}
