/*
 * Base for labeled controls that pick a value of type T from a collection of selectable items,
 * with an optional allowed-values list. Replacing the collection keeps the property's current
 * value only when the new collection has more than one item; otherwise the value becomes 0.
 * UpdateAllowed resets the property to its default when the current value is not allowed. An empty
 * allowed list accepts any value.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UI.Core.Factory.DynamicProperties;
using UI.Core.Helpers.Types;

namespace UI.Core.Factory.Controls
{
    public abstract class CollectionControlBase<T> : LabeledControlBase
    {
        private List<T> _allowedValues;
        private ObservableCollection<SelectableDynamicPropertyBase<T>> _collection;
        
        protected CollectionControlBase()
        {
            Collection = new ObservableCollection<SelectableDynamicPropertyBase<T>>();
            AllowedValues = new List<T>();
        }

        public List<T> AllowedValues
        {
            get { return _allowedValues; }
            set { SetProperty(ref _allowedValues, value); }
        }

        public ObservableCollection<SelectableDynamicPropertyBase<T>> Collection
        {
            get { return _collection; }
            set
            {
                // The value is read before the swap so it can be written back afterwards. For
                // example, value 3 with a new five-item collection stays 3, but a one-item or
                // empty collection sets it to 0.
                object preservedValue = null;
                if (Property != null)
                {
                    preservedValue = Property.GetValue();
                }
                SetProperty(ref _collection, value);
                if (Property == null)
                {
                    return;
                }
                if (_collection != null && _collection.Count > 1)
                {
                    Property.UpdateValue(preservedValue);
                }
                else
                {
                    Property.UpdateValue(0);
                }
            }
        }

        /// <summary>
        /// Values are converted to T first, and null is ignored. Duplicates are kept, and
        /// List.Remove takes out only the first match.
        /// </summary>
        public void AddAllowedValue(object value)
        {
            if (value == null)
            {
                return;
            }
            AllowedValues.Add(ObjectToValue(value));
        }

        public void RemoveAllowedValue(object value)
        {
            if (value == null)
            {
                return;
            }
            AllowedValues.Remove(ObjectToValue(value));
        }

        /// <summary>
        /// Requires Property to be set, since its value is read unconditionally.
        /// </summary>
        public override void UpdateAllowed()
        {
            if (!ValidateAllowed(ObjectToValue(Property.GetValue())))
            {
                ResetToDefault();
            }
        }

        private bool ValidateAllowed(T value)
        {
            if (AllowedValues.Count == 0)
            {
                return true;
            }
            return AllowedValues.Contains(value);
        }

        private static T ObjectToValue(object value)
        {
            return TypeConverter.Convert<T>(value);
        }
    }
}
