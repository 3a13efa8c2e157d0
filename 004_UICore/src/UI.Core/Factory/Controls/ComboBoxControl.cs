/*
 * Drop-down control over int values whose AllowedValues follow the items added to or removed from
 * its collection. The factories copy flags from the UiControl configuration. They fill the
 * collection either with fixed items from CollectionConfiguration or, for a ListConfiguration, by
 * subscribing Collection to the Messenger relay under StartId, so the registered source list
 * replaces the collection.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using UI.Core.Config;
using UI.Core.Conventions;
using UI.Core.Converters;
using UI.Core.EventMessenger;
using UI.Core.Factory.DynamicProperties;
using UI.Core.Helpers.Types;

namespace UI.Core.Factory.Controls
{
    public class ComboBoxControl : CollectionControlBase<int>
    {
        public ComboBoxControl()
        {
            // Only the collection present at construction is hooked. A collection assigned later
            // through the Collection setter does not update AllowedValues.
            Collection.CollectionChanged += Collection_CollectionChanged;
        }

        public override ControlType ControlType
        {
            get { return ControlType.DropDownList; }
        }
        
        private void Collection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Remove are handled. Reset, Replace and Move leave AllowedValues as they
            // are.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Remove:
                    foreach (SelectableDynamicPropertyBase<int> oldValue in e.OldItems)
                    {
                        RemoveAllowedValue(oldValue.Value);
                    }
                    break;
                case NotifyCollectionChangedAction.Add:
                    foreach (SelectableDynamicPropertyBase<int> newValue in e.NewItems)
                    {
                        AddAllowedValue(newValue.Value);
                    }
                    break;
            }
        }

        /// <summary>
        /// Builds the property from the UiControl alone. Each fixed item's Key is the ParameterId
        /// in invariant-culture text, and its value is converted to int.
        /// </summary>
        public static ComboBoxControl Create(UiControl uiControl)
        {
            ComboBoxControl control = new ComboBoxControl()
            {
                ValidationRule = uiControl.Validate,
                Disabled = uiControl.Disabled,
                ReadOnly = uiControl.ReadOnly,
                Property = PropertyVault.Default.GenerateProperty(uiControl),
                LabelControl = LabelControl.Create(uiControl)
            };

            if (uiControl.CollectionConfiguration != null)
            {
                // Each Add raises CollectionChanged, so AllowedValues ends up equal to the
                // configured item values; for example, items 0, 1 and 2 give [0, 1, 2].
                foreach (CollectionItem item in uiControl.CollectionConfiguration.CollectionItems)
                {
                    control.Collection.Add(
                        new SelectableDynamicPropertyBase<int>(item.Text)
                        {
                            Key = uiControl.ParameterId.ToString(CultureInfo.InvariantCulture),
                            CollectionName = uiControl.CollectionConfiguration.Name,
                            Value = (int)TypeConverter.Convert(typeof(int), item.Value)
                        });
                }
            }
            if (uiControl.ListConfiguration != null)
            {
                // If no source is registered under StartId yet, the Messenger queues this
                // subscription until it is. Here the relayed value is assigned to Collection
                // without a converter.
                Messenger.Instance.Subscribe<ComboBoxControl, ObservableCollection<SelectableDynamicPropertyBase<int>>>(control,
                    x => x.Collection, uiControl.ListConfiguration.StartId);
            }
            return control;
        }

        /// <summary>
        /// Like the other overload, but parameterId replaces the UiControl's id for both the
        /// property and the item keys. defaultValue seeds the property, and the relayed list goes
        /// through ComboBoxItemsSourceConverter.
        /// </summary>
        public static ComboBoxControl Create(int parameterId, UiControl uiControl, object defaultValue)
        {
            ComboBoxControl control = new ComboBoxControl()
            {
                ValidationRule = uiControl.Validate,
                Disabled = uiControl.Disabled,
                ReadOnly = uiControl.ReadOnly,
                Property = PropertyVault.Default.GenerateProperty(parameterId, uiControl, defaultValue),
                LabelControl = LabelControl.Create(uiControl)
            };

            if (uiControl.CollectionConfiguration != null)
            {
                foreach (CollectionItem item in uiControl.CollectionConfiguration.CollectionItems)
                {
                    control.Collection.Add(
                        new SelectableDynamicPropertyBase<int>(item.Text)
                        {
                            Key = parameterId.ToString(CultureInfo.InvariantCulture),
                            CollectionName = uiControl.CollectionConfiguration.Name,
                            Value = (int)TypeConverter.Convert(typeof(int), item.Value)
                        });
                }
            }
            if (uiControl.ListConfiguration != null)
            {
                Messenger.Instance.Subscribe<ComboBoxControl, ObservableCollection<SelectableDynamicPropertyBase<int>>>(control,
                    x => x.Collection, uiControl.ListConfiguration.StartId, new ComboBoxItemsSourceConverter());
            }
            return control;
        }
    }
}
