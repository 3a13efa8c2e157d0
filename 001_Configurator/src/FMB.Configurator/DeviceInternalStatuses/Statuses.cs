/*
 * Target shape for Json.NET deserialization of a status document whose section names contain
 * spaces and a slash. JsonProperty maps each of these names onto a C# property name.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace FMB.Configurator.DeviceInternalStatuses
{
    public class Statuses
    {
        /// <summary>
        /// The GSM and GNSS sections are lists of two-level nested dictionaries with untyped
        /// innermost values; the other three sections are flat name-to-value maps.
        /// </summary>
        [JsonProperty(PropertyName = "GSM Info")]
        public List<Dictionary<string, Dictionary<string, object>>> GsmInfo { get; set; }

        [JsonProperty(PropertyName = "GNSS Info")]
        public List<Dictionary<string, Dictionary<string, object>>> GnssInfo { get; set; }

        [JsonProperty(PropertyName = "Device info")]
        public Dictionary<string, object> DeviceInfo { get; set; }

        [JsonProperty(PropertyName = "I/O Info")]
        public Dictionary<string, object> IoInfo { get; set; }

        [JsonProperty(PropertyName = "External I/O Info")]
        public Dictionary<string, object> ExternalIoInfo { get; set; }
    }
}
