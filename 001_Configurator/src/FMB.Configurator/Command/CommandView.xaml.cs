using System.Windows.Controls;

namespace FMB.Configurator.Command
{
    /// <summary>
    /// Interaction logic for CommandView.xaml
    /// </summary>
    public partial class CommandView
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CommandView"/> class.
        /// </summary>
        public CommandView()
        {
            // Loads the XAML content; named elements are null until this has run.
            InitializeComponent();
        }
    }
}
