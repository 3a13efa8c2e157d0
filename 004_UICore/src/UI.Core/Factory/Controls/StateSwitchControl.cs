using UI.Core.Config;
using UI.Core.Conventions;

namespace UI.Core.Factory.Controls
{
    /// <summary>
    /// A parameter whose value is one of the spec's collection items, all shown at once.
    /// </summary>
    public class StateSwitchControl : ComboBoxControl
    {
        private int _columns;

        public override ControlType ControlType
        {
            get { return ControlType.StateSwitch; }
        }

        /// <summary>
        /// How many items a row shows; 0 lets the view decide.
        /// </summary>
        public int Columns
        {
            get { return _columns; }
            set { SetProperty(ref _columns, value); }
        }

        public new static StateSwitchControl Create(UiControl uiControl)
        {
            return new StateSwitchControl().Initialize(uiControl, PropertyVault.Default.GenerateProperty(uiControl)).AddCollectionItems(uiControl);
        }

        public static StateSwitchControl Create(UiControl uiControl, int columns)
        {
            StateSwitchControl control = Create(uiControl);
            control.Columns = columns;
            return control;
        }

        public new static StateSwitchControl Create(int parameterId, UiControl uiControl, object defaultValue)
        {
            return new StateSwitchControl().Initialize(uiControl, PropertyVault.Default.GenerateProperty(parameterId, uiControl, defaultValue)).AddCollectionItems(uiControl);
        }
    }
}
