/*
 * Code-behind of the reboot page; it only loads its XAML.
 */
namespace FMB.Configurator.Reboot
{
    public partial class RebootView
    {
        public RebootView()
        {
            InitializeComponent();
        }
    }
}
