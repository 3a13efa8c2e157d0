/*
 * Pairs a display name with a culture; both are read-only after construction.
 */
using System.Globalization;

namespace FMB.Configurator.FloatingComponents.Components.Language
{
    public sealed class Language
    {
        public string Name { get { return _name; } }
        public CultureInfo Culture { get { return _culture; } }

        private readonly string _name;
        private readonly CultureInfo _culture;

        public Language(string name, CultureInfo culture)
        {
            _name = name;
            _culture = culture;
        }

        public static Language Create(CultureInfo culture)
        {
            // Title-cases the culture's native name using that culture's own casing rules, so
            // "français (France)" becomes "Français (France)".
            var name = culture.TextInfo.ToTitleCase(culture.NativeName);

            return new Language(name, culture);
        }
    }
}
