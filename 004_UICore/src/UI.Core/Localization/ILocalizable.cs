/*
 * Contract exposing a property id, label and tooltip localization keys, an unlocalized value and
 * an object array Params, plus two small enums.
 */
namespace UI.Core.Localization
{
    public interface ILocalizable
    {
        string PropertyId { get; }

        string LocalizationKey { get; }

        string TooltipLocalizationKey { get; }

        string UnlocalizedValue { get; }

        object[] Params { get; }
    }

    public enum ContentType
    {
        Label = 0,

        Tooltip
    }

    public enum ParameterType
    {
        Parameter,

        Collection,

        Control,

        Other
    }
}
