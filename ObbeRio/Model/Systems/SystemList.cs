/*
 * JSON reply with a response string and a list of BravoBexSystem; enumerating it walks Systems,
 * which must be non-null.
 */
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;

namespace ObbeRio.Model.Systems
{
    [JsonObject]
    public class SystemList : IEnumerable
    {
        [JsonProperty("response")]
        public string Response { get; set; }

        public List<BravoBexSystem> Systems { get; set; }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return Systems.GetEnumerator();
        }
    }
}
