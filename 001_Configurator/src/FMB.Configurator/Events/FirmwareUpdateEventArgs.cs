/*
 * Event data carrying a firmware file path, which only the constructor sets.
 */
using System;

namespace FMB.Configurator.Events
{
    public class FirmwareUpdateEventArgs : EventArgs
    {
        public string FirmwareFilePath { get; private set; }

        public FirmwareUpdateEventArgs(string firmwareFilePath)
        {
            FirmwareFilePath = firmwareFilePath;
        }
    }
}
