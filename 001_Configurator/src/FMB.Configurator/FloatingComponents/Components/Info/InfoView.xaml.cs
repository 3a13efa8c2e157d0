/*
 * Code-behind for the info panel view; its constructor only loads the layout defined in XAML
 * through InitializeComponent.
 */
using System.Windows.Controls;

namespace FMB.Configurator.FloatingComponents.Components.Info
{
    /// <summary>
    /// Interaction logic for InfoView.xaml
    /// </summary>
    public partial class InfoView : UserControl
    {
        #region Constructor

        public InfoView()
        {
            InitializeComponent();
        }

        #endregion Constructor
    }
}
