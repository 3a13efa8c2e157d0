using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using Jalterex.WPF.Base;

namespace FMB.Configurator.AssignableSensors.CustomControl
{
    /// <summary>
    /// Class <see cref="AssignableSensorsCollection"/> holds all necessary collection information
    /// for selecting or getting selected temperature / humidity sensor
    /// </summary>
    public class AssignableSensorsCollection : ViewModel
    {
        /// <summary>
        /// Observable collection of <see cref="AssignableSensor"/> objects. 
        /// <para>
        /// Collection of <see cref="AssignableSensor"/>, that contains temperature/humidity sensors ids
        /// and its descriptions. Under each index of collection items it GUI is binded to ids values.
        /// </para>
        /// </summary>
        private ObservableCollection<AssignableSensor> _assignableSensors;

        /// <summary>
        /// Initializes a new instance of the <see cref="AssignableSensorsCollection"/> class.
        /// </summary>
        public AssignableSensorsCollection()
        {
            AssignableSensors = new ObservableCollection<AssignableSensor>
                                {
                                    new AssignableSensor("Select ID", "-1", false, true),
                                    new AssignableSensor("0", "0", true, true)
                                };

            AssignableSensors.CollectionChanged += AssignableSensors_CollectionChanged;
        }

        /// <summary>
        /// Gets AssignableSensors collection which contains AssignableSensor values.
        /// </summary>
        /// <value>
        /// <see cref="ObservableCollection{T}"/> of <see cref="AssignableSensor"/> objects.
        /// </value>
        public ObservableCollection<AssignableSensor> AssignableSensors
        {
            get
            {
                return _assignableSensors;
            }

            set
            {
                SetProperty(ref _assignableSensors, value);
            }
        }

        /// <summary>
        /// Event is raised when collection <see cref="_assignableSensors"/> changes.
        /// </summary>
        /// <param name="sender">The control that raises the event</param>
        /// <param name="e">Event information</param>
        private void AssignableSensors_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Every added sensor's property changes are forwarded as a change of the whole
                    // AssignableSensors property, so the GUI bindings read the collection again.
                    foreach (AssignableSensor newAssignableSensor in e.NewItems)
                    {
                        newAssignableSensor.PropertyChanged += AssignableSensor_PropertyChanged;
                    }

                    OnPropertyChanged("AssignableSensors");
                    break;

                case NotifyCollectionChangedAction.Remove:
                    {
                        foreach (AssignableSensor removedAssignableSensor in e.OldItems)
                        {
                            // Sensors whose Id is exactly "0" (ordinal comparison) keep their
                            // handler when removed. A null Id here throws NullReferenceException.
                            if (!removedAssignableSensor.Id.Equals("0", System.StringComparison.Ordinal))
                            {
                                removedAssignableSensor.PropertyChanged -= AssignableSensor_PropertyChanged;
                            }
                        }

                        OnPropertyChanged("AssignableSensors");
                        break;
                    }
                // Replace, Move and Reset attach or detach no handlers and raise no notification,
                // so a Clear leaves every old handler attached.
                default: break;
            }
        }

        /// <summary>
        /// Method is raised when some property of collection selected item changes.
        /// </summary>
        /// <param name="sender">The control that raises the event</param>
        /// <param name="e">Event information</param>
        private void AssignableSensor_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The property name in e is ignored. Any change on any subscribed sensor is reported
            // the same way.
            OnPropertyChanged("AssignableSensors");
        }
    }
}
