/*
 * Code-behind for the language picker view; the constructor loads its XAML layout through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace FMB.Configurator.FloatingComponents.Components.Language
{
    /// <summary>
    /// Interaction logic for LanguageView.xaml
    /// </summary>
    public partial class LanguageView : UserControl
    {
        public LanguageView()
        {
            InitializeComponent();
        }
    }
}
