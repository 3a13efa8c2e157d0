using System.Windows.Controls;
using UI.Core.Interfaces;

namespace FMB.Configurator.IButton
{
    /// <summary>
    /// Interaction logic for IButtonView.xaml
    /// </summary>
    public partial class IButtonView : UserControl
    {
        public IButtonView()
        {
            InitializeComponent();
        }
    }

    public class IButtonModel : ConfigurableModelAbstract
    {
        public IButtonModel()
        {
        }
    }
}
