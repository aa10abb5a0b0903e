using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObbeRio.Model
{
    /// <summary>
    /// The control pairs of one device (getcontrol)
    /// </summary>
    [JsonObject]
    public class BravoBexDeviceControl
    {
        [JsonProperty("ref")]
        public string Ref { get; set; }
        /// <summary>
        /// Starts empty, so a device whose control pairs are absent from the JSON has Count 0.
        /// </summary>
        [JsonProperty("control_pairs")]
        public List<ControlPair> ControlPairs { get; set; } = new List<ControlPair>();
    }

    /// <summary>
    /// getcontrol response for "all" or a list of refs
    /// </summary>
    [JsonObject]
    public class ControlData
    {
        /// <summary>
        /// These have no JsonProperty names, so Json.NET binds them by property name.
        /// </summary>
        public string Name { get; set; }
        public string Version { get; set; }

        public List<BravoBexDeviceControl> Devices { get; set; }
    }
}
