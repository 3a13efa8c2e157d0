using System.Windows.Controls;

namespace FMB.Configurator.Extensions
{
    /// <summary>
    /// Interaction logic for ExtensionsView.xaml
    /// </summary>
    public partial class ExtensionsView : UserControl
    {
        /// <summary>
        /// Loads the XAML; named elements exist only after this call.
        /// </summary>
        public ExtensionsView()
        {
            InitializeComponent();
        }
    }
}
