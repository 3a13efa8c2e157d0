using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace UI.Core.Helpers
{
    /// <summary>
    /// A dictionary that tells its bindings when it changes: a view binds an entry by key (<c>Statuses[768]</c>) or lists them all.
    /// </summary>
    public class ObservableDictionary<TKey, TValue> : IDictionary<TKey, TValue>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        /// <summary>
        /// Every change must go through the members below, or bindings are not told.
        /// </summary>
        private readonly Dictionary<TKey, TValue> _dictionary = new Dictionary<TKey, TValue>();

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        public TValue this[TKey key]
        {
            // A missing key throws KeyNotFoundException. Use TryGetValue when the entry may be
            // absent.
            get { return _dictionary[key]; }
            set
            {
                // Adds or replaces. Either way, one full set of change events follows.
                _dictionary[key] = value;
                OnChanged();
            }
        }

        public ICollection<TKey> Keys
        {
            // A live read-only view of the inner dictionary, not a snapshot.
            get { return _dictionary.Keys; }
        }

        public ICollection<TValue> Values
        {
            get { return _dictionary.Values; }
        }

        public int Count
        {
            get { return _dictionary.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public void Add(TKey key, TValue value)
        {
            // A duplicate key throws before any event is raised.
            _dictionary.Add(key, value);
            OnChanged();
        }

        public void Add(KeyValuePair<TKey, TValue> item)
        {
            Add(item.Key, item.Value);
        }

        public bool Remove(TKey key)
        {
            // Removing a missing key raises nothing.
            if (!_dictionary.Remove(key))
            {
                return false;
            }
            OnChanged();
            return true;
        }

        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            // Removes only when the stored value also equals item.Value under TValue's default
            // equality.
            return Contains(item) && Remove(item.Key);
        }

        public void Clear()
        {
            // Raises events even when already empty.
            _dictionary.Clear();
            OnChanged();
        }

        public bool ContainsKey(TKey key)
        {
            return _dictionary.ContainsKey(key);
        }

        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            return ((ICollection<KeyValuePair<TKey, TValue>>)_dictionary).Contains(item);
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            return _dictionary.TryGetValue(key, out value);
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            ((ICollection<KeyValuePair<TKey, TValue>>)_dictionary).CopyTo(array, arrayIndex);
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            // Changing the dictionary while enumerating throws InvalidOperationException.
            return _dictionary.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        // Entries have no index of their own: lists are told to read the dictionary again, bindings by key to read their entry.
        private void OnChanged()
        {
            // Events are raised synchronously on the thread that made the change, after the
            // change.
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Count)));
            // "Item[]" is the name that makes indexer bindings such as Statuses[768] read again.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Keys)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Values)));
        }
    }
}
