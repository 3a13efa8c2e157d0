// Stand-in for the maker's Jalterex.Wpf.Localization library (not served by any registry), written from its callers:
// dictionaries registered per culture, the current one chosen by LanguageContext.Default.Culture, a fallback dictionary.
using System.Collections.Generic;
using System.Globalization;

namespace Jalterex.Wpf.Localization
{
    public abstract class LanguageDictionary
    {
        private static readonly Dictionary<CultureInfo, LanguageDictionary> Dictionaries = new Dictionary<CultureInfo, LanguageDictionary>();
        private static LanguageDictionary _fallback;

        public static IEnumerable<CultureInfo> RegisteredCultures
        {
            get { return Dictionaries.Keys; }
        }

        public static LanguageDictionary Current
        {
            get
            {
                LanguageDictionary dictionary;
                return Dictionaries.TryGetValue(LanguageContext.Default.Culture, out dictionary) ? dictionary : _fallback ?? EmptyDictionary.Instance;
            }
        }

        public static void RegisterDictionary(CultureInfo culture, LanguageDictionary dictionary)
        {
            Dictionaries[culture] = dictionary;
        }

        public static void RegisterFallbackDictionary(LanguageDictionary dictionary)
        {
            _fallback = dictionary;
        }

        public string Translate(string key, object[] args = null, string defaultValue = null)
        {
            string value = Lookup(key);
            if (value == null && this != _fallback && _fallback != null)
            {
                value = _fallback.Lookup(key);
            }
            value = value ?? defaultValue ?? key;
            return args != null && args.Length > 0 ? string.Format(CultureInfo.CurrentCulture, value, args) : value;
        }

        public T Translate<T>(string key, string defaultValue, object[] args) where T : class
        {
            T value = Lookup<T>(key);
            if (value == null && this != _fallback && _fallback != null)
            {
                value = _fallback.Lookup<T>(key);
            }
            return value;
        }

        protected abstract string Lookup(string key);

        protected abstract T Lookup<T>(string key) where T : class;

        private sealed class EmptyDictionary : LanguageDictionary
        {
            public static readonly EmptyDictionary Instance = new EmptyDictionary();

            protected override string Lookup(string key)
            {
                return null;
            }

            protected override T Lookup<T>(string key)
            {
                return null;
            }
        }
    }
}
