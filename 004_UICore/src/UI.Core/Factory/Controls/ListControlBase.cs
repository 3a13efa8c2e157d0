/*
 * Base for labeled controls over a list of dynamic properties. A change on any added item raises a
 * "Values" change on the control so views bound to Values refresh.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using UI.Core.Factory.DynamicProperties;

namespace UI.Core.Factory.Controls
{
    public abstract class ListControlBase<T> : LabeledControlBase where T : DynamicPropertyBase
    {
        /// <summary>
        /// One delegate instance is kept so that -= detaches exactly what += attached; a new lambda
        /// each time would not match.
        /// </summary>
        private readonly PropertyChangedEventHandler _notifyValuesPropertyChanged;
        private ObservableCollection<T> _values;

        protected ListControlBase()
        {
            _notifyValuesPropertyChanged = (sender, e) => Update();
            _values = new ObservableCollection<T>();
            _values.CollectionChanged += Values_CollectionChanged;
        }

        public ObservableCollection<T> Values 
        {
            get { return _values; }
            // The CollectionChanged handler moves from the old collection to the new one. Items
            // already in the new collection are not hooked; only items added later are.
            set
            {
                if (_values != null)
                    _values.CollectionChanged -= Values_CollectionChanged;

                SetProperty<ObservableCollection<T>>(ref _values, value);

                if (value != null)
                    value.CollectionChanged += Values_CollectionChanged;
            }
        }

        private void Values_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only additions are handled. Removed items keep the handler and can still trigger
            // Update.
            if (e.Action != NotifyCollectionChangedAction.Add || e.NewItems == null)
            {
                return;
            }
            foreach (T newItem in e.NewItems)
            {
                if (newItem == null)
                {
                    continue;
                }
                // Detaching first stops an item that is added twice from being hooked twice.
                newItem.PropertyChanged -= _notifyValuesPropertyChanged;
                newItem.PropertyChanged += _notifyValuesPropertyChanged;
            }
        }

        public void Update()
        {
            OnPropertyChanged("Values");
        }
    }
}
