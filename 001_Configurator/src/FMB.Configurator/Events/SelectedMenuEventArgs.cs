/*
 * Event data pairing a menu item with its menu type. Both are set only by the constructor.
 */
using System;

namespace FMB.Configurator.Events
{
    public class SelectedMenuEventArgs : EventArgs
    {
        public MenuType MenuType { get; private set; }

        public Configurator.Menu.MenuItem MenuItem { get; private set; }

        public SelectedMenuEventArgs(Configurator.Menu.MenuItem menuItem, MenuType menuType)
        {
            MenuItem = menuItem;
            MenuType = menuType;
        }
    }
}
