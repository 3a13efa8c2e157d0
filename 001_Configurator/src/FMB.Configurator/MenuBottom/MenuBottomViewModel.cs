using System;
using System.ComponentModel;
using System.Diagnostics;
using FMB.Configurator.Events;
using Jalterex.WPF.Base;
using UI.Core;
using UI.Core.Conventions;
using UI.Core.Device;
using UI.Core.EventMessenger;

namespace FMB.Configurator.MenuBottom
{
    /// <summary>
    /// MenuBottomViewModel is class that holds login handling
    ///  for Menu bottom section, by defining behaviour of shown
    ///  icons (language, help, info, lock, ...) and command over them (mouse click).
    /// </summary>
    public class MenuBottomViewModel : ViewModel
    {
        /// <summary>
        /// Readonly variable that holds properties
        ///  and command of current connected device or 'simulated' device.
        /// </summary>
        private readonly CurrentDevice _currentDevice = ResourceLocator.Find<CurrentDevice>("CurrentDevice");

        /// <summary>
        /// Show or hide settings and related settings icons
        /// </summary>
        private bool _showSettingsIcon;

        /// <summary>
        /// Show or hide laguage and related languag icons
        /// </summary>
        private bool _showLaguageIcon;

        /// <summary>
        /// Initializes a new instance of the <see cref="MenuBottomViewModel"/> class.
        /// </summary>
        public MenuBottomViewModel()
        {
            // From here on the icons follow the device's ConfigurationType. Only changes are seen,
            // so the state set below holds until the first one.
            _currentDevice.PropertyChanged += CurrentDevice_PropertyChanged;

            ShowSettings = new RelayCommand(OnShowSettings);
            ShowLocalization = new RelayCommand(OnShowLocalization);
            ShowInfo = new RelayCommand(OnShowInfo);
            GoToWeb = new RelayCommand(OnGoToWeb);
            GoToFacebook = new RelayCommand(OnGoToFacebook);
            GoToYoutube = new RelayCommand(OnGoToYoutube);
            GoToInstagram = new RelayCommand(OnGoToInstagram);
            GoToLinkedin = new RelayCommand(OnGoToLinkedin);
            GoToTwitter = new RelayCommand(OnGoToTwitter);

            // visual settings for not connected device (starts as 'clean app')
            ShowSettingsIcon = false;
            // Same state as the NotSet branch of CurrentDevice_PropertyChanged.
            ShowLaguageIcon = true;
        }

        /// <summary>
        /// Gets a value indicating whether to show  settings icon, related settings icons.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [show settings icon]; otherwise, <c>false</c>.
        /// </value>
        public bool ShowSettingsIcon
        {
            get
            {
                return _showSettingsIcon;
            }

            set
            {
                SetProperty(ref _showSettingsIcon, value);
            }
        }

        /// <summary>
        /// Gets a value indicating whether to show languag icon or not.
        /// </summary>
        /// <value>
        ///   <c>true</c> if languag icon; otherwise, <c>false</c>.
        /// </value>
        public bool ShowLaguageIcon
        {
            get
            {
                return _showLaguageIcon;
            }

            set
            {
                SetProperty(ref _showLaguageIcon, value);
            }
        }

        /// <summary>
        /// Gets instance of ShowSettings relay command.
        /// 
        /// <para>
        /// onClick() event of ShowSetting ocursrs when t settings icon in
        ///     bottom right of aplication is clicked.
        /// </para>
        /// <para>
        /// It openes new flaoting sub view window that holds setting clinet info.
        /// </para>
        /// </summary>
        /// <value>
        /// The on retrieve client information command.
        /// </value>
        public RelayCommand ShowSettings { get; private set; }

        /// <summary>
        /// Gets instance of ShowLocalization relay command.
        /// 
        /// <para>
        /// onClick() event of ShowLocalization ocursrs when language icon in
        ///     bottom right of aplication is clicked.
        /// </para>
        /// <para>
        /// It openes new flaoting sub view window that holds country 
        ///     lacalization information.
        /// </para>
        /// </summary>
        /// <value>
        /// The on on show localization command.
        /// </value>
        public RelayCommand ShowLocalization { get; private set; }

        /// <summary>
        /// Gets instance of ShowInfo relay command.
        /// 
        /// <para>
        /// onClick() event of ShowInfo ocursrs when info icon in
        ///     bottom right of aplication is clicked.
        /// </para>
        /// <para>
        /// It openes new flaoting sub view window that holds configurator
        ///     full legacy details (description) of what it doe.
        /// </para>
        /// </summary>
        /// <value>
        /// The on on show info command.
        /// </value>
        public RelayCommand ShowInfo { get; private set; }

        /// <summary>
        /// Gets instance of GoToWeb relay command.
        /// 
        /// <para>
        /// Opens OS deloult browser and takes user to the company web site
        /// </para>
        /// </summary>
        /// <value>
        /// The on on go to web command.
        /// </value>
        public RelayCommand GoToWeb { get; private set; }

        /// <summary>
        /// Gets instance of GoToFacebook relay command.
        /// 
        /// <para>
        /// Opens OS deloult browser and takes user to the company facebook page
        /// </para>
        /// </summary>
        /// <value>
        /// The on on go to Facebook command.
        /// </value>
        public RelayCommand GoToFacebook { get; private set; }

