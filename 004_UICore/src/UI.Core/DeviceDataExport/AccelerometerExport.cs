/*
 * Exports accelerometer data under the name "Accelerometer". Its log path is the output folder
 * path with ".log" appended, so the log file sits next to that folder inside Directory.
 */
namespace UI.Core.DeviceDataExport
{
    /// <summary>
    /// A class that describes Accelerometer model exports.
    /// </summary>
    internal sealed class AccelerometerExport : DeviceDataExportBase
    {
        public AccelerometerExport(string fmType, string imei, string directory)
            : base(fmType, imei, directory)
        {
        }

        public override string DataName
        {
            get { return "Accelerometer"; }
        }

        public override string LogPath
        {
            get { return string.Format("{0}.log", OutputDirectory); }
        }
    }
}
