/*
 * Newtonsoft.Json shape for a named, versioned list of BravoBexDevice entries; enumerating the
 * object walks Devices directly.
 */
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;

namespace ObbeRio.Model
{
    [JsonObject]
    public class BravoBexDeviceList : IEnumerable
    {
        public string Name { get; set; }
        public string Version { get; set; }
        
        public List<BravoBexDevice> Devices { get; set; }


        IEnumerator IEnumerable.GetEnumerator()
        {
            // Devices must be set first, since a null list makes this call throw.
            return Devices.GetEnumerator();
        }
    }
}
