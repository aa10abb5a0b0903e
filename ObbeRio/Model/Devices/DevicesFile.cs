/*
 * Wraps the list of app devices in one JSON object, so Newtonsoft reads and writes it under a
 * Devices key.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ObbeRio.Model.Devices
{
    [JsonObject]
    public class DevicesFile
    {
        public List<HsDevice> Devices { get; set; }

        [JsonConstructor]
        public DevicesFile() { }

        public DevicesFile( List<HsDevice> devices )
        {
            Devices = devices;
        }
    }
}
