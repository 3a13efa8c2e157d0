using System.Globalization;
using Jalterex.WPF.Base;
using UI.Core.Localization;

namespace FMB.Configurator.Menu
{
    /// <summary>
    /// Class <see cref="MenuItem"/> holds menu settings information
    /// </summary>
    public partial class MenuItem : Model, ILocalizable
    {
        /// <summary>
        /// Menu item defualt caption
        /// </summary>
        private string _defaultCaption;

        /// <summary>
        /// Getter and setter of ViewModel for specific device (FMBXXX) in this case
        /// </summary>
        private ViewModel _viewModel;

        /// <summary>
        /// Value indicating menu item activity (true) or not (false)
        /// </summary>
        private bool _isSelected;

        private bool _visible;
        private DependOn _dependOn;

        /// <summary>
        /// Group items pass no view model; DeviceConfigMenuItem passes one and builds its page when
        /// created.
        /// </summary>
        public MenuItem(string defaultCaption, ViewModel viewModel, bool visible, DependOn dependOn)
        {
            DefaultCaption = defaultCaption;
            ViewModel = viewModel;
            Visible = visible;
            DependOn = dependOn;
        }

        /// <summary>
        /// Gets or sets menu item defualt caption and triggers an action to set the property
        /// </summary>
        public string DefaultCaption
        {
            get { return _defaultCaption; }

            set { SetProperty(ref _defaultCaption, value); }
        }

        /// <summary>
        ///  Gets property id of Menu item view model (that is devive, e.g. FMBXXX specific viewmodel)
        /// </summary>
        public string PropertyId { get; private set; }

        /// <summary>
        /// Gets unique localization key
        /// </summary>
        /// <example>
        ///  input is 'DefaultCaption'
        ///  input is trimed from all speciffic chars
        ///  input is concatinated with 'menu.' (in front) and with 'ViewModel' (at end)
        ///  output is coded to lovver letters
        ///  example output could be 'menu.fmb003viewmodel' (device - hardware configurations project)
        /// </example>
        public string LocalizationKey
        {
            // Removes the listed characters from the caption and lowercases the whole key, e.g.
            // "I/O (Basic)" gives "menu.iobasicviewmodel". Characters not in the list, such as
            // "-", stay. Captions that differ only in removed characters or case share one key. A
            // null caption throws.
            get { return string.Format(CultureInfo.InvariantCulture, "menu.{0}ViewModel", DefaultCaption.Replace(" ", "").Replace("/", "").Replace("\\", "").Replace("(", "").Replace(")", "").Replace("!", "").Replace("@", "").Replace("#", "").Replace("$", "").Replace("%", "").Replace("^", "").Replace("*", "").Replace(",", "").Replace(".", "")).ToLowerInvariant(); }
        }

        public string TooltipLocalizationKey
        {
            // e.g. "menu.iobasicviewmodel.tooltip"; the lowercasing comes from LocalizationKey.
            get { return string.Format(CultureInfo.InvariantCulture, "{0}.tooltip", LocalizationKey); }
        }

        /// <summary>
        /// Gets default caption
        /// </summary>
        public string UnlocalizedValue
        {
            get { return DefaultCaption; }
        }

        /// <summary>
        ///  Gets localization parameters of the item
        /// </summary>
        public object[] Params { get; private set; }

        /// <summary>
        /// Gets or sets speciffic FMBXXX viewmodel 
        /// </summary>
        public ViewModel ViewModel
        {
            get { return _viewModel; }

            set { SetProperty(ref _viewModel, value); }
        }

        /// <summary>
        /// Gets or sets value if menu item is selected
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }

            set { SetProperty(ref _isSelected, value); }
        }

        /// <summary>
        /// Hidden items are passed over by MenuViewModel.SelectFirstVisibleItem.
        /// </summary>
        public bool Visible
        {
            get { return _visible; }

            set { SetProperty(ref _visible, value); }
        }

        /// <summary>
        /// Top-level items depending on the device are hidden by
        /// MenuViewModel.DisableDeviceDependent.
        /// </summary>
        public DependOn DependOn
        {
            get { return _dependOn; }

            set { SetProperty(ref _dependOn, value); }
        }
    }
}
