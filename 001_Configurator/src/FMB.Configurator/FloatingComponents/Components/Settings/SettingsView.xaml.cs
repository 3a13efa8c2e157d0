/*
 * Code-behind for the settings panel view; its constructor only loads the layout defined in the
 * matching XAML through InitializeComponent.
 */
using System.Windows.Controls;
using Microsoft.Win32;

namespace FMB.Configurator.FloatingComponents.Components.Settings
{
    /// <summary>
    /// Interaction logic for SettingsView.xaml
    /// </summary>
    public partial class SettingsView : UserControl
    {

        #region Constructor

        public SettingsView()
        {
            InitializeComponent();
        }

        #endregion Constructor
    }
}
