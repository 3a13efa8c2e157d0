using System;
using System.Linq;

namespace UI.Core.Helpers
{
    /// <summary>
    /// A SIM card's state as the device reports it (cfg_info Sim1State/Sim2State); a known state is always the same instance.
    /// </summary>
    public sealed class SimStatus
    {
        public static readonly SimStatus Init = new SimStatus("Init");
        public static readonly SimStatus Entering = new SimStatus("Entering");
        public static readonly SimStatus PinNeed = new SimStatus("PinNeed");
        public static readonly SimStatus Absent = new SimStatus("Absent");

        /// <summary>
        /// Must follow the four fields. Static initializers run in source order, so placed earlier
        /// it would hold nulls. A state left out would come back as a new instance each time.
        /// </summary>
        private static readonly SimStatus[] Known = { Init, Entering, PinNeed, Absent };

        private SimStatus(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public static explicit operator SimStatus(string status)
        {
            // Matching ignores case, and the known casing is kept. Unknown text yields a fresh
            // instance per call, so compare those by Name, not by reference. A null status gives
            // null.
            return status == null
                ? null
                : Known.FirstOrDefault(known => string.Equals(known.Name, status, StringComparison.OrdinalIgnoreCase)) ?? new SimStatus(status);
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
