/*
 * Bindable state for the extension-key screen: the text typed for a new key and the collection of
 * keys on display.
 */
using System.Collections.ObjectModel;
using Jalterex.WPF.Base;
using UI.Core.Services.ExtensionsService;

namespace FMB.Configurator.Extensions
{
    public class ExtensionsModel : Model
    {
        private string _newKey;
        private ObservableCollection<Key> _keys;

        public ExtensionsModel()
        {
            // Starts with an empty collection, so callers can Add to Keys at once. Replacing the
            // whole collection goes through the setter.
            Keys = new ObservableCollection<Key>();
        }

        public string NewKey
        {
            get
            {
                return _newKey;
            }
            set
            {
                SetProperty(ref _newKey, value, nameof(NewKey));
            }
        }

        public ObservableCollection<Key> Keys 
        { 
            get
            {
                return _keys;
            }
            set
            {
                SetProperty(ref _keys, value, nameof(Keys));
            }
        }
    }
}
