using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using FMB.Configurator.Events;
using Jalterex.WPF.Base;
using UI.Core.Communication.Events;
using UI.Core.EventMessenger;

namespace FMB.Configurator.Menu
{
    /// <summary>
    /// Class is is creating new menu items and binds it with specfic 'device' data
    /// </summary>
    public class MenuViewModel : ViewModel
    {
        /// <summary>
        /// Value of property that holds the command executed on menu item click
        /// </summary>
        private RelayCommand<string> _onItemClickCommand;

        /// <summary>
        /// Selected index of menu item (internal)
        /// </summary>
        private int _selectedIndex;

        /// <summary>
        /// observable collection of <see cref="MenuItem"/> type
        /// </summary>
        private ObservableCollection<MenuItem> _generatedMenuItems;

        /// <summary>
        /// CUrrently selected <see cref="MenuItem"/> item
        /// </summary>
        private MenuItem _selectedGeneratedMenuItem;

        /// <summary>
        /// Initializes a new instance of the <see cref="MenuViewModel"/> class.
        /// </summary>
        public MenuViewModel()
        {
            GeneratedMenuItems = new ObservableCollection<MenuItem>();
            OnItemClickCommand = new RelayCommand<string>(ItemClickCommand);
        }

        /// <summary>
        /// Event occurs when <see cref="MenuItem"/> selected event occurs
        /// </summary>
        public event SelectedMenuEventHandler SelectedMenuItemChanged = (sender, args) => { };

        /// <summary>
        /// Execute command item click <paramref name="parameter"/>
        /// </summary>
        /// <param name="parameter">
        /// Parameter of selected menu item
        /// </param>
        private void ItemClickCommand(string parameter)
        {
            // While the selected page has errors, the click is refused and the selection stays.
            var currentMenuItem = AllMenuItems.FirstOrDefault(x => x.IsSelected);

            if (currentMenuItem != null && currentMenuItem.ViewModel.HasErrors)
            {
                // send message notification with message and keep the current item selected
                Messenger.Instance.Send(MessageNotificationEventArgs.Failure("Invalid values are set"));
                return;
            }

            // Everything, children too, is deselected first, so only the clicked item ends up
            // selected.
            AllMenuItems.ToList().ForEach(item => { item.IsSelected = false; });

            // Exact, case-sensitive caption match. Items without a view model (groups) are
            // skipped, and the first of equal captions wins. With no match, nothing stays selected
            // and no event is raised.
            var selectedItem = AllMenuItems.FirstOrDefault(x => x.ViewModel != null && string.Equals(x.DefaultCaption, parameter, System.StringComparison.Ordinal));
            if (selectedItem != null)
            {
                selectedItem.IsSelected = true;
                SelectedMenuItemChanged(
                    this,
                    new SelectedMenuEventArgs(selectedItem, MenuType.Generated));
            }
        }

        /// <summary>
        /// The menu items with their children (the pages of a group).
        /// </summary>
        private IEnumerable<MenuItem> AllMenuItems
        {
            // One level only: a group's children are included, their own children are not.
            get { return GeneratedMenuItems.SelectMany(item => new[] { item }.Concat(item.Child)); }
        }

        /// <summary>
        /// Gradually Gets or sets binding of commad event while clicking on menu items
        /// </summary>
        public RelayCommand<string> OnItemClickCommand
        {
            get
            {
                return _onItemClickCommand;
            }

            set
            {
                SetProperty(ref _onItemClickCommand, value);
            }
        }

        /// <summary>
        /// Gets or sets <see cref="GeneratedMenuItems"/> SelectedIndex
        /// </summary>
        public int SelectedIndex
        {
            get
            {
                return _selectedIndex;
            }

            set
            {
                SetProperty(ref _selectedIndex, value);
            }
        }

        /// <summary>
        /// Gets or sets property <see cref="_generatedMenuItems"/> that holds generated menu items
        /// </summary>
        public ObservableCollection<MenuItem> GeneratedMenuItems
        {
            get
            {
                return _generatedMenuItems;
            }

            set
            {
                SetProperty(ref _generatedMenuItems, value);
            }
        }

        /// <summary>
        /// Gets or sets selected menu item <see cref="_selectedGeneratedMenuItem"/>
        /// </summary>
        public MenuItem SelectedGeneratedMenuItem
        {
            get
            {
                return _selectedGeneratedMenuItem;
            }

            set
            {
                SetProperty(ref _selectedGeneratedMenuItem, value);
            }
        }

        /// <summary>
        /// Adds a new menu item.
        /// </summary>
        /// <param name="menuItem">Menu item parameter</param>
        public void AddMenuItem(MenuItem menuItem)
        {
            GeneratedMenuItems.Add(menuItem);
        }

        /// <summary>
        /// Adds a new menu item.
        /// </summary>
        public void AddMenuItem(string name, ViewModel viewModel, bool visible = true, DependOn dependOn = DependOn.Configuration)
        {
            GeneratedMenuItems.Add(new MenuItem(name, viewModel, visible, dependOn));
        }

        /// <summary>
        /// Disables the device dependent menu items.
        /// </summary>
        public void DisableDeviceDependent()
        {
            // Only top-level items are checked; children of a group keep their visibility.
            foreach (MenuItem menuItem in GeneratedMenuItems)
            {
                if (menuItem.DependOn == DependOn.Device)
                {
                    menuItem.Visible = false;
                    menuItem.IsSelected = false;
                }
            }

            // Goes through ItemClickCommand, so the error check applies and
            // SelectedMenuItemChanged is raised for the new page.
            SelectFirstVisibleItem();
        }

        /// <summary>
        /// Selects the first visible menu item.
        /// </summary>
        public void SelectFirstVisibleItem()
        {
            // Children are checked by their own Visible flag, not that of their group.
            var item = AllMenuItems.FirstOrDefault(x => x.Visible && x.ViewModel != null);
            if (item != null)
            {
                ItemClickCommand(item.DefaultCaption);
            }
        }

        /// <summary>
        /// Resets / subtract the values from the generated menu list.
        /// </summary>
        public void ResetGeneratedMenu()
        {
            GeneratedMenuItems.Clear();
        }
    }
}
