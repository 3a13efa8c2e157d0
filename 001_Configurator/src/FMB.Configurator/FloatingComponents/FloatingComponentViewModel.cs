/*
 * Switches the panel's content among four child view models that are created once, so each keeps
 * its state between showings. Messenger events drive it: a FloatingViewChangeEvent shows the
 * requested type, while a tooltip help request first hands its help object to the help view model
 * and then shows Help. Every switch goes through Show, including the close command's None.
 */
using FMB.Configurator.Events;
using FMB.Configurator.FloatingComponents.Components.Help;
using FMB.Configurator.FloatingComponents.Components.Info;
using FMB.Configurator.FloatingComponents.Components.Language;
using FMB.Configurator.FloatingComponents.Components.Settings;
using FMB.Configurator.Tooltip.CustomControl;
using Jalterex.WPF.Base;
using Jalterex.Wpf.Localization;
using UI.Core.EventMessenger;

namespace FMB.Configurator.FloatingComponents
{
    /// <summary>
    /// The floating panel beside the page: Language, Settings or Info as the bottom menu asks (FloatingViewChangeEvent),
    /// Help for the tooltip open when F1 was pressed (ToolTipEventArgs), nothing after None.
    /// </summary>
    public class FloatingComponentViewModel : ViewModel
    {
        public FloatingComponentModel Model { get; private set; }

        public LanguageViewModel LanguageViewModel { get; private set; }

        public SettingsViewModel SettingsViewModel { get; private set; }

        public InfoViewModel InfoViewModel { get; private set; }

        public HelpViewModel HelpViewModel { get; private set; }

        public RelayCommand CloseCommand { get; private set; }

        public override void RunTimeConstructor()
        {
            Model = new FloatingComponentModel();
            LanguageViewModel = new LanguageViewModel();
            SettingsViewModel = new SettingsViewModel();
            InfoViewModel = new InfoViewModel();
            HelpViewModel = new HelpViewModel();
            CloseCommand = new RelayCommand(() => Show(FloatingComponentType.None));

            // Subscribing last means a message that arrives at once already finds Model and every
            // child view model created.
            Messenger.Instance.Subscribe<FloatingViewChangeEvent>(GetType(), args => Show(args.ComponentType));
            Messenger.Instance.Subscribe<ToolTipEventArgs>(GetType(), OnHelpRequested);
        }

        private void OnHelpRequested(ToolTipEventArgs args)
        {
            // This is set before Show, so the help object is in place when Show calls
            // OnChangedInit on the help view model.
            HelpViewModel.VisibleHelpObject = args.HelpObject;
            Show(FloatingComponentType.Help);
        }

        private void Show(FloatingComponentType componentType)
        {
            ViewModel component = null;
            // None, or any type not listed, leaves component null: the panel is emptied and its
            // title becomes null.
            switch (componentType)
            {
                case FloatingComponentType.Language:
                    component = LanguageViewModel;
                    break;
                case FloatingComponentType.Settings:
                    component = SettingsViewModel;
                    break;
                case FloatingComponentType.Info:
                    component = InfoViewModel;
                    break;
                case FloatingComponentType.Help:
                    component = HelpViewModel;
                    break;
            }

            // Cleanup runs on the outgoing content before the incoming one is initialised. Showing
            // the same type again cleans up and reinitialises that same instance.
            Model.FloatingWindowDataContext?.OnChangeCleanup();
            component?.OnChangedInit();
            Model.FloatingWindowDataContext = component;
            // The title key is the type's lowercased name, so Settings looks up label.settings;
            // the type's name is also passed as the third argument.
            Model.CurrentFloatingComponentName = component == null
                ? null
                : LanguageDictionary.Current.Translate("label." + componentType.ToString().ToLowerInvariant(), null, componentType.ToString());
            Model.CurrentComponentType = componentType;
        }
    }
}
