/*
 * Defines the "Dump" export kind. Its log path joins the base class's output directory with the
 * formatted name plus a ".log" extension.
 */
using System.IO;

namespace UI.Core.DeviceDataExport
{
    public sealed class DumpExport : DeviceDataExportBase
    {
        public DumpExport(string fmType, string imei, string directory)
            : base(fmType, imei, directory)
        { }

        public override string DataName
        {
            get { return "Dump"; }
        }

        public override string LogPath
        {
            get { return Path.Combine(OutputDirectory, string.Format("{0}.log", FormatedName)); }
        }
    }
}
