/*
 * JSON shape for two location lists. The label, ordering, second-level flag and LocationTree
 * members are JsonIgnore'd, so they never go to JSON and keep their defaults after a deserialize.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ObbeRio.Model
{
    public class BravoBexLocationData
    {
        [JsonProperty("Name")]
        public string Name { get; set; }
        [JsonProperty("Version")]
        public string Version { get; set; }
        
        [JsonProperty("Location1")]
        public List<string> Location1 { get; set; }
        [JsonProperty("Location2")]
        public List<string> Location2 { get; set; }

        [JsonIgnore]
        public string Location1Label { get; set; }
        [JsonIgnore]
        public string Location2Label { get; set; }
        [JsonIgnore]
        public bool IsLocation1First { get; set; }
        /// <summary>
        /// Defaults to true, unlike IsLocation1First.
        /// </summary>
        [JsonIgnore]
        public bool UseLocation2 { get; set; } = true;

        /// <summary>
        /// Starts empty so that lookups work before any entry is added.
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, HsMobileLocation> LocationTree { get; set; } = new Dictionary<string, HsMobileLocation>();
    }
}
