/*
 * I/O table column headers; each Description attribute holds display text readable through
 * System.ComponentModel.
 */
using System.ComponentModel;

namespace UI.Core.Conventions
{
    public enum IoHeader
    {
        /// <summary>
        /// Values are implicit from InputName = 0, so member order fixes each number.
        /// </summary>
        [Description("Input name")]
        InputName = 0,

        [Description("Units")]
        Units,

        [Description("Priority")]
        Priority,

        [Description("Low level")]
        LowLevel,

        [Description("High level")]
        HighLevel,

        [Description("Event only")]
        EventOnly,

        [Description("Operand")]
        Operand,

        [Description("Avg const")]
        AvgConst,

        [Description("Send SMS to")]
        SendSmsTo,

        [Description("SMS Text")]
        SmsText
    }
}
