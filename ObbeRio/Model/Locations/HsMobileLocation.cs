/*
 * A named location with the names of its sub-locations; the list starts empty, so callers can add
 * to it without a null check.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ObbeRio.Model
{
    [JsonObject]
    public class HsMobileLocation
    {
        public string Name { get; set; }

        public List<string> SubLocations { get; set; } = new List<string>();

        public HsMobileLocation( string name )
        {
            Name = name;
        }
    }
}
