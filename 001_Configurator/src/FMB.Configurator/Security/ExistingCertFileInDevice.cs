using Jalterex.WPF.Base;
using UI.Core.Helpers.Enums.FileManagement;

namespace FMB.Configurator.Security
{
    /// <summary>
    /// One certificate or key file in the device, as listed on the security page; the user checks the ones to
    /// download or delete.
    /// </summary>
    public class ExistingCertFileInDevice : Model
    {
        private bool _isChecked;

        /// <summary>
        /// All values come from the device's listing. FullPath is what download and delete send
        /// back to the device.
        /// </summary>
        public ExistingCertFileInDevice(byte number, string type, string name, string fullPath, FileManagementRequestParameterDownloadValue fileType)
        {
            Number = number;
            Type = type;
            Name = name;
            FullPath = fullPath;
        }

        /// <summary>The row's number in the list, from 0.</summary>
        public byte Number { get; private set; }

        /// <summary>The file's kind, as shown (Root certificate, Device certificate, Private key).</summary>
        public string Type { get; private set; }

        public string Name { get; private set; }

        /// <summary>The file's path in the device.</summary>
        public string FullPath { get; private set; }

        /// <summary>
        /// Download and delete act on the checked rows. Both commands are enabled while any row is
        /// checked.
        /// </summary>
        public bool IsChecked
        {
            get { return _isChecked; }
            set { SetProperty(ref _isChecked, value); }
        }
    }
}
