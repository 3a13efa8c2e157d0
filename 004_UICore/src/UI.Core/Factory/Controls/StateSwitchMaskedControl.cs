/*
 * Keeps the bit mask and the items' selection in step both ways. Selecting an item ORs the values
 * of all selected items into the property. A change of the property's Value reselects the items by
 * testing their bits. _showingValue stops the second direction from feeding back into the first.
 */
using System.Linq;
using UI.Core.Config;
using UI.Core.Conventions;
using UI.Core.Factory.DynamicProperties;
using UI.Core.Helpers.Types;

namespace UI.Core.Factory.Controls
{
    /// <summary>
    /// A bit mask parameter: each collection item is a bit, selected while the value has it.
    /// </summary>
    public class StateSwitchMaskedControl : StateSwitchControl
    {
        /// <summary>
        /// True while ShowValue sets IsSelected, so Item_PropertyChanged does not rebuild the mask
        /// from half-updated items.
        /// </summary>
        private bool _showingValue;

        public override ControlType ControlType
        {
            get { return ControlType.StateSwitchMasked; }
        }

        /// <summary>
        /// Any combination of the bits is allowed.
        /// </summary>
        public override void UpdateAllowed()
        {
        }

        public override void PropertyInitialized()
        {
            if (Property != null)
            {
                Property.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == "Value")
                    {
                        ShowValue();
                    }
                };
            }
        }

        public new static StateSwitchMaskedControl Create(UiControl uiControl)
        {
            var control = new StateSwitchMaskedControl().Initialize(uiControl, PropertyVault.Default.GenerateProperty(uiControl)).AddCollectionItems(uiControl);
            foreach (SelectableDynamicPropertyBase<int> item in control.Collection)
            {
                item.PropertyChanged += control.Item_PropertyChanged;
            }
            // Brings the items in line with the value the property already holds.
            control.ShowValue();
            return control;
        }

        private void Item_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (!_showingValue && e.PropertyName == "IsSelected" && Property != null)
            {
                // For example, items with values 1, 2 and 4, with 1 and 4 selected, give the mask
                // 5.
                Property.UpdateValue(Collection.Where(x => x.IsSelected).Aggregate(0, (mask, x) => mask | x.Value));
            }
        }

        private void ShowValue()
        {
            long mask = Property == null ? 0 : TypeConverter.Convert<long>(Property.GetValue());
            _showingValue = true;
            foreach (SelectableDynamicPropertyBase<int> item in Collection)
            {
                // An item counts as set when any of its bits is in the mask, so an item with value
                // 0 is never selected. A null Property gives mask 0, which clears all items.
                item.IsSelected = (mask & item.Value) != 0;
            }
            _showingValue = false;
        }
    }
}
