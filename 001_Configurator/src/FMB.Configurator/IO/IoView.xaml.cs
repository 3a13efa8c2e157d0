namespace FMB.Configurator.IO
{
    /// <summary>
    /// Interaction logic for IoView.xaml
    /// </summary>
    public partial class IoView
    {
        /// <summary>
        /// Loads the layout from IoView.xaml; IoViewModel fills its rows.
        /// </summary>
        public IoView()
        {
            InitializeComponent();
        }
    }
}
