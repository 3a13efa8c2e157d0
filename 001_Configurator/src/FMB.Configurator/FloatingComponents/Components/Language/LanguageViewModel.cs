using System.Linq;
using Jalterex.WPF.Base;
using Jalterex.Wpf.Localization;

namespace FMB.Configurator.FloatingComponents.Components.Language
{
    /// <summary>
    /// The language panel: the cultures whose dictionaries are registered (App.OnStartup); choosing one switches
    /// LanguageContext.Default.Culture and saves it as Settings.Locale (LanguageModel.SelectedCulture).
    /// </summary>
    public class LanguageViewModel : ViewModel
    {
        public LanguageModel Model { get; private set; }

        public override void RunTimeConstructor()
        {
            Model = new LanguageModel();
            // The culture in use comes first: it is the one selected (SelectedCulture 0) until another is chosen.
            var cultures = LanguageDictionary.RegisteredCultures
                .OrderBy(x => x.Equals(LanguageContext.Default.Culture) ? 0 : 1)
                .ThenBy(x => x.Name);
            foreach (var culture in cultures)
            {
                Model.Lanugages.Add(Language.Create(culture));
            }
        }
    }
}
