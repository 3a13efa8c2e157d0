/*
 * Builds the text box control from a spec; its property comes from the default PropertyVault, and
 * the shared initialization is applied.
 */
using UI.Core.Config;
using UI.Core.Conventions;

namespace UI.Core.Factory.Controls
{
    /// <summary>
    /// A text parameter (also MAC addresses and PINs).
    /// </summary>
    public class TextBoxControl : LabeledControlBase
    {
        public override ControlType ControlType
        {
            get { return ControlType.TextBox; }
        }

        public static TextBoxControl Create(UiControl uiControl)
        {
            return new TextBoxControl().Initialize(uiControl, PropertyVault.Default.GenerateProperty(uiControl));
        }

        /// <summary>
        /// For a parameter id other than the spec's own, with a default value passed on to the
        /// property.
        /// </summary>
        public static TextBoxControl Create(int parameterId, UiControl uiControl, object defaultValue)
        {
            return new TextBoxControl().Initialize(uiControl, PropertyVault.Default.GenerateProperty(parameterId, uiControl, defaultValue));
        }
    }
}
