using System.Windows.Controls;

namespace FMB.Configurator.MenuBottom
{
    /// <summary>
    /// Definition class for <see cref="MenuBottomView"/> connection with <see cref="UserControl"/> view.
    /// </summary>
    public partial class MenuBottomView
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MenuBottomView"/> class.
        /// </summary>
        public MenuBottomView()
        {
            // Builds the bottom menu from XAML; named elements stay null until this call
            // completes.
            InitializeComponent();
        }
    }
}
