using System;
using System.ComponentModel;
using System.Reflection;

namespace UI.Core.Helpers.Extensions
{
    public static class EnumExtensions
    {
        /// <summary>
        /// The text of the member's [Description], else its name.
        /// </summary>
        public static string GetAttributeOfTypeDescription(this Enum value)
        {
            // A combined flags value or an undefined number has no single field, so field is null
            // and the ToString text is returned.
            FieldInfo field = value.GetType().GetField(value.ToString());
            DescriptionAttribute description = field?.GetCustomAttribute<DescriptionAttribute>();
            return description?.Description ?? value.ToString();
        }
    }
}
