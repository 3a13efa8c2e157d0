/*
 * Code-behind for the help panel view; its constructor loads the layout defined in XAML through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace FMB.Configurator.FloatingComponents.Components.Help
{
    /// <summary>
    /// Interaction logic for HelpView.xaml
    /// </summary>
    public partial class HelpView : UserControl
    {
        #region Constructor

        public HelpView()
        {
            InitializeComponent();
        }

        #endregion Constructor
    }
}
