/*
 * Code-behind for the wizard view; its constructor only loads the view's XAML.
 */
namespace FMB.Configurator.ConfiguratorWizard
{
    public partial class ConfiguratorWizardView
    {
        public ConfiguratorWizardView()
        {
            InitializeComponent();
        }
    }
}
