/*
 * Code-behind for the Bluetooth view; it only loads the XAML-defined layout.
 */
using System.Windows.Controls;

namespace FMB.Configurator.Bluetooth
{
    public partial class BluetoothView : UserControl
    {
        #region Constructor
        public BluetoothView()
        {
            InitializeComponent();
        }
        #endregion
    }
}
