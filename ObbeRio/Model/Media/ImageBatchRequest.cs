/*
 * Request body whose action defaults to getimages; StatusImages is sent under the statusimages key
 * as one string.
 */
using Newtonsoft.Json;

namespace ObbeRio.Model
{
    [JsonObject]
    public class ImageBatchRequest
    {
        [JsonProperty("action")]
        public string Action { get; set; } = "getimages";
        [JsonProperty("statusimages")]
        public string StatusImages { get; set; }
    }
}
