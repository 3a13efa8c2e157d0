using System.Windows.Controls;

namespace FMB.Configurator.FloatingView
{
    /// <summary>
    /// Interaction logic for FloatingViewView.xaml
    /// </summary>
    public partial class FloatingViewView : UserControl
    {
        public FloatingViewView()
        {
            InitializeComponent();
        }
    }
}
