/*
 * Names a group of HsEvent entries; the constructor replaces the default empty list with the one
 * given, so passing null leaves Events null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ObbeRio.Model.Events
{
    [JsonObject]
    public class EventGroup
    {
        public string Name { get; set; }
        public List<HsEvent> Events { get; set; } = new List<HsEvent>();

        public EventGroup(string name, List<HsEvent> events)
        {
            Name = name;
            Events = events;
        }
    }
}
