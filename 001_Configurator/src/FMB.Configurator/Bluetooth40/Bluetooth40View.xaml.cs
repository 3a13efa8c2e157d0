/*
 * Code-behind for the BLE scan view; it only loads its XAML, and Bluetooth40ViewModel names it
 * through DynamicContent.
 */
namespace FMB.Configurator.Bluetooth40
{
    using System.Diagnostics.CodeAnalysis;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for Bluetooth40View.xaml
    /// </summary>
    [SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
    public partial class Bluetooth40View : UserControl
    {
        public Bluetooth40View()
        {
            InitializeComponent();
        }
    }
}
