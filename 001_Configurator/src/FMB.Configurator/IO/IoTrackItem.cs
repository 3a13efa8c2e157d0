/*
 * Describes one row of an I/O table as bindable state: integer ids, a status flag and value, and a
 * UI control object for each editable column. Each setter passes through SetProperty from the
 * Model base, so assigning a new id, value or control notifies bound views.
 */
using Jalterex.WPF.Base;
using UI.Core.Factory.Controls;

namespace FMB.Configurator.IO
{
    public class IoTrackItem : Model
    {
        private LabelControl _name;
        /// <summary>
        /// Unlike most columns, this id and SmsEventId are plain integers, not controls.
        /// </summary>
        private int _ioId;
        private LabelControl _units;
        private int _smsEventId;
        /// <summary>
        /// This flag is kept apart from _statusValue, and nothing in this class ties the two, so a
        /// value can be present while the flag is false.
        /// </summary>
        private bool _statusAvaliable;
        /// <summary>
        /// Typed as object, so it can hold any value (boxed for value types) or null, and readers
        /// must cast it.
        /// </summary>
        private object _statusValue;
        private StateSwitchControl _priority;
        private ComboBoxControl _operand;
        /// <summary>
        /// High and low levels are separate controls, and this class enforces no ordering between
        /// them.
        /// </summary>
        private DoubleUpDownControl _highLevel;
        private DoubleUpDownControl _lowLevel;
        private StateSwitchControl _eventOnly;
        private DoubleUpDownControl _averagingConstant;
        private ComboBoxControl _phone;
        private TextBoxControl _text;

        #region Public fields

        /// <summary>
        /// This is a LabelControl rather than a string, unlike IoModel.Name, so the row exposes the
        /// name as a control for binding.
        /// </summary>
        public LabelControl Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        public int IoId
        {
            get { return _ioId; }
            set { SetProperty(ref _ioId, value); }
        }

        public LabelControl Units
        {
            get { return _units; }
            set { SetProperty(ref _units, value); }
        }

        public int SmsEventId
        {
            get { return _smsEventId; }
            set { SetProperty(ref _smsEventId, value); }
        }

        public bool StatusAvaliable
        {
            get { return _statusAvaliable; }
            set { SetProperty(ref _statusAvaliable, value); }
        }

        public object StatusValue
        {
            get { return _statusValue; }
            set { SetProperty(ref _statusValue, value); }
        }

        public StateSwitchControl Priority
        {
            get { return _priority; }
            set { SetProperty(ref _priority, value); }
        }

        public ComboBoxControl Operand
        {
            get { return _operand; }
            set { SetProperty(ref _operand, value); }
        }

        public DoubleUpDownControl HighLevel
        {
            get { return _highLevel; }
            set { SetProperty(ref _highLevel, value); }
        }

        public DoubleUpDownControl LowLevel
        {
            get { return _lowLevel; }
            set { SetProperty(ref _lowLevel, value); }
        }

        public StateSwitchControl EventOnly
        {
            get { return _eventOnly; }
            set { SetProperty(ref _eventOnly, value); }
        }

        public DoubleUpDownControl AveragingConstant
        {
            get { return _averagingConstant; }
            set { SetProperty(ref _averagingConstant, value); }
        }

        public ComboBoxControl Phone
        {
            get { return _phone; }
            set { SetProperty(ref _phone, value); }
        }

        public TextBoxControl Text
        {
            get { return _text; }
            set { SetProperty(ref _text, value); }
        }

        #endregion
    }
}
