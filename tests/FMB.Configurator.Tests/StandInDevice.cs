using System;
using System.Threading;
using DeviceStandIn;

namespace FMB.Configurator.Tests
{
    /// <summary>
    /// A device stand-in listening on 127.0.0.1, made known to the Bluetooth stand-in under an address of its own
    /// (FMB_BLUETOOTH_DEVICES = ADDRESS=PORT;…), as a paired tracker would be.
    /// </summary>
    internal sealed class StandInDevice : IDisposable
    {
        private const string DevicesVariable = "FMB_BLUETOOTH_DEVICES";
        private static readonly object Lock = new object();
        private static int _next;

        public StandInDevice()
        {
            Device = new FmbDevice();
            Device.Start();
            // The lock keeps concurrent constructions from reading the same list and overwriting
            // each other's entries.
            lock (Lock)
            {
                // Twelve hex digits, unique per process; the first device gets 001E42000001.
                Address = (0x001E42000000L + Interlocked.Increment(ref _next)).ToString("X12");
                string known = Environment.GetEnvironmentVariable(DevicesVariable);
                // An unset or empty list gets no leading separator.
                Environment.SetEnvironmentVariable(DevicesVariable, (string.IsNullOrEmpty(known) ? string.Empty : known + ";") + Address + "=" + Device.Port);
            }
        }

        public FmbDevice Device { get; }

        public string Address { get; }

        public void Dispose()
        {
            Device.Dispose();
        }
    }
}
