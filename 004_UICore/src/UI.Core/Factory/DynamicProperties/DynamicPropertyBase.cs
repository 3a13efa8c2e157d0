using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace UI.Core.Factory.DynamicProperties
{
    /// <summary>
    /// The value of one configuration parameter (PropertyVault keeps one per parameter id). It remembers the value last
    /// committed (read from the device, written to it, or the spec default), so that only what the user changed since
    /// then counts as modified.
    /// </summary>
    public abstract class DynamicPropertyBase : INotifyPropertyChanged
    {
        private readonly List<Action<object>> _dependencies = new List<Action<object>>();

        public event PropertyChangedEventHandler PropertyChanged;

        public int Id { get; set; }

        /// <summary>
        /// The value differs from the one last committed.
        /// </summary>
        public abstract bool WasModified { get; }

        public abstract object GetValue();

        /// <summary>
        /// A user's edit: sets the value, which stays modified until committed.
        /// </summary>
        public abstract void UpdateValue(object value);

        /// <summary>
        /// A value read from the device or written to it: sets the value and commits it.
        /// </summary>
        public void CommitValue(object value)
        {
            UpdateValue(value);
            Commit();
        }

        public abstract void ResetToDefault();

        /// <summary>
        /// Makes <paramref name="defaultValue"/> the default and sets the value to it.
        /// </summary>
        public abstract void ResetToDefault(object defaultValue);

        /// <summary>
        /// Takes the current value as the committed one.
        /// </summary>
        public abstract void Commit();

        /// <summary>
        /// Calls <paramref name="dependency"/> with the value now and whenever the value changes (another property's
        /// bounds follow it).
        /// </summary>
        public void AddDependency(Action<object> dependency)
        {
            _dependencies.Add(dependency);
            dependency(GetValue());
        }

        protected void OnValueChanged()
        {
            OnPropertyChanged("Value");
            OnPropertyChanged("WasModified");
            foreach (var dependency in _dependencies)
            {
                dependency(GetValue());
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
