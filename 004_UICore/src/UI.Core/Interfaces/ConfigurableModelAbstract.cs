using System.Collections.ObjectModel;
using UI.Core.Factory.Controls;

namespace UI.Core.Interfaces
{
    /// <summary>
    /// The model of a page built from the configuration spec: the controls generated for it.
    /// </summary>
    public abstract class ConfigurableModelAbstract : ModelAbstract
    {
        private ObservableCollection<ControlBase> _controls = new ObservableCollection<ControlBase>();

        public ObservableCollection<ControlBase> Controls
        {
            get { return _controls; }
            // Replacing the collection goes through the setter. Adding to it is announced by the
            // ObservableCollection itself.
            set { SetProperty(ref _controls, value); }
        }
    }
}
