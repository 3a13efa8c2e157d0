/*
 * Menu entry for one numbered connection. It keeps the parameter ID of that connection's address
 * control and its service/characteristic sub-entries, and derives its localized header from the
 * connection number. Bluetooth40ViewModel builds these entries from UI controls and later finds
 * the entry that owns a clicked sub-entry.
 */
using Jalterex.WPF.Base;

namespace FMB.Configurator.Bluetooth40
{
    using System.Collections.ObjectModel;
    using Jalterex.Wpf.Localization;

    public class Bluetooth40ContextMenu : Model
    {
        private string _header;
        private int _connectionId;
        private int _addressId;
        private ObservableCollection<Bluetooth40ContextSubMenu> _subMenus;

        public Bluetooth40ContextMenu()
        {
            SubMenus = new ObservableCollection<Bluetooth40ContextSubMenu>();
        }

        public string Header
        {
            get => _header;
            set => SetProperty(ref _header, value);
        }

        public int ConnectionId
        {
            get => _connectionId;
            set
            {
                SetProperty(ref _connectionId, value);

                // The header is recomputed on every set, even when the value is unchanged.
                // Connection 3 asks for key "label.connection_#3" with fallback text "Connection
                // #3".
                Header = LanguageDictionary.Current.Translate($"label.connection_#{_connectionId}",
                    defaultValue: $"Connection #{_connectionId}");
            }
        }

        public int AddressId
        {
            get => _addressId;
            set => SetProperty(ref _addressId, value);
        }

        public ObservableCollection<Bluetooth40ContextSubMenu> SubMenus
        {
            get => _subMenus;
            set => SetProperty(ref _subMenus, value);
        }
    }
}
