/*
 * Base view model for generated controls, holding a dynamic property plus validation and
 * presentation flags. The value methods forward to Property, so they need it to be set. Setting
 * Visibility to Visible makes the control re-check its value against what is allowed.
 */
using System.Windows;
using System.Windows.Controls;
using UI.Core.Conventions;
using UI.Core.Factory.DynamicProperties;

namespace UI.Core.Factory.Controls
{
	public abstract class ControlBase : Jalterex.WPF.Base.ViewModel
	{
        private DynamicPropertyBase _property;
	    private string _validationRule;
	    private Visibility _visibility;
	    private bool _disabled;
	    private bool _readOnly;

        public abstract ControlType ControlType { get; }

        public virtual void UpdateAllowed()
		{}

        public DynamicPropertyBase Property
        {
            get { return _property; }
            set
            {
                // PropertyInitialized, which subclasses may override, is handed to SetProperty
                // along with the new value.
                SetProperty(ref _property, value, PropertyInitialized);
            }
        }

		public string ValidationRule
		{
			get { return _validationRule; }
			set { SetProperty(ref _validationRule, value); }
		}

		public Visibility Visibility
		{
			get { return _visibility; }
			set
			{
				SetProperty(ref _visibility, value);
			    // The check runs after SetProperty on every assignment of Visible, even if the
			    // value did not change. A value that became disallowed while the control was
			    // hidden is reset as soon as it shows.
			    if (_visibility == Visibility.Visible)
			    {
                    UpdateAllowed();
			    }
			}
		}

	    public bool Disabled
	    {
	        get { return _disabled; }
            set { SetProperty(ref _disabled, value); }
	    }

        public bool ReadOnly
        {
            get { return _readOnly; }
            set { SetProperty(ref _readOnly, value); }
        }

	    /// <summary>
	    /// These forward to Property and throw NullReferenceException when no property is assigned.
	    /// </summary>
	    public void CommitValue(object value)
	    {
            Property.CommitValue(value);
	    }

        public void UpdateValue(object value)
	    {
            Property.UpdateValue(value);
	    }

        public object GetModelValue()
        {
            return Property.GetValue();
        }

        public void ResetToDefault()
        {
            Property.ResetToDefault();
        }

        public virtual void PropertyInitialized()
        {}
    }

    /// <summary>
    /// Adds a label view model to controls that display one.
    /// </summary>
    public abstract class LabeledControlBase : ControlBase
    {
        private LabelControl _labelControl;

        public LabelControl LabelControl
        {
            get { return _labelControl; }
            set { SetProperty(ref _labelControl, value); }
        }
    }
}
