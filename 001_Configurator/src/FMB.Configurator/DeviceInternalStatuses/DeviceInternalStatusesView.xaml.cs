/*
 * Code-behind for the view's markup; the constructor only calls InitializeComponent, which builds
 * the controls declared there.
 */
using System.Windows.Controls;

namespace FMB.Configurator.DeviceInternalStatuses
{
    /// <summary>
    /// Interaction logic for DeviceInternalStatusesView.xaml
    /// </summary>
    public partial class DeviceInternalStatusesView : UserControl
    {
        public DeviceInternalStatusesView()
        {
            InitializeComponent();
        }
    }
}
