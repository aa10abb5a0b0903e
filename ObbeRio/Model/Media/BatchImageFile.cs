/*
 * One image in a batch reply: its path and the image as a Base64 string.
 */
using Newtonsoft.Json;

namespace ObbeRio.Model
{
    [JsonObject]
    public class BatchImageFile
    {
        [JsonProperty("path")]
        public string Path { get; set; }
        [JsonProperty("base64Image")]
        public string Base64Image { get; set; }
    }
}
