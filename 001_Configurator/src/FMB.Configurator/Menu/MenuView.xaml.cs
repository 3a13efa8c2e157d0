using System.Windows.Controls;

namespace FMB.Configurator.Menu
{
    /// <summary>
    /// Interaction logic for MenuView.xaml
    /// </summary>
    public partial class MenuView
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MenuView"/> class.
        /// </summary>
        public MenuView()
        {
            // Builds the menu from XAML; named elements are unavailable before this call.
            InitializeComponent();
        }
    }
}
