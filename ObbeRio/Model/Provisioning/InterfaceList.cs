/*
 * JSON reply holding a named, versioned list of ZwaveInterface entries under the List key.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ObbeRio.Model
{
    public class InterfaceList
    {
        [JsonProperty("Name")]
        public string Name { get; set; }
        [JsonProperty("Version")]
        public string Version { get; set; }
        
        [JsonProperty("List")]
        public List<ZwaveInterface> List { get; set; }
    }
}
