/*
 * Sub-entry of a connection menu that pairs a service control's parameter ID with a characteristic
 * control's ID under one shared label, and takes its localized header from that label.
 */
using Jalterex.WPF.Base;

namespace FMB.Configurator.Bluetooth40
{
    using Jalterex.Wpf.Localization;
    public class Bluetooth40ContextSubMenu : Model
    {
        private string _header;
        private string _connectionType;
        private int _serviceId;
        private int _characteristicId;

        public string Header
        {
            get => _header;
            set => SetProperty(ref _header, value);
        }

        public string ConnectionType
        {
            get => _connectionType;
            set
            {
                SetProperty(ref _connectionType, value);

                // The label is the Service or Characteristic text of a UI control, so "temp"
                // becomes key "label.temp". Header is rewritten on every set.
                Header = LanguageDictionary.Current.Translate($"label.{_connectionType}");
            }
        }

        public int ServiceId
        {
            get => _serviceId;
            set => SetProperty(ref _serviceId, value);
        }

        public int CharacteristicId
        {
            get => _characteristicId;
            set => SetProperty(ref _characteristicId, value);
        }
    }
}
