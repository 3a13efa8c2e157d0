/*
 * Bindable state for the floating area: the view model used as its data context, which component
 * type is shown and a display name. Each setter assigns its value through the base Model's
 * SetProperty.
 */
using FMB.Configurator.Events;
using Jalterex.WPF.Base;

namespace FMB.Configurator.FloatingComponents
{
    public class FloatingComponentModel : Model
    {
        /// <summary>
        /// Typed as the base ViewModel, so the view model of any component, such as HelpViewModel,
        /// can be placed here.
        /// </summary>
        private ViewModel _floatingWindowDataContext;
        private FloatingComponentType _currentComponentType;

        private string _currentFloatingComponentName;

        public ViewModel FloatingWindowDataContext
        {
            get { return _floatingWindowDataContext; }
            set { SetProperty(ref _floatingWindowDataContext, value); }
        }

        public FloatingComponentType CurrentComponentType
        {
            get { return _currentComponentType; }
            set { SetProperty(ref _currentComponentType, value); }
        }

        public string CurrentFloatingComponentName
        {
            get { return _currentFloatingComponentName; }
            set
            {
                SetProperty(ref _currentFloatingComponentName, value);
            }
        }
    }
}
