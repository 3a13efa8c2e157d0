/*
 * A tooltip that translates a localization key each time it opens, then shows or hides its header,
 * body, control id and description parts to fit the result. OnApplyTemplate has to run first,
 * because the Opened handler uses the template parts it fetched without checking them for null.
 * The key comes either from an ILocalizable or from the ToolTipLocalizableString and DefaultString
 * pair. While the tooltip is open, a key-up handler on the active window sends the translated help
 * object through the messenger when F1 is released, and Closed removes that handler from the same
 * window.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using UI.Core.EventMessenger;
using UI.Core.Factory.Controls;
using UI.Core.Localization;
using Jalterex.Wpf.Localization;

namespace FMB.Configurator.Tooltip.CustomControl
{
    [TemplatePart(Name = "IdTextBlock", Type = typeof(TextBlock))]
    [TemplatePart(Name = "BodyTextBlock", Type = typeof(TextBlock))]
    [TemplatePart(Name = "MainBorder", Type = typeof(Border))]
    [TemplatePart(Name = "DescriptionPanel", Type = typeof(DockPanel))]
    [TemplatePart(Name = "Line", Type = typeof(Line))]
    [TemplatePart(Name = "HeaderTextBlock", Type = typeof(TextBlock))]
    public class ToolTipControl : ToolTip
    {
        /// <summary>
        /// When set, this wins over ToolTipLocalizableString and DefaultString: the key, the
        /// fallback text and the format parameters all come from it.
        /// </summary>
        public static readonly DependencyProperty LocalizableProperty =
            DependencyProperty.Register("Localizable", typeof(ILocalizable), typeof(ToolTipControl), new PropertyMetadata(null));

        /// <summary>
        /// Localization key used only when Localizable is null; if this is also null or empty, the
        /// border is hidden and nothing is translated.
        /// </summary>
        public static readonly DependencyProperty ToolTipLocalizableStringProperty =
            DependencyProperty.Register("ToolTipLocalizableString", typeof(string), typeof(ToolTipControl), new PropertyMetadata(null));

        /// <summary>
        /// Fallback text passed to the translator along with ToolTipLocalizableString; it is
        /// ignored whenever Localizable is set.
        /// </summary>
        public static readonly DependencyProperty DefaultStringProperty =
            DependencyProperty.Register("DefaultString", typeof(string), typeof(ToolTipControl), new PropertyMetadata(null));

        /// <summary>
        /// Cleared at the start of every UpdateControls call and set only when the tooltip shows
        /// content; OnKeyUp reads it when F1 is released.
        /// </summary>
        private HelpObject _helpObject;
        /// <summary>
        /// The window that received the key-up handler, kept so Closed removes the handler from
        /// that window even if another window is active by then.
        /// </summary>
        private Window _keyUpWindow;
        private Border _mainBorderElement;
        private TextBlock _headerTextBlockElement;
        private TextBlock _idTextBlockElement;
        private TextBlock _bodyTextBlockElement;
        private Line _lineElement;
        private DockPanel _descriptionPanelElement;

        public Border MainBorderElement
        {
            get
            {
                return _mainBorderElement;
            }
            set
            {
                _mainBorderElement = value;
            }
        }

        public TextBlock HeaderTextBlockElement
        {
            get
            {
                return _headerTextBlockElement;
            }
            set
            {
                _headerTextBlockElement = value;
            }
        }

        public TextBlock IdTextBlockElement
        {
            get
            {
                return _idTextBlockElement;
            }
            set
            {
                _idTextBlockElement = value;
            }
        }

        public TextBlock BodyTextBlockElement
        {
            get
            {
                return _bodyTextBlockElement;
            }
            set
            {
                _bodyTextBlockElement = value;
            }
        }

        public Line LineElement
        {
            get
            {
                return _lineElement;
            }
            set
            {
                _lineElement = value;
            }
        }

        public DockPanel DescriptionPanelElement
        {
            get
            {
                return _descriptionPanelElement;
            }
            set
            {
                _descriptionPanelElement = value;
            }
        }

        public ILocalizable Localizable
        {
            get => (ILocalizable)GetValue(LocalizableProperty);
            set => SetValue(LocalizableProperty, value);
        }

        public string ToolTipLocalizableString
        {
            get => (string)GetValue(ToolTipLocalizableStringProperty);
            set => SetValue(ToolTipLocalizableStringProperty, value);
        }

        public string DefaultString
        {
            get => (string)GetValue(DefaultStringProperty);
            set => SetValue(DefaultStringProperty, value);
        }

        /// <summary>
        /// DefaultStyleKey makes WPF use this type's own default style, whose template has to
        /// supply the named parts that OnApplyTemplate looks up.
        /// </summary>
        public ToolTipControl()
        {
            DefaultStyleKey = typeof(ToolTipControl);
            Opened += ToolTipControl_Opened;
            Closed += ToolTipControl_Closed;
        }

        private void ToolTipControl_Opened(object sender, RoutedEventArgs e)
        {
            // With neither source of a key there is nothing to translate, so the border is hidden
            // and no key handler is added for this open.
            if ((Localizable == null) && (string.IsNullOrEmpty(ToolTipLocalizableString)))
            {
                MainBorderElement.Visibility = Visibility.Hidden;
                return;
            }

            // Each of the three values comes from Localizable when it is set; otherwise they come
            // from the dependency properties, with null parameters. For example, with Localizable
            // null, ToolTipLocalizableString "K" and DefaultString "D", key "K" is translated with
            // fallback "D" and no parameters.
            string localizationKey = Localizable != null ? Localizable.TooltipLocalizationKey : ToolTipLocalizableString;
            string unLocalizedValue = Localizable != null ? Localizable.UnlocalizedValue : DefaultString;
            object[] parameters = Localizable != null ? Localizable.Params : null;
            ToolTipObject toolTipObject = LanguageDictionary.Current.Translate<ToolTipObject>(localizationKey, unLocalizedValue, parameters);

            // The sender of Opened is this control, so the id is hidden whenever its DataContext
            // is a ListControl.
            var shouldHideControlId = ShouldHideControlId(sender as ToolTipControl);

            UpdateControls(toolTipObject, shouldHideControlId);

            // SingleOrDefault throws if more than one window reports IsActive; if none does, no
            // handler is added and F1 does nothing during this open.
            var currentWin = (Application.Current.Windows.OfType<Window>().SingleOrDefault(x => x.IsActive));
            if (currentWin != null)
            {
                Keyboard.AddKeyUpHandler(currentWin, OnKeyUp);
                _keyUpWindow = currentWin;
            }
        }

        private bool ShouldHideControlId(ToolTipControl toolTipControl)
        {
            var listBoxControl = toolTipControl.DataContext as ListControl;
            return listBoxControl != null;
        }

        private void ToolTipControl_Closed(object sender, RoutedEventArgs e)
        {
            // Uses the stored window rather than the currently active one, so the handler comes
            // off the window it was added to.
            var currentWin = _keyUpWindow;
            if (currentWin != null)
            {
                Keyboard.RemoveKeyUpHandler(currentWin, OnKeyUp);
            }
        }

        /// <summary>
        /// Reacts only to F1 key-up and wraps the current help object in ToolTipEventArgs for the
        /// messenger singleton; with no help object, nothing is sent.
        /// </summary>
        private void OnKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.F1)
            {
                return;
            }

            if (_helpObject != null)
            {
                Messenger.Instance.Send(new ToolTipEventArgs(_helpObject));
            }
        }

        private void UpdateControls(ToolTipObject toolTipObject, bool shouldHideControlId)
        {
            // Cleared first, so a tooltip hidden below leaves no help object for F1 to send.
            _helpObject = null;
            if (toolTipObject == null)
            {
                MainBorderElement.Visibility = Visibility.Hidden;
                return;
            }

            // A translation that reports no info hides the border, just as a null translation
            // does.
            if (!toolTipObject.InfoAvaliable)
            {
                MainBorderElement.Visibility = Visibility.Hidden;
                return;
            }

            MainBorderElement.Visibility = Visibility.Visible;
            HeaderTextBlockElement.Text = toolTipObject.ToolTipHeader;
            BodyTextBlockElement.Text = toolTipObject.ToolTipBody;

            // For example, a translation with Id 7 that is not parameterless, outside a list
            // control, shows "Id: 7"; a parameterless one or a list-control context hides the id.
            if (toolTipObject.Parameterless || shouldHideControlId)
            {
                IdTextBlockElement.Visibility = Visibility.Hidden;
            }
            else
            {
                IdTextBlockElement.Visibility = Visibility.Visible;
                IdTextBlockElement.Text = string.Format("Id: {0}", toolTipObject.Id);
            }

            // The separator line and the description panel are always shown or hidden together.
            if (toolTipObject.HaveDescription)
            {
                LineElement.Visibility = Visibility.Visible;
                DescriptionPanelElement.Visibility = Visibility.Visible;
            }
            else
            {
                LineElement.Visibility = Visibility.Hidden;
                DescriptionPanelElement.Visibility = Visibility.Hidden;
            }

            // Assigned only on this path, after the border has been made visible, so F1 has
            // something to send only when the tooltip shows content.
            _helpObject = toolTipObject.HelpObject;
        }

        /// <summary>
        /// Each lookup uses as, so a part that is missing from the template or has another type
        /// leaves its property null.
        /// </summary>
        public override void OnApplyTemplate()
        {
            MainBorderElement = GetTemplateChild("MainBorder") as Border;
            HeaderTextBlockElement = GetTemplateChild("HeaderTextBlock") as TextBlock;
            IdTextBlockElement = GetTemplateChild("IdTextBlock") as TextBlock;
            BodyTextBlockElement = GetTemplateChild("BodyTextBlock") as TextBlock;
            LineElement = GetTemplateChild("Line") as Line;
            DescriptionPanelElement = GetTemplateChild("DescriptionPanel") as DockPanel;
        }
    }
}
