/*
 * Holds the device type, Imei, target directory and creation time for one export. From these it
 * builds a timestamped name that is shared by the output folder, the .cfg file inside that folder
 * and the .zip file next to it.
 */
using System;
using System.IO;

namespace UI.Core.DeviceDataExport
{
    public abstract class DeviceDataExportBase
    {
        public abstract string DataName { get; }
        public abstract string LogPath { get; }

        public string FmType { get; private set; }
        public string Imei { get; private set; }
        public string Directory { get; private set; }
        public DateTime DateTime { get; private set; }

        public string DateTimeString
        {
            get { return DateTime.ToString("yyyy_MM_dd_HH_mm_ss"); }
        }

        public string FormatedName
        {
            get
            {
                // For example, FmType "A", Imei "1" and DataName "Accelerometer" give
                // "<yyyy_MM_dd_HH_mm_ss>_A_1_Accelerometer".
                return string.Format("{0}_{1}_{2}_{3}", DateTimeString, FmType, Imei, DataName);
            }
        }

        protected DeviceDataExportBase(string fmType, string imei, string directory)
        {
            FmType = fmType;
            Imei = imei;
            Directory = directory;
            // The time is taken once, so every path from one instance uses the same timestamp,
            // even when read much later.
            DateTime = DateTime.Now;
        }

        public string OutputDirectory
        {
            get { return Path.Combine(Directory, FormatedName); }
        }

        public string CfgPath
        {
            get { return Path.Combine(OutputDirectory, string.Format("{0}.cfg", FormatedName)); }
        }

        public string ZipPath
        {
            get { return Path.Combine(Directory, string.Format("{0}.zip", FormatedName)); }
        }
    }
}
