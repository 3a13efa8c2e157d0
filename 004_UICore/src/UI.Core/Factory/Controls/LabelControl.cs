/*
 * Builds labels in three forms and derives a localization key for each. Text looks the key up in
 * the current language dictionary every time it is read, falling back to the unlocalized text or
 * an empty string, so a language switch shows on the next read.
 */
using System.Globalization;
using Jalterex.Wpf.Localization;
using UI.Core.Config;
using UI.Core.Conventions;
using UI.Core.Localization;

namespace UI.Core.Factory.Controls
{
    /// <summary>
    /// A text: a parameter's label ("parameter.{id}"), or a fixed text under a localization key.
    /// </summary>
    public class LabelControl : ControlBase, ILocalizable
    {
        /// <summary>
        /// Private, so instances come only from the Create methods, which fix the key.
        /// </summary>
        private LabelControl(string localizationKey, string unlocalizedValue, string propertyId)
        {
            LocalizationKey = localizationKey;
            UnlocalizedValue = unlocalizedValue;
            PropertyId = propertyId;
        }

        public override ControlType ControlType
        {
            get { return ControlType.Label; }
        }

        /// <summary>
        /// The kind of text (DataAcquisition: "daheader", "dalabel"); null for a parameter's label.
        /// </summary>
        public string Style { get; private set; }

        public string Units { get; private set; }

        public string Text
        {
            get { return LanguageDictionary.Current.Translate(LocalizationKey, Params, UnlocalizedValue ?? string.Empty); }
        }

        public string PropertyId { get; private set; }

        public string LocalizationKey { get; private set; }

        public string TooltipLocalizationKey
        {
            // For example, parameter 1200 gives "parameter.1200.tooltip".
            get { return string.Format(CultureInfo.InvariantCulture, "{0}.tooltip", LocalizationKey); }
        }

        public string UnlocalizedValue { get; private set; }

        public object[] Params { get; private set; }

        public static LabelControl Create(UiControl uiControl)
        {
            // A positive ParameterId makes a parameter label, with the spec's Label as fallback
            // text. Otherwise the Label itself becomes the key, so "Sleep Mode" gives
            // "label.sleep_mode". Only this overload sets Units.
            var label = uiControl.ParameterId > 0
                ? Create(uiControl.ParameterId, uiControl.Label)
                : Create(uiControl.Label ?? string.Empty, uiControl.Label);
            label.Units = uiControl.Units;
            return label;
        }

        public static LabelControl Create(int parameterId, string defaultValue)
        {
            string id = parameterId.ToString(CultureInfo.InvariantCulture);
            return new LabelControl("parameter." + id, defaultValue, id);
        }

        public static LabelControl Create(string key, string defaultValue)
        {
            return new LabelControl("label." + Normalize(key), defaultValue, null);
        }

        public static LabelControl Create(string style, string key, string defaultValue)
        {
            return new LabelControl(style + "." + Normalize(key), defaultValue, null) { Style = style };
        }

        private static string Normalize(string key)
        {
            // Null becomes empty, and the key is then lower-cased invariantly, with '/' and spaces
            // turned into '_'; "GPS Fix/Time" gives "gps_fix_time".
            return (key ?? string.Empty).ToLowerInvariant().Replace("/", "_").Replace(" ", "_");
        }
    }
}
