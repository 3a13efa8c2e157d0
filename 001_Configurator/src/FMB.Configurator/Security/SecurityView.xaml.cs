using System.Windows;
using System.Windows.Controls;

namespace FMB.Configurator.Security
{
    /// <summary>
    /// Interaction logic for SecurityView.xaml
    /// </summary>
    public partial class SecurityView : UserControl
    {
        public SecurityView()
        {
            // Builds the XAML layout. Named elements are null until this runs.
            InitializeComponent();
        }
    }
}
