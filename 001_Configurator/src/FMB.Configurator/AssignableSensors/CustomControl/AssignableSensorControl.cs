using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using UI.Core.Helpers.Extensions;

namespace FMB.Configurator.AssignableSensors.CustomControl
{
    /// <summary>
    /// Class <see cref="AssignableSensorControl"/> holds all connections between GUI (comboBox) and collection.
    /// </summary>
    [TemplatePart(Name = "ComboBox", Type = typeof(ComboBox))]
    public class AssignableSensorControl : Control
    {
        /// <summary>
        /// The Ids dependency property is DependencyProperty: "Ids" of type: ObservableCollection of AssignableSensor.
        /// 
        /// Observable collection of <see cref="AssignableSensor"/> objects, that is showing IDs in GUI comboBox.
        /// </summary>
        public static readonly DependencyProperty IdsProperty =
            DependencyProperty.Register("Ids", typeof(ObservableCollection<AssignableSensor>), typeof(AssignableSensorControl), new FrameworkPropertyMetadata(new PropertyChangedCallback(OnIdsChanged)));

        /// <summary>
        /// The Value dependency property is DependencyProperty: "Value" of type: string.
        /// 
        /// String value, selected from displayed IDs. This value is updated or changed when IDs is updated in UI.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(string), typeof(AssignableSensorControl), new FrameworkPropertyMetadata(string.Empty, new PropertyChangedCallback(OnValueChanged)));

        /// <summary>
        /// Assignable ID collection
        /// <para>
        /// Private collection of <see cref="AssignableSensor"/> objects, that holds ids:
        ///  descripion (type of the temperature sensor) and Id (number)
        /// </para>
        /// </summary>
        private ObservableCollection<AssignableSensor> _localIds;

        /// <summary>
        /// Assignable ID control. It is a comboBox in this case.
        /// <br />
        /// GUI/UI element, that is binded to collection and all values are represented on it
        /// </summary>
        private ComboBox _comboBoxElement;

        /// <summary>
        /// Initializes a new instance of the <see cref="AssignableSensorControl"/> class and
        /// set DefaultStyleKey of type <see cref="AssignableSensorControl"/>
        /// </summary>
        public AssignableSensorControl()
        {
            // Starts with an empty collection so UpdateItemsSource can detach its handler before
            // Ids is ever set.
            _localIds = new ObservableCollection<AssignableSensor>();
            DefaultStyleKey = typeof(AssignableSensorControl);
        }

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application
        ///  code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate" />. 
        /// <para>
        ///     In simplier terms, this method is called by the framework whenever a new <see cref="E:System.Windows.FrameworkElement.Style" /> is applied.
        /// </para>
        /// </summary>
        public override void OnApplyTemplate()
        {
            // A missing template part, or one that is not a ComboBox, yields null. The setter then
            // only detaches the previous element.
            ComboBoxElement = GetTemplateChild("ComboBox") as ComboBox;
        }

        /// <summary>
        /// Gets or sets AssignableSensorControl viewModel Comboxbox
        /// </summary>
        /// <value>
        /// Comboxbox where aall Ids are stored and showen in UI
        /// </value>
        public ComboBox ComboBoxElement
        {
            get { return _comboBoxElement; }
            set
            {
                // Detaches the previous element first, so a re-applied template leaves no handlers
                // or binding on the old ComboBox.
                if (_comboBoxElement != null)
                {
                    // unsubscribe from events
                    _comboBoxElement.KeyUp -= OnKeyUp;
                    _comboBoxElement.SelectionChanged -= ComboBoxElement_SelectionChanged;
                    // clear the existing binding
                    BindingOperations.ClearAllBindings(_comboBoxElement);
                }

                _comboBoxElement = value;

                if (_comboBoxElement != null)
                {
                    // subscribe to events
                    _comboBoxElement.KeyUp += OnKeyUp;
                    _comboBoxElement.SelectionChanged += ComboBoxElement_SelectionChanged;

                    // bind comboxbox items list to internal/local collection
                    // of Ids of type obsarvablecollection of 
                    // AssignableSensors onject
                    // binding afterwards will be exported when comboBox is updated
                    _comboBoxElement.ItemsSource = _localIds;

                    // set up a binding on the underlying comboxbox element to the Value property
                    var customBinding = new Binding("Value")
                    {
                        // bindable instance where to get its values from
                        Source = this,

                        // property is bindable in two ways - from instance to element and vise versa
                        Mode = BindingMode.TwoWay,

                        // update the source whenever the text box update
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,

                        // raise notification whenever binded source is updated
                        NotifyOnSourceUpdated = true,

                        // raise notification whenever binded target is updated
                        NotifyOnTargetUpdated = true,

                        // raise notification whenever validation error occurs
                        NotifyOnValidationError = true
                    };

                    // ComboBox text and Value are bound two-way. Every typed change updates Value,
                    // which then goes through OnValueChanged.
                    _comboBoxElement.SetBinding(ComboBox.TextProperty, customBinding);
                }
            }
        }

