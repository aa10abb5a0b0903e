using Newtonsoft.Json;

namespace ObbeRio.Model.ControlTypes
{
    /// <summary>
    /// The type of a device as the system reports it: API, type within the API, sub type
    /// </summary>
    [JsonObject]
    public class BravoBexDeviceType
    {
        /// <summary>
        /// Values for Device_Type; the number 4 is intentionally not listed.
        /// </summary>
        public enum RootDeviceType
        {
            GeneralText = 1,
            VSPE = 2,
            GeneralListSelect = 3,
            // 4 is the fan mode list select
            FanModeStatus = 5,
            SetPoint = 6,
            Battery = 7,
            CentralScene = 8
        }

        /// <summary>
        /// Values for Device_SubType.
        /// </summary>
        public enum TemperatureDeviceSubType
        {
            TemperatureF = 1,
            TemperatureC = 2
        }

        public enum SetPointDeviceSubType
        {
            Heat = 1,
            Cool = 2
        }

        /// <summary>
        /// EDeviceApi value
        /// </summary>
        [JsonProperty("device_api")]
        public int Device_API { get; set; }
        /// <summary>
        /// Kept as plain ints, so values outside the enums above still deserialize.
        /// </summary>
        [JsonProperty("device_type")]
        public int Device_Type { get; set; }
        [JsonProperty("device_sub_type")]
        public int Device_SubType { get; set; }
    }
}
