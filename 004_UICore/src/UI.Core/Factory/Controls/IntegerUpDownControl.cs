/*
 * Integer spinner control whose factories copy the validation rule and the disabled and read-only
 * flags from a UiControl, then create its property and label.
 */
using UI.Core.Config;
using UI.Core.Conventions;

namespace UI.Core.Factory.Controls
{
    public class IntegerUpDownControl : LabeledControlBase
    {
        public override ControlType ControlType
        {
            get { return ControlType.IntegerUpDown; }
        }

        /// <summary>
        /// The property is generated from the UiControl's own configuration.
        /// </summary>
        public static IntegerUpDownControl Create(UiControl uiControl)
        {
            return new IntegerUpDownControl()
            {
                ValidationRule = uiControl.Validate,
                Disabled = uiControl.Disabled,
                ReadOnly = uiControl.ReadOnly,
                Property = PropertyVault.Default.GenerateProperty(uiControl),
                LabelControl = LabelControl.Create(uiControl)
            };
        }

        /// <summary>
        /// The caller supplies the parameter id and a default value, which replace those from the
        /// UiControl when the property is generated.
        /// </summary>
        public static IntegerUpDownControl Create(int parameterId, UiControl uiControl, object defaultValue)
        {
            return new IntegerUpDownControl()
            {
                ValidationRule = uiControl.Validate,
                Disabled = uiControl.Disabled,
                ReadOnly = uiControl.ReadOnly,
                Property = PropertyVault.Default.GenerateProperty(parameterId, uiControl, defaultValue),
                LabelControl = LabelControl.Create(uiControl)
            };
        }
    }
}
