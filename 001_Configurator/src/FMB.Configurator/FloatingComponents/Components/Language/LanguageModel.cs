/*
 * Holds the list of selectable languages and the index of the chosen one. Setting SelectedCulture
 * to a new index switches the localization context's culture. It then stores the culture name in
 * the saved user settings and sends a floating-view change to FloatingComponentType.None.
 */
using System.Collections.ObjectModel;
using FMB.Configurator.Events;
using Jalterex.WPF.Base;
using Jalterex.Wpf.Localization;

namespace FMB.Configurator.FloatingComponents.Components.Language
{
    using Settings = FMB.Configurator.Properties.Settings;

    public sealed class LanguageModel : Model
    {
        private ObservableCollection<Language> _languages;
        private int _index;

        public LanguageModel()
        {
            Lanugages = new ObservableCollection<Language>();
        }

        public ObservableCollection<Language> Lanugages { get { return _languages; }set { SetProperty(ref _languages, value); } }
        public int SelectedCulture
        {
            get { return _index; }
            set
            {
                // Assigning the current index again returns early, so nothing is saved or sent.
                if (_index == value) return;

                _index = value;

                // The new value must be a valid index into Lanugages, from 0 to Count - 1.
                var culture = Lanugages[_index];
                OnPropertyChanging("SelectedCulture");
                LanguageContext.Default.Culture = culture.Culture;
                Settings.Default.Locale = culture.Culture.Name;
                Settings.Default.Save();
                OnPropertyChanged("SelectedCulture");
                UI.Core.EventMessenger.Messenger.Instance.Send(new FloatingViewChangeEvent(FloatingComponentType.None));
            }
        }
    }
}
