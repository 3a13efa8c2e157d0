/*
 * Code-behind for the connected device status view; it only loads its XAML.
 */
namespace FMB.Configurator.ConnectedDeviceStatus
{
    public partial class ConnectedDeviceStatusView
    {
        public ConnectedDeviceStatusView()
        {
            InitializeComponent();
        }
    }
}
