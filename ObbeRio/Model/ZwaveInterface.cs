/*
 * One Z-Wave interface entry from JSON: a Unique identifier string and a display name.
 */
using Newtonsoft.Json;

namespace ObbeRio.Model
{
    public class ZwaveInterface
    {
        [JsonProperty("Unique")]
        public string Unique { get; set; }
        [JsonProperty("FriendlyName")]
        public string FriendlyName { get; set; }
    }
}
