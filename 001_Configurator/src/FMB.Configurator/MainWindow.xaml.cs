/*
 * Code-behind for the main window; its constructor only loads the XAML through
 * InitializeComponent.
 */
using FMB.Configurator.Utils;

namespace FMB.Configurator
{
    public partial class MainWindow
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
