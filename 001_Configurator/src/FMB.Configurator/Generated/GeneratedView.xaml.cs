/*
 * Code-behind for the generated view; its constructor only loads the layout defined in XAML
 * through InitializeComponent.
 */
using System.Windows.Controls;

namespace FMB.Configurator.Generated
{
    /// <summary>
    /// Interaction logic for GeneratedView.xaml
    /// </summary>
    public partial class GeneratedView : UserControl
    {
        #region Constructor

        public GeneratedView()
        {
            InitializeComponent();
        }

        #endregion Constructor
    }
}
