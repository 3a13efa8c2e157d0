// Stand-in for the maker's Jalterex.WPF.Base MVVM library (not served by any registry), written from its callers:
// Model and ViewModel (property change notification), RelayCommand, RelayCommand<T>, AsyncCommand/IAsyncCommand
// and DynamicContentAttribute. It uses no PresentationCore/PresentationFramework type, so view models and
// commands also load under Mono.
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Jalterex.WPF.Base
{
    /// <summary>
    /// Base of the bindable models. It has no public read/write property of its own: XmlSerializer sees it through
    /// its subclasses (UiControl).
    /// </summary>
    public abstract class Model : INotifyPropertyChanged, INotifyPropertyChanging
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public event PropertyChangingEventHandler PropertyChanging;

        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected void OnPropertyChanging(string propertyName)
        {
            PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            CanExecuteNotifier.RaiseAll();
        }
    }
}
