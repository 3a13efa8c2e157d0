/*
 * Exposes a help object as an attached dependency property that XAML can set on any element, and
 * copies the latest value into VisibleHelpObject for binding. The static constructor registers
 * HelpObject with a null default and OnChange as its change callback. SetHelpObject and
 * GetHelpObject are the usual attached-property accessors. Because OnChange is static, it sends
 * every change to the instance held in _me, which is the most recently constructed HelpViewModel.
 * One must therefore be created before any element's HelpObject changes.
 */
using System.Windows;
using FMB.Configurator.Events;
using Jalterex.WPF.Base;
using UI.Core.Localization;

namespace FMB.Configurator.FloatingComponents.Components.Help
{
    public class HelpViewModel : ViewModel
    {

        #region Private Fields

        private static HelpViewModel _me;

        private HelpObject _visibleHelpObject;

        #endregion Private Fields

        #region Public Properties

        public HelpObject VisibleHelpObject
        {
            get { return _visibleHelpObject; }
            set { SetProperty(ref _visibleHelpObject, value); }
        }

        #endregion Public Properties

        #region Public Constructors

        public HelpViewModel()
        {
            _me = this;
        }

        #endregion Public Constructors

        #region Private Methods

        private static void OnChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The as cast yields null when the property is cleared or holds another type, so
            // VisibleHelpObject then becomes null.
            _me.VisibleHelpObject = e.NewValue as HelpObject;
        }

        #endregion Private Methods

        #region Public Methods

        public static void SetHelpObject(DependencyObject element, HelpObject value)
        {
            element.SetValue(HelpObjectProperty, value);
        }

        public static HelpObject GetHelpObject(DependencyObject element)
        {
            return (HelpObject)element.GetValue(HelpObjectProperty);
        }

        #endregion Public Methods

        #region Public Fields

        public static readonly DependencyProperty HelpObjectProperty;

        #endregion Public Fields



        static HelpViewModel()
        {
            HelpObjectProperty = DependencyProperty.RegisterAttached("HelpObject", typeof(HelpObject), typeof(HelpViewModel), new PropertyMetadata(null, OnChange));
        }
    }
}
