using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObbeRio.Model.Api
{
    /// <summary>
    /// Value of one system setting (getsetting)
    /// </summary>
    [JsonObject]
    public class JsonResponseValue
    {
        [JsonProperty("value")]
        public string Value { get; set; }
    }

    /// <summary>
    /// Refs of the devices changed since the last call with the same session id (getdeviceschanged)
    /// </summary>
    [JsonObject]
    public class DevicesChangedResponse
    {
        /// <summary>
        /// An empty list means nothing changed. A null list is treated as a failed call by
        /// GetDevicesChangedSinceAsync.
        /// </summary>
        [JsonProperty("refs")]
        public List<string> Refs { get; set; }
    }

    /// <summary>
    /// POST body that sets a device to a value
    /// </summary>
    [JsonObject]
    public class ControlByValue
    {
        /// <summary>
        /// Defaults to the command name, so callers only need to set DeviceRef and Value.
        /// </summary>
        [JsonProperty("action")]
        public string Action { get; set; } = "controldevicebyvalue";
        [JsonProperty("deviceref")]
        public string DeviceRef { get; set; }
        [JsonProperty("value")]
        public double Value { get; set; }
    }
}