        /// <summary>
        /// Gets instance of GoToYoutube relay command.
        /// 
        /// <para>
        /// Opens OS deloult browser and takes user to the company Youtube channel
        /// </para>
        /// </summary>
        /// <value>
        /// The on on go to Youtube command.
        /// </value>
        public RelayCommand GoToYoutube { get; private set; }

        /// <summary>
        /// Gets instance of GoToInstagram relay command.
        /// 
        /// <para>
        /// Opens OS deloult browser and takes user to the company Instagram account
        /// </para>
        /// </summary>
        /// <value>
        /// The on on go to instagram command.
        /// </value>
        public RelayCommand GoToInstagram { get; private set; }

        /// <summary>
        /// Gets instance of GoToTwitter relay command.
        /// 
        /// <para>
        /// Opens OS deloult browser and takes user to the company Twitter page
        /// </para>
        /// </summary>
        /// <value>
        /// The on on go to Twitter command.
        /// </value>
        public RelayCommand GoToTwitter { get; private set; }

        /// <summary>
        /// Gets instance of GoToLinkedin relay command.
        /// 
        /// <para>
        /// Opens OS deloult browser and takes user to the company Linkedin page
        /// </para>
        /// </summary>
        /// <value>
        /// The on on go to linkedin command.
        /// </value>
        public RelayCommand GoToLinkedin { get; private set; }

        /// <summary>
        /// Event raised when some device is connected.
        ///     Its updates INTERNAL variables related to new connected device
        /// </summary>
        /// <param name="sender">
        /// Event control instance
        /// </param>
        /// <param name="e">
        /// Event parameters e.g. changed PropertyName
        /// </param>
        private void CurrentDevice_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // configuration type of the device tells whether a device or configuration is active
            if (string.Equals(e.PropertyName, "ConfigurationType", StringComparison.Ordinal))
            {
                // The two icons are exclusive: language while nothing is set, settings once a
                // device or configuration is active.
                if (_currentDevice.ConfigurationType == ConfigurationType.NotSet)
                {
                    ShowSettingsIcon = false;
                    ShowLaguageIcon = true;
                }
                else
                {
                    // A floating view opened from the language icon is closed below, since that
                    // icon is now hidden.
                    ShowSettingsIcon = true;
                    ShowLaguageIcon = false;

                    // hides vie which is opened by click on buttons of language and informational icons
                    Messenger.Instance.Send(new FloatingViewChangeEvent(FloatingComponentType.None));
                }
            }
        }

        /// <summary>
        /// OnClick() event of ShowSetting ocursrs when t settings icon in
        ///     bottom right of aplication is clicked.
        /// 
        /// <para>
        /// It openes new flaoting sub view window that holds setting clinet info.
        /// </para>
        /// </summary>
        private void OnShowSettings()
        {
            // Only the view type is sent; opening it is left to whoever handles
            // FloatingViewChangeEvent, and None closes it.
            Messenger.Instance.Send(new FloatingViewChangeEvent(FloatingComponentType.Settings));
        }

        /// <summary>
        /// OnClick() event of ShowLocalization ocursrs when language icon in
        ///     bottom right of aplication is clicked.
        /// 
        /// <para>
        /// It openes new flaoting sub view window that holds country 
        ///     lacalization information.
        /// </para>
        /// </summary>
        private void OnShowLocalization()
        {
            Messenger.Instance.Send(new FloatingViewChangeEvent(FloatingComponentType.Language));
        }

        /// <summary>
        /// OnClick() event of ShowInfo ocursrs when info icon in
        ///     bottom right of aplication is clicked.
        /// 
        /// <para>
        /// It openes new flaoting sub view window that holds configurator
        ///     full legacy details (description) of what it doe.
        /// </para>
        /// </summary>
        private void OnShowInfo()
        {
            Messenger.Instance.Send(new FloatingViewChangeEvent(FloatingComponentType.Info));
        }

        /// <summary>
        /// Method that runs "go to web" bottom command trigger,
        /// </summary>
        private void OnGoToWeb()
        {
            // Process.Start hands the address to the shell, which opens it in the default browser.
            // Any failure, such as no handler for the address, is discarded, so a click can never
            // break the app.
            try
            {
                Process.Start("http://www.vendor.example");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Method that runs "go to facebook" bottom command trigger,
        /// </summary>
        private void OnGoToFacebook()
        {
            // Failures are discarded, as for the web site.
            try
            {
                Process.Start("https://www.facebook.com/examplevendor/");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Method that runs "go to youtube" bottom command trigger,
        /// </summary>
        private void OnGoToYoutube()
        {
            // Failures are discarded, as for the web site.
            try
            {
                Process.Start("https://www.youtube.com/channel/examplevendor");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Method that runs "go to instagram" bottom command trigger,
        /// </summary>
        private void OnGoToInstagram()
        {
            // Failures are discarded, as for the web site.
            try
            {
                Process.Start("https://www.instagram.com/examplevendor/");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Method that runs "go to tweeter" bottom command trigger,
        /// </summary>
        private void OnGoToTwitter()
        {
            // Failures are discarded, as for the web site.
            try
            {
                Process.Start("https://twitter.com/examplevendor");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Method that runs "go to linkedin" bottom command trigger,
        /// </summary>
        private void OnGoToLinkedin()
        {
            // Failures are discarded, as for the web site.
            try
            {
                Process.Start("https://www.linkedin.com/company/examplevendor");
            }
            catch (Exception)
            {
            }
        }
    }
}
