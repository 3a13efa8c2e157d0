using System.Windows.Controls;

namespace FMB.Configurator.IButton
{
    /// <summary>
    /// Interaction logic for IButtonView.xaml
    /// </summary>
    public partial class IButtonView : UserControl
    {
        /// <summary>
        /// Loads the layout from IButtonView.xaml and has no logic of its own.
        /// </summary>
        public IButtonView()
        {
            InitializeComponent();
        }
    }
}
