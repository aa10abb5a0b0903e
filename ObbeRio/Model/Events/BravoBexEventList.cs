/*
 * Newtonsoft.Json shape for a named, versioned list of HsEvent entries, built through the empty
 * constructor.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ObbeRio.Model.Events
{
    [JsonObject]
    public class BravoBexEventList
    {
        public string Name { get; set; }
        public string Version { get; set; }
        public List<HsEvent> Events { get; set; }

        [JsonConstructor]
        public BravoBexEventList() { }
    }
}
