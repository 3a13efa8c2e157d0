/*
 * Code-behind that only loads the control's XAML layout through InitializeComponent.
 */
using System.Windows.Controls;

namespace FMB.Configurator.FirmwareUpdate
{
    public partial class FirmwareUpdateView : UserControl
    {
        public FirmwareUpdateView()
        {
            InitializeComponent();
        }
    }
}
