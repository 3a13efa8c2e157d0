/*
 * Code-behind whose constructor only loads the markup-defined layout through InitializeComponent,
 * adding no logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace FMB.Configurator.DataAcquisition
{
    /// <summary>
    /// Interaction logic for DataAcquisitionView.xaml
    /// </summary>
    public partial class DataAcquisitionView : UserControl
    {
        public DataAcquisitionView()
        {
            InitializeComponent();
        }
    }
}
