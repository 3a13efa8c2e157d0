using System.Globalization;
using UI.Core.Config;
using UI.Core.Conventions;
using UI.Core.Converters;
using UI.Core.EventMessenger;
using UI.Core.Factory.DynamicProperties;

namespace UI.Core.Factory.Controls
{
    /// <summary>
    /// A list of text parameters with consecutive ids from the spec's ParameterId; the spec's List gives how many
    /// (one when it is not a number). The list is published under ParameterId, as the items of the combo boxes whose
    /// ListConfiguration starts there.
    /// </summary>
    public class ListControl : ListControlBase<DynamicPropertyBase>
    {
        public override ControlType ControlType
        {
            get { return ControlType.List; }
        }

        public static ListControl Create(UiControl uiControl)
        {
            int startId = uiControl.ParameterId;
            int count;
            if (!int.TryParse(uiControl.List, NumberStyles.None, CultureInfo.InvariantCulture, out count) || count < 1)
            {
                count = 1;
            }

            var control = new ListControl().Initialize(uiControl, PropertyVault.Default.GenerateProperty(uiControl));
            for (int i = 0; i < count; i++)
            {
                control.Values.Add(i == 0 ? control.Property : PropertyVault.Default.GenerateProperty(startId + i, uiControl, null));
            }
            uiControl.ParameterId = startId;

            Messenger.Instance.Register(control, x => x.Values, startId, new ComboBoxItemsSourceConverter());
            return control;
        }
    }
}
