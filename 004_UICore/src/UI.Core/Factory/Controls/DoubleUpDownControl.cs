/*
 * Builds the fractional up-down control from a spec; its property comes from the default
 * PropertyVault, and the shared initialization is applied.
 */
using UI.Core.Config;
using UI.Core.Conventions;

namespace UI.Core.Factory.Controls
{
    /// <summary>
    /// A number parameter with a fractional part, between its property's MinValue and MaxValue.
    /// </summary>
    public class DoubleUpDownControl : LabeledControlBase
    {
        public override ControlType ControlType
        {
            get { return ControlType.DoubleUpDown; }
        }

        public static DoubleUpDownControl Create(UiControl uiControl)
        {
            return new DoubleUpDownControl().Initialize(uiControl, PropertyVault.Default.GenerateProperty(uiControl));
        }

        /// <summary>
        /// For a parameter id other than the spec's own; the given default value is passed on when
        /// the property is generated.
        /// </summary>
        public static DoubleUpDownControl Create(int parameterId, UiControl uiControl, object defaultValue)
        {
            return new DoubleUpDownControl().Initialize(uiControl, PropertyVault.Default.GenerateProperty(parameterId, uiControl, defaultValue));
        }
    }
}
