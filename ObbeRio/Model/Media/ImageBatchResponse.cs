/*
 * JSON reply holding a named, versioned list of BatchImageFile; enumerating it walks Images, so
 * Images must be non-null first.
 */
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;

namespace ObbeRio.Model
{
    [JsonObject]
    public class ImageBatchResponse : IEnumerable
    {
        [JsonProperty("Name")]
        public string Name { get; set; }
        [JsonProperty("Version")]
        public string Version { get; set; }
        
        [JsonProperty("Images")]
        public List<BatchImageFile> Images { get; set; }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return Images.GetEnumerator();
        }
    }
}
