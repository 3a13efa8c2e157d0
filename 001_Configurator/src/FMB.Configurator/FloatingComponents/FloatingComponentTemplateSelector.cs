/*
 * Picks the floating area's template from a FloatingComponentType item. Each of the four component
 * types maps to the DataTemplate property set for it.
 */
using System.Windows;
using System.Windows.Controls;
using FMB.Configurator.Events;

namespace FMB.Configurator.FloatingComponents
{
    public class FloatingComponentTemplateSelector : DataTemplateSelector
    {

        public DataTemplate HelpDatatemplate { get; set; }
        public DataTemplate InfoDatatemplate { get; set; }
        public DataTemplate SettingsDataTemplate { get; set; }
        public DataTemplate LanguageDataTemplate { get; set; }


        #region Public Methods

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // A null item falls back to the base selector's default choice.
            if (item == null) return base.SelectTemplate(item, container);

            // A non-null item must be a boxed FloatingComponentType; any other type makes this
            // cast throw.
            var floatingComponentType = (FloatingComponentType) item;

            switch (floatingComponentType)
            {
                case FloatingComponentType.Help:
                    return HelpDatatemplate;
                case FloatingComponentType.Info:
                    return InfoDatatemplate;

                case FloatingComponentType.Settings:
                    return SettingsDataTemplate;
                case FloatingComponentType.Language:
                    return LanguageDataTemplate;

                default:
                    // Any other component type, such as None, gets no template.
                    return null;
            }
        }

        #endregion Public Methods
    }
}
