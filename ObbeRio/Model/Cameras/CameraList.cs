/*
 * A JSON-mapped container pairing a name and version with a list of HsCamera records; Cameras
 * stays null until set or deserialized.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObbeRio.Model.Cameras
{
    [JsonObject]
    public class CameraList
    {
        [JsonProperty("Name")]
        public string Name { get; set; }
        [JsonProperty("Version")]
        public string Version { get; set; }
        [JsonProperty("Cameras")]
        public List<HsCamera> Cameras { get; set; }

    }
}
