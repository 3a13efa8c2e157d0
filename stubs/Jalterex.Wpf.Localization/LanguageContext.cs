// Stand-in (see LanguageDictionary.cs): the culture the user interface speaks.
using System.ComponentModel;
using System.Globalization;
using System.Threading;

namespace Jalterex.Wpf.Localization
{
    public sealed class LanguageContext : INotifyPropertyChanged
    {
        public static readonly LanguageContext Default = new LanguageContext();

        private CultureInfo _culture = CultureInfo.GetCultureInfo("en-US");

        public event PropertyChangedEventHandler PropertyChanged;

        public CultureInfo Culture
        {
            get { return _culture; }
            set
            {
                _culture = value;
                Thread.CurrentThread.CurrentUICulture = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Culture"));
            }
        }
    }
}
