using System.Windows;
using System.Windows.Controls;

namespace FMB.Configurator.Geofencing
{
    /// <summary>
    /// Interaction logic for GeofencingView.xaml
    /// </summary>
    public partial class GeofencingView : UserControl
    {
        public GeofencingView()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }

        // What the map does once it is loaded: the page gives the zones their shapes.
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as GeofencingViewModel;
            if (viewModel != null && viewModel.Model.MapShapes != null)
            {
                viewModel.LoadedCommand.Execute(null);
            }
        }
    }
}
