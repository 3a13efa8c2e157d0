using System.Threading.Tasks;
using Microsoft.Win32;
using UI.Core;

namespace FMB.Configurator.Utils
{
    /// <summary>
    /// Wraps an OpenFileDialog so the main window is disabled while the dialog is open.
    /// </summary>
    public sealed class OpenFileDialogAdapter
    {
        private readonly OpenFileDialog _openFileDialog;
        private readonly MainWindowViewModel _mainWindowViewModel;

        private OpenFileDialogAdapter(OpenFileDialog openFileDialog, MainWindowViewModel mainWindowViewModel)
        {
            _openFileDialog = openFileDialog;
            _mainWindowViewModel = mainWindowViewModel;
        }

        /// <summary>
        /// Creates <see cref="OpenFileDialogAdapter"/> instance. This instance has to have current configurator main window view model
        /// for handling busyness in main window. Therefore must be instantiated from main window view model <see cref="MainWindowViewModel"/>
        /// to guarantee that <see cref="ViewModelLocator"/> and <see cref="MainWindowViewModel"/> instances are initialized by that time.
        /// </summary>
        /// <param name="initialDirecotry">Dialog initial directory.</param>
        /// <param name="filter">Dialog filter.</param>
        public static OpenFileDialogAdapter Create(string initialDirecotry, string filter)
        {
            var openFileDialog = new OpenFileDialog
            {
                InitialDirectory = initialDirecotry,
                Filter = filter
            };

            // The main view model is read from the locator at creation time, so the locator must
            // already have assigned MainViewModel.
            return new OpenFileDialogAdapter(openFileDialog, ResourceLocator.Find<ViewModelLocator>("ViewModelLocator", false).MainViewModel);
        }

        public bool? ShowDialog()
        {
            // The main window stays disabled for the whole modal call.
            OnBeforeShow();
            var result = _openFileDialog.ShowDialog();
            OnAfterShow();

            return result;
        }

        public string FileName
        {
            get
            {
                return _openFileDialog.FileName;
            }
        }

        private void OnBeforeShow()
        {
            _mainWindowViewModel.IsEnabled = false;
        }

        /// <summary>
        /// This is async void, so ShowDialog returns before IsEnabled is restored.
        /// </summary>
        private async void OnAfterShow()
        {
            // The main window is re-enabled 200 ms after the dialog closes, not at once.
            await TaskEx.Delay(200).ContinueWith(a => _mainWindowViewModel.IsEnabled = true);
        }
    }
}