        /// <summary>
        /// Gets or sets assignable ID collection
        /// <para>
        /// Collection of <see cref="AssignableSensor"/> objects, that holds ids:
        ///  descripion (type of the temperature sensor) and Id (number)
        /// </para>
        /// </summary>
        /// <value>
        /// Assignable collection of IDs
        /// </value>
        public ObservableCollection<AssignableSensor> Ids
        {
            get { return (ObservableCollection<AssignableSensor>)GetValue(IdsProperty); }
            set { SetValue(IdsProperty, value); }
        }

        /// <summary>
        /// Gets or sets assignable ID control.
        /// <para>
        /// GUI/UI element, that is binded to collection and all values are represented on it
        /// </para>
        /// </summary>
        /// <value>
        /// Assignable ID value
        /// </value>
        public string Value
        {
            get { return (string)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Event raises when selected (lost focus and search results) item changes in comboBox (GUI):
        /// <para>
        /// Switching from one ID to another so that previously selected ID remains free (selectable and visible)
        /// </para>
        /// </summary>
        /// <param name="sender">
        /// The source of the event.
        /// </param>
        /// <param name="e">
        /// The instance containing the event data.
        /// </param>
        private void ComboBoxElement_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Deselected entries are released: they become selectable and visible again.
            foreach (var removedItem in e.RemovedItems)
            {
                _localIds.FirstOrDefault(x => x == removedItem as AssignableSensor)
                    .IfNotNull(x =>
                               {
                                   x.IsSelectable = true;
                                   x.IsVisible = true;
                               });
            }

            foreach (var addedItem in e.AddedItems)
            {
                // Every item must be an AssignableSensor. Any other item gives a null here, which
                // is then dereferenced.
                var addedAssignableSensor = addedItem as AssignableSensor;

                // ID "0" stays free for all sensors
                if (!addedAssignableSensor.Id.Equals("0"))
                {
                    _localIds.FirstOrDefault(x => x == addedItem as AssignableSensor)
                        .IfNotNull(x =>
                                   {
                                       x.IsSelectable = false;
                                       x.IsVisible = false;
                                       // Writing Value re-enters OnValueChanged, which selects the
                                       // same Id again.
                                       Value = x.Id;
                                   });
                }
            }
        }

        /// <summary>
        /// Event rises after key release, when user removes value 
        /// and then focuses away from comboBox to search for new id to assign temperature sensor to.
        /// 
        /// Following method resets internal 'value' property value and visual comboBox (GUI) value to
        /// '0' if the user leaves the comboBox and no Id has been selected or entered.
        /// </summary>
        /// <param name="sender">
        /// The source of the event.
        /// </param>
        /// <param name="e">
        /// The <see cref="KeyEventArgs"/> instance containing the event data.
        /// </param>
        private void OnKeyUp(object sender, KeyEventArgs e)
        {
            // Empty text or "0" selects the item at index 1 and shows "0". The collection must
            // hold at least two items, otherwise the indexer throws.
            if (string.IsNullOrEmpty(ComboBoxElement.Text) || ComboBoxElement.Text.Equals("0"))
            {
                ComboBoxElement.SelectedItem = _localIds[1];
                ComboBoxElement.Text = "0";
                // Marks the key as handled so it is not processed further.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Event rises when ids dependency property value (assignable ids is changed)
        /// </summary>
        /// <param name="d">
        /// The d.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private static void OnIdsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var assignableSensorControl = d as AssignableSensorControl;
            if (assignableSensorControl == null)
            {
                return;
            }

            // A null or wrongly typed new collection is ignored, and the control keeps its
            // previous list.
            var idCollection = e.NewValue as ObservableCollection<AssignableSensor>;
            if (idCollection == null)
            {
                return;
            }

            assignableSensorControl.UpdateItemsSource(idCollection);
        }

        /// <summary>
        /// Event rises when value dependency property value (assignable id is changed)
        /// </summary>
        /// <param name="d">
        /// The d.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var assignableSensorControl = d as AssignableSensorControl;
            if (assignableSensorControl == null)
            {
                return;
            }

            // Only values that parse as long reach UpdateValue. For example "12" becomes 12, while
            // "", "abc" and the default empty string are ignored.
            if (e.NewValue == null)
            {
                return;
            }

            long newValue;
            bool success = long.TryParse(e.NewValue.ToString(), out newValue);

            if (!success)
            {
                return;
            }

            assignableSensorControl.UpdateValue(newValue);
        }

        /// <summary>
        /// Updates collection value when occurred <see cref="IdsProperty"/> event.
        /// </summary>
        /// <param name="newCollection">
        /// New collection holds assignable ids and its values
        /// </param>
        private void UpdateItemsSource(ObservableCollection<AssignableSensor> newCollection)
        {
            // Moves the handler from the old collection to the new one, so changes to the old list
            // no longer touch the ComboBox.
            _localIds.CollectionChanged -= LocalIds_CollectionChanged;
            _localIds = newCollection;

            _localIds.CollectionChanged += LocalIds_CollectionChanged;

            // Before the template is applied, the collection is only stored here. The
            // ComboBoxElement setter attaches it later.
            if (ComboBoxElement != null)
            {
                ComboBoxElement.ItemsSource = _localIds;
            }
        }

        /// <summary>
        /// Event rises when accured <see cref="_localIds"/> collection change.
        /// </summary>
        /// <param name="sender">
        /// Control that raised event.
        /// </param>
        /// <param name="e">
        /// Event information.
        /// </param>
        private void LocalIds_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (var newItem in e.NewItems)
                    {
                        var newAssignableSensor = newItem as AssignableSensor;

                        // Only if occuring array element of type AssignableSensor
                        if (newAssignableSensor != null && ComboBoxElement != null)
                        {
                            // Save assignable sensor value in this moment
                            var value = ComboBoxElement.Text;

                            if (newAssignableSensor.Id.Equals(value))
                            {
                                ComboBoxElement.SelectedValue = newAssignableSensor.Id;
                            }
                            else
                            {
                                ComboBoxElement.Text = value.ToString(CultureInfo.InvariantCulture);
                            }
                        }
                    }

                    break;

                default: break;
            }
        }

        /// <summary>
        /// Method resets all setting relating to <see cref="ValueProperty"/>.
        /// </summary>
        /// <param name="newValue">
        /// New incoming assignable ID value
        /// </param>
        private void UpdateValue(long newValue)
        {
            if (ComboBoxElement != null)
            {
                // Compares against the long formatted back to text, using ordinal comparison. For
                // example, 7 matches Id "7" but not "07".
                var assignableSensor = _localIds.FirstOrDefault(x => x.Id.Equals(newValue.ToString(), StringComparison.Ordinal));
                // -1 is never selected as an item. Like any value with no matching Id, it is shown
                // only as text.
                if (assignableSensor != null && !newValue.ToString().Equals("-1", StringComparison.Ordinal))
                {
                    ComboBoxElement.SelectedValue = assignableSensor.Id;
                }
                else
                {
                    ComboBoxElement.Text = newValue.ToString(CultureInfo.InvariantCulture);
                }
            }
        }
    }
}
