using System.IO;

namespace UI.Core.Helpers
{
    /// <summary>
    /// Collects the records read from the device and saves them to the chosen file
    /// </summary>
    public sealed class RecordsFileWriter
    {
        private readonly FileInfo _fileInfo;
        /// <summary>
        /// All records stay in memory until Save. Nothing reaches disk before then.
        /// </summary>
        private readonly MemoryStream _data = new MemoryStream();

        public RecordsFileWriter(FileInfo fileInfo)
        {
            _fileInfo = fileInfo;
        }

        /// <returns>Number of bytes written</returns>
        public int Write(byte[] bytes)
        {
            _data.Write(bytes, 0, bytes.Length);
            return bytes.Length;
        }

        public void Save()
        {
            // Directory is null for a root path.
            if (_fileInfo.Directory != null && !_fileInfo.Directory.Exists)
            {
                _fileInfo.Directory.Create();
            }

            // Overwrites any existing file. A later Save writes everything collected so far again.
            File.WriteAllBytes(_fileInfo.FullName, _data.ToArray());
        }
    }
}
