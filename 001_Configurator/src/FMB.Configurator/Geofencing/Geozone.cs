using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Jalterex.WPF.Base;
using UI.Core.Factory.Controls;

namespace FMB.Configurator.Geofencing
{
    /// <summary>
    /// One geozone of the geofencing page: the controls of its parameters (GeozoneCollection) and whether it is the selected
    /// one. A change of a parameter's value is announced under the name of its control (ShapeType, X1, Radius …).
    /// </summary>
    public class Geozone : Model
    {
        /// <summary>
        /// One handler per property name, the one hooked to that control's Property, so that
        /// replacing the control can unhook it again.
        /// </summary>
        private readonly Dictionary<string, PropertyChangedEventHandler> _valueChangedHandlers = new Dictionary<string, PropertyChangedEventHandler>();

        private StateSwitchControl _priority;
        private StateSwitchControl _eventType;
        private StateSwitchControl _eventOnly;
        private StateSwitchControl _shapeType;
        private StateSwitchControl _overspeeding;
        private IntegerUpDownControl _frameBorder;
        private IntegerUpDownControl _radius;
        private IntegerUpDownControl _maxAllowedSpeed;
        private DoubleUpDownControl _x1;
        private DoubleUpDownControl _y1;
        private DoubleUpDownControl _x2;
        private DoubleUpDownControl _y2;
        private ComboBoxControl _sendSmsTo;
        private TextBoxControl _smsText;
        private bool _isSelected;

        public Geozone(ushort id)
        {
            Id = id;
        }

        /// <summary>The zone's index, from 0 (also the index of its map item and the Id attribute of its shape).</summary>
        public int Id { get; private set; }

        public StateSwitchControl Priority
        {
            get { return _priority; }
            set { SetControl(ref _priority, value); }
        }

        public StateSwitchControl EventType
        {
            get { return _eventType; }
            set { SetControl(ref _eventType, value); }
        }

        public StateSwitchControl EventOnly
        {
            get { return _eventOnly; }
            set { SetControl(ref _eventOnly, value); }
        }

        /// <summary>Circle or rectangle (Jalterex.MapControl.Shapes.ShapeType).</summary>
        public StateSwitchControl ShapeType
        {
            get { return _shapeType; }
            set { SetControl(ref _shapeType, value); }
        }

        public StateSwitchControl Overspeeding
        {
            get { return _overspeeding; }
            set { SetControl(ref _overspeeding, value); }
        }

        public IntegerUpDownControl FrameBorder
        {
            get { return _frameBorder; }
            set { SetControl(ref _frameBorder, value); }
        }

        /// <summary>A circle's radius in metres.</summary>
        public IntegerUpDownControl Radius
        {
            get { return _radius; }
            set { SetControl(ref _radius, value); }
        }

        public IntegerUpDownControl MaxAllowedSpeed
        {
            get { return _maxAllowedSpeed; }
            set { SetControl(ref _maxAllowedSpeed, value); }
        }

        /// <summary>Longitude of a circle's centre, or of a rectangle's west side.</summary>
        public DoubleUpDownControl X1
        {
            get { return _x1; }
            set { SetControl(ref _x1, value); }
        }

        /// <summary>Latitude of a circle's centre, or of a rectangle's north side.</summary>
        public DoubleUpDownControl Y1
        {
            get { return _y1; }
            set { SetControl(ref _y1, value); }
        }

        /// <summary>Longitude of a rectangle's east side.</summary>
        public DoubleUpDownControl X2
        {
            get { return _x2; }
            set { SetControl(ref _x2, value); }
        }

        /// <summary>Latitude of a rectangle's south side.</summary>
        public DoubleUpDownControl Y2
        {
            get { return _y2; }
            set { SetControl(ref _y2, value); }
        }

        public ComboBoxControl SendSmsTo
        {
            get { return _sendSmsTo; }
            set { SetControl(ref _sendSmsTo, value); }
        }

        public TextBoxControl SmsText
        {
            get { return _smsText; }
            set { SetControl(ref _smsText, value); }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetProperty(ref _isSelected, value); }
        }

        /// <summary>
        /// Gives every parameter of the zone its default value back: the shape first, so that the page redraws the zone from
        /// the coordinates as they end.
        /// </summary>
        public void Reset()
        {
            foreach (var control in new ControlBase[] { ShapeType, Priority, EventType, EventOnly, Overspeeding, FrameBorder, Radius, MaxAllowedSpeed, X1, Y1, X2, Y2, SendSmsTo, SmsText })
            {
                // Controls not yet given, or without a parameter behind them, are skipped rather
                // than reset.
                if (control != null && control.Property != null)
                {
                    control.ResetToDefault();
                }
            }
        }

        /// <summary>
        /// Swaps the control behind a property. It unhooks the old control's handler and raises
        /// PropertyChanged for the swap. It then hooks a handler on the new control's Property that
        /// raises the same name whenever its Value changes.
        /// </summary>
        private void SetControl<T>(ref T field, T value, [CallerMemberName] string propertyName = null) where T : ControlBase
        {
            // Same instance: returning here keeps a second handler from being hooked to the same
            // Property, which would announce every change twice.
            if (ReferenceEquals(field, value))
            {
                return;
            }

            PropertyChangedEventHandler handler;
            // Without this, the old control's value changes would still be announced under this
            // name after it was replaced.
            if (field != null && field.Property != null && _valueChangedHandlers.TryGetValue(propertyName, out handler))
            {
                field.Property.PropertyChanged -= handler;
            }

            // The swap is announced before the new handler exists, so listeners see the new
            // control first and its value changes after.
            SetProperty(ref field, value, propertyName);
            // A control without a Property has no value to follow, so the property then announces
            // only the swap.
            if (value == null || value.Property == null)
            {
                return;
            }

            handler = (sender, e) =>
            {
                // Only Value is forwarded; other changes of the parameter stay unannounced.
                if (e.PropertyName == "Value")
                {
                    OnPropertyChanged(propertyName);
                }
            };
            // Overwrites the entry for this name, so the dictionary holds only the handler that is
            // currently hooked.
            _valueChangedHandlers[propertyName] = handler;
            value.Property.PropertyChanged += handler;
        }
    }
}
