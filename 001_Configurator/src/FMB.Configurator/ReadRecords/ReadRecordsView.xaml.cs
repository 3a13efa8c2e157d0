/*
 * Code-behind of the read-records page; it only loads its XAML.
 */
namespace FMB.Configurator.ReadRecords
{
    public partial class ReadRecordsView
    {
        public ReadRecordsView()
        {
            InitializeComponent();
        }
    }
}
