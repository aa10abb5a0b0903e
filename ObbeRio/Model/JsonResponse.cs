using Newtonsoft.Json;

namespace ObbeRio.Model
{
    /// <summary>
    /// Plain answer of the system: version number, "ok" or an error text
    /// </summary>
    [JsonObject]
    public class JsonResponse
    {
        /// <summary>
        /// One string carries a version, "ok" or an error, so callers tell them apart by content.
        /// </summary>
        [JsonProperty("response")]
        public string Response { get; set; }
    }
}
