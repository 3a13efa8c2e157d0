/*
 * Creates the application's view models once and chooses which one is shown as CurrentViewModel,
 * reacting to menu selection, command-bar events, record reading, reboot progress and changes of
 * the device's configuration type. Besides CurrentViewModel, it tracks one non-generated page in
 * _shownPage. LeaveShownPage calls that page's OnChangeCleanup before another page takes over, and
 * a page stored there gets OnChangedInit when it is shown. Generated pages get the same calls only
 * when they hold LLS controls inside group boxes while the device is online. A change of
 * configuration type rebuilds or clears the generated menu.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using FMB.Configurator.Command;
using FMB.Configurator.ConfiguratorWizard;
using FMB.Configurator.ConnectedDeviceStatus;
using FMB.Configurator.Events;
using FMB.Configurator.Extensions;
using FMB.Configurator.FirmwareUpdate;
using FMB.Configurator.FloatingComponents;
using FMB.Configurator.Generated;
using FMB.Configurator.Menu;
using FMB.Configurator.MenuBottom;
using FMB.Configurator.Notification;
using FMB.Configurator.ReadRecords;
using FMB.Configurator.Reboot;
using log4net;
using Jalterex.WPF.Base;
using UI.Core;
using UI.Core.Communication.Events;
using UI.Core.Conventions;
using UI.Core.DiscoveringServices;
using UI.Core.Factory.Controls;
using UI.Core.Device;
using UI.Core.EventMessenger;
namespace FMB.Configurator
{
    public class ViewModelLocator : ViewModel
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public MainWindowViewModel MainViewModel { get; private set; }

        public ExtensionsViewModel ExtensionsViewModel { get; private set; }

        public FirmwareUpdateViewModel FirmwareUpdateViewModel { get; private set; }

        public ReadRecordsViewModel ReadRecordsViewModel { get; private set; }

        public ConfiguratorWizardViewModel ConfiguratorWizardViewModel { get; private set; }

        public MenuViewModel MenuViewModel { get; private set; }

        public MenuBottomViewModel MenuBottomViewModel { get; private set; }

        public ConnectedDeviceStatusViewModel ConnectedDeviceStatusViewModel { get; private set; }

        public NotificationViewModel NotificationViewModel { get; private set; }

        public CommandViewModel CommandViewModel { get; private set; }

        public FloatingComponentViewModel FloatingComponentViewModel { get; private set; }

        public RebootViewModel RebootViewModel { get; private set; }

        private ViewModel _currentViewModel;
        public ViewModel CurrentViewModel
        {
            get
            {
                return _currentViewModel;
            }
            set
            {
                SetProperty(ref _currentViewModel, value);
            }
        }

        /// <summary>
        /// Field initializers run before the constructor body, so these services are resolved
        /// before any view model is created; only CommandExecutor is looked up with true as the
        /// last argument.
        /// </summary>
        private readonly BluetoothDiscoveringService _bluetoothDiscoveringService = ResourceLocator.Find<BluetoothDiscoveringService>("BluetoothDiscoveringService", false);
        private readonly SerialPortDiscoveringService _serialPortDiscoveringService = ResourceLocator.Find<SerialPortDiscoveringService>("SerialPortDiscoveringService", false);
        private readonly MenuGenerator _menuGenerator = ResourceLocator.Find<MenuGenerator>("MenuGenerator", false);
        private readonly CurrentDevice _currentDevice = ResourceLocator.Find<CurrentDevice>("CurrentDevice", false);
        private readonly CommandExecutor _commandExecutor = ResourceLocator.Find<CommandExecutor>("CommandExecutor", true);
        /// <summary>
        /// The non-generated page that was last told it is shown; while it is null, LeaveShownPage
        /// does nothing.
        /// </summary>
        private ViewModel _shownPage;

        
        public ViewModelLocator()
        {
            MainViewModel = new MainWindowViewModel();

            ConfiguratorWizardViewModel = new ConfiguratorWizardViewModel();
            MenuViewModel = new MenuViewModel();
            
            MenuBottomViewModel = new MenuBottomViewModel();
            NotificationViewModel = new NotificationViewModel();
            ConnectedDeviceStatusViewModel = new ConnectedDeviceStatusViewModel();
            ReadRecordsViewModel = new ReadRecordsViewModel();
            FloatingComponentViewModel = new FloatingComponentViewModel();

            ExtensionsViewModel = new ExtensionsViewModel();
            RebootViewModel = new RebootViewModel();

            
            CommandViewModel = new CommandViewModel();
            // The command bar and the reboot page both report reboot progress to the same handler,
            // which tells them apart by sender.
            CommandViewModel.OnFirmwareUpdate += CommandViewModel_OnFirmwareUpdate;
            CommandViewModel.OnReboot += Instance_OnRebootDevice;

            RebootViewModel.OnReboot += Instance_OnRebootDevice;
            ShowExtensions = new RelayCommand(OnShowExtensions);

            // The wizard is the start page until a menu selection or an event switches away from
            // it.
            CurrentViewModel = ConfiguratorWizardViewModel;
            MenuViewModel.SelectedMenuItemChanged += (s, a) =>
            {
                // A cleared selection leaves the current page as it is.
                if (a.MenuItem == null)
                {
                    return;
                }

                // For example, selecting a generated page whose group boxes hold an LlsControl
                // while online calls its OnChangedInit; if the page being left is also such a
                // page, its OnChangeCleanup follows. When offline, neither call happens.
                var generated = a.MenuItem.ViewModel as GeneratedViewModel;
                if (generated != null) {
                    var llsControls = generated.Model.Controls.OfType<GroupBoxControl>().SelectMany(v => v.Controls).OfType<LlsControl>();
                    
                    if (llsControls.Any() && _currentDevice.ConfigurationType == ConfigurationType.Online) {
                        generated.OnChangedInit();
                    }
                }

                // CurrentViewModel still holds the page being left at this point, because it is
                // reassigned only at the end of this handler.
                var generatedPrevious = CurrentViewModel as GeneratedViewModel;
                if (generatedPrevious != null) {
                    var llsControls = generatedPrevious.Model.Controls.OfType<GroupBoxControl>().SelectMany(v => v.Controls).OfType<LlsControl>();

                    if (llsControls.Any() && _currentDevice.ConfigurationType == ConfigurationType.Online) {
                        generatedPrevious.OnChangeCleanup();
                    }
                }

                // The other pages are told when they are left and shown: what they refresh runs only while they are shown.
                LeaveShownPage();
                // Generated pages are never stored in _shownPage; any other page becomes the shown
                // page and is initialised before it is displayed.
                if (!(a.MenuItem.ViewModel is GeneratedViewModel))
                {
                    _shownPage = a.MenuItem.ViewModel;
                    _shownPage.OnChangedInit();
                }

                Log.DebugFormat("Selected viewmodel: {0}", a.MenuItem.DefaultCaption);
                CurrentViewModel = a.MenuItem.ViewModel;
            };
            _commandExecutor.OnReadRecords += Instance_OnReadRecords;

            _currentDevice.PropertyChanged += CurrentDevice_PropertyChanged;

            // Broadcasts a Run state for the discovering services once everything above is wired.
            Messenger.Instance.Send(new DiscoveringServiceStateEventArgs(DiscoveringServiceState.Run));

            Log.InfoFormat("Started FMB.Configurator {0}", MainViewModel.Version);
        }

        public RelayCommand ShowExtensions { get; private set; }

        private void OnShowExtensions()
        {
            CleanConfiguration();
            CurrentViewModel = ExtensionsViewModel;
        }
        
        /// <summary>
        /// Order matters here: CleanConfiguration leaves the previous shown page before _shownPage
        /// switches to the new update page, so the update page is not cleaned up right after it is
        /// set. A fresh update view model is built from the chosen file path for each request, and
        /// a failure shows the wizard again.
        /// </summary>
        void CommandViewModel_OnFirmwareUpdate(object sender, FirmwareUpdateEventArgs e)
        {
            FirmwareUpdateViewModel = new FirmwareUpdateViewModel(e.FirmwareFilePath);
            FirmwareUpdateViewModel.OnFailure += (s, a) => { CurrentViewModel = ConfiguratorWizardViewModel; };
            CurrentViewModel = FirmwareUpdateViewModel;
            CleanConfiguration();
            _shownPage = FirmwareUpdateViewModel;
            _shownPage.OnChangedInit();
        }

        void Instance_OnReadRecords(object sender, ReadRecordsEventArgs args)
        {
            // Every state is passed on to the records page, but only Initializing switches to it,
            // and only TransmittionEnd returns to the first visible menu item.
            ReadRecordsViewModel.UpdateStatus(args.ReadRecordsState, args.Value, args.Error);

            if (args.ReadRecordsState == ReadRecordsState.Initializing)
            {
                LeaveShownPage();
                CurrentViewModel = ReadRecordsViewModel;
            }

            if (args.ReadRecordsState == ReadRecordsState.TransmittionEnd)
            {
                MenuViewModel.SelectFirstVisibleItem();
            }
        }

        private void Instance_OnRebootDevice(object sender, RebootEventArgs args)
        {
            switch (args.State)
            {
                case DeviceRebootState.Starting:
                    LeaveShownPage();
                    CurrentViewModel = RebootViewModel;
                    // A Starting state raised by the reboot page itself only switches pages; the
                    // reboot is executed here only when the command bar raised it.
                    if (sender is CommandViewModel)
                    {
                        // the command bar's reboot, confirmed: the reboot page reboots the device and waits for it
                        RebootViewModel.RebootAsyncCommand.Execute(null);
                    }
                    break;
                case DeviceRebootState.Completed:
                    MenuViewModel.SelectFirstVisibleItem();
                    break;
                case DeviceRebootState.FailedToConnect:
                    CurrentViewModel = ConfiguratorWizardViewModel;
                    break;
                // Any state other than the three handled ones throws ArgumentOutOfRangeException.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private async void CurrentDevice_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only ConfigurationType changes are handled, compared ordinally; every other property
            // change is ignored.
            if (!string.Equals(e.PropertyName, "ConfigurationType", StringComparison.Ordinal))
            {
                return;
            }

            // Online rebuilds the menu and loads online defaults. Offline rebuilds and loads
            // offline defaults only when the device name is empty; with a name, it only disables
            // device-dependent items. Any other value clears everything, returns to the wizard and
            // unselects all configurations.
            switch (_currentDevice.ConfigurationType)
            {
                case ConfigurationType.Online:
                    ReGenerateConfiguration();
                    MenuViewModel.SelectFirstVisibleItem();
                    await CommandViewModel.LoadOnlineDefaultValues();
                    break;
                case ConfigurationType.Offline:
                    if (string.IsNullOrEmpty(_currentDevice.DeviceName))
                    {
                        ReGenerateConfiguration();
                        MenuViewModel.SelectFirstVisibleItem();
                        CommandViewModel.LoadOfflineDefaultValues();
                    }
                    else
                    {
                        MenuViewModel.DisableDeviceDependent();
                    }
                    break;
                default:
                    CleanConfiguration();
                    CurrentViewModel = ConfiguratorWizardViewModel;
                    ConfigurationProvider.Instance.UnSelectAllConfigurations();
                    break;
            }
        }

        /// <summary>
        /// Clears first, then appends the generated items followed by Security and Status; the
        /// third argument is true for Security only when online, and for Status only when online
        /// and the device supports statuses.
        /// </summary>
        private void ReGenerateConfiguration()
        {
            CleanConfiguration();

            foreach (MenuItem menuItem in _menuGenerator.GenerateConfiguration())
            {
                MenuViewModel.AddMenuItem(menuItem);
            }

            MenuViewModel.AddMenuItem(Resources.Resources.Security, new Security.SecurityViewModel(), _currentDevice.ConfigurationType == ConfigurationType.Online, DependOn.Device);
            MenuViewModel.AddMenuItem(Resources.Resources.Status, new DeviceInternalStatuses.DeviceInternalStatusesViewModel(), _currentDevice.ConfigurationType == ConfigurationType.Online && _currentDevice.SupportStatuses, DependOn.Device);
        }

        /// <summary>
        /// The shown page is left first, so it gets its cleanup before the generated menu, the
        /// messenger registrations and the property vault are cleared.
        /// </summary>
        private void CleanConfiguration()
        {
            LeaveShownPage();
            MenuViewModel.ResetGeneratedMenu();
            Messenger.Instance.UnRegisterAll();
            CommandViewModel.CleanPropertyVault();
        }

        /// <summary>
        /// After one call _shownPage is null, so repeated calls do nothing until another page is
        /// stored as shown.
        /// </summary>
        private void LeaveShownPage()
        {
            if (_shownPage != null)
            {
                _shownPage.OnChangeCleanup();
                _shownPage = null;
            }
        }
    }
}
