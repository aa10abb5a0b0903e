/*
 * Wraps a list of HsEvent for JSON; the empty constructor serves deserialization, and the other
 * stores the given list reference.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ObbeRio.Model.Events
{
    [JsonObject]
    public class EventFile
    {
        public List<HsEvent> Events { get; set; }

        [JsonConstructor]
        public EventFile() { }

        public EventFile( List<HsEvent> events )
        {
            Events = events;
        }
    }
}
