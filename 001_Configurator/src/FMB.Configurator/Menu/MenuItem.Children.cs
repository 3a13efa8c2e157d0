using System.Collections.ObjectModel;

namespace FMB.Configurator.Menu
{
    /// <summary>
    /// The menu's groups and separators (MenuGenerator): an item with a caption only, whose pages are its children.
    /// </summary>
    public partial class MenuItem
    {
        /// <summary>
        /// MenuViewModel searches these together with the top-level items, one level deep.
        /// </summary>
        private readonly ObservableCollection<MenuItem> _child = new ObservableCollection<MenuItem>();

        /// <summary>
        /// Without a view model, MenuViewModel never selects the item.
        /// </summary>
        public MenuItem(string defaultCaption)
            : this(defaultCaption, null, true, DependOn.Configuration)
        {
        }

        public ObservableCollection<MenuItem> Child
        {
            get { return _child; }
        }
    }
}
