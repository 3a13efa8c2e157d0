using UI.Core.Config;
using UI.Core.Conventions;

namespace UI.Core.Factory.Controls
{
    /// <summary>
    /// The id of the LLS fuel sensor assigned to a parameter; the page offers the ids the device sees.
    /// </summary>
    public class LlsControl : LabeledControlBase
    {
        public override ControlType ControlType
        {
            get { return ControlType.Lls; }
        }

        public static LlsControl Create(UiControl uiControl)
        {
            return new LlsControl().Initialize(uiControl, PropertyVault.Default.GenerateProperty(uiControl));
        }
    }
}
