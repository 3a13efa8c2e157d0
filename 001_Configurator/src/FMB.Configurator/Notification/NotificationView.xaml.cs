using System.Windows.Controls;

namespace FMB.Configurator.Notification
{
    /// <summary>
    /// Interaction logic for NotificationView.xaml
    /// </summary>
    public partial class NotificationView : UserControl
    {
        public NotificationView()
        {
            // Loads the XAML-defined content; named elements exist only after this runs.
            InitializeComponent();
        }
    }
}
