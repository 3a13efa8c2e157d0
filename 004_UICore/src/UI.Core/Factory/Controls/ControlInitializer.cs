/*
 * Two extension methods that the controls' Create methods chain. Initialize copies the spec's
 * validation rule and its Disabled and ReadOnly flags, attaches the generated property and builds
 * the label. AddCollectionItems then fills collection controls with their choices. Both return the
 * same control, so the calls can be chained.
 */
using System.Globalization;
using System.Linq;
using UI.Core.Config;
using UI.Core.Factory.DynamicProperties;
using UI.Core.Helpers.Types;

namespace UI.Core.Factory.Controls
{
    /// <summary>
    /// What every control's Create takes from its spec: validation, state, the parameter's property and the label.
    /// </summary>
    internal static class ControlInitializer
    {
        public static T Initialize<T>(this T control, UiControl uiControl, DynamicPropertyBase property) where T : LabeledControlBase
        {
            control.ValidationRule = uiControl.Validate;
            control.Disabled = uiControl.Disabled;
            control.ReadOnly = uiControl.ReadOnly;
            control.Property = property;
            control.LabelControl = LabelControl.Create(uiControl);
            return control;
        }

        /// <summary>
        /// Adds the spec's collection items as the control's choices.
        /// </summary>
        public static T AddCollectionItems<T>(this T control, UiControl uiControl) where T : CollectionControlBase<int>
        {
            var collection = uiControl.CollectionConfiguration;
            // A spec without a CollectionConfiguration adds no choices. Each item takes the spec's
            // parameter id as invariant text for its Key and its Value text converted to int; for
            // example, ParameterId 1200 and Value "3" give Key "1200" and Value 3.
            foreach (var item in collection != null ? collection.CollectionItems : Enumerable.Empty<CollectionItem>())
            {
                control.Collection.Add(new SelectableDynamicPropertyBase<int>(item.Text)
                {
                    Key = uiControl.ParameterId.ToString(CultureInfo.InvariantCulture),
                    CollectionName = collection.Name,
                    Value = TypeConverter.Convert<int>(item.Value)
                });
            }
            return control;
        }
    }
}
