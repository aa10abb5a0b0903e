using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ObbeRio.Model
{
    /// <summary>
    /// One control of a device (getcontrol): the value it sets, its label and where it sits in the control grid
    /// </summary>
    [JsonObject]
    public class ControlPair
    {
        [JsonProperty("ref")]
        public string Ref { get; set; }
        [JsonProperty("label")]
        public string Label { get; set; }
        /// <summary>
        /// Read from the enum's name. When the key is absent, NotSpecified stays.
        /// </summary>
        [JsonProperty("control_type")]
        [JsonConverter(typeof(StringEnumConverter))]
        public EControlType ControlType { get; set; } = EControlType.NotSpecified;
        [JsonProperty("control_value")]
        public double ControlValue { get; set; }

        /// <summary>
        /// See ControlUseGroup
        /// </summary>
        [JsonProperty("control_use")]
        public int ControlUse { get; set; }

        /// <summary>
        /// Position in the control grid. The column span gives the number of columns the control
        /// covers.
        /// </summary>
        [JsonProperty("control_loc_row")]
        public int ControlLocRow { get; set; }
        [JsonProperty("control_loc_column")]
        public int ControlLocColumn { get; set; }
        [JsonProperty("control_loc_column_span")]
        public int ControlLocColumnSpan { get; set; }

        /// <summary>
        /// Starts as an empty range, so Range is not null when the JSON has no range key.
        /// </summary>
        [JsonProperty("range")]
        public ControlRange Range { get; set; } = new ControlRange();
    }

    /// <summary>
    /// Value range of a range/slider control pair and how its status is written
    /// </summary>
    [JsonObject]
    public class ControlRange
    {
        [JsonProperty("range_start")]
        public double RangeStart { get; set; }
        [JsonProperty("range_end")]
        public double RangeEnd { get; set; }
        [JsonProperty("range_status_decimals")]
        public int RangeStatusDecimals { get; set; }
        [JsonProperty("range_status_divisor")]
        public double RangeStatusDivisor { get; set; }
        /// <summary>
        /// Empty by default, so the status can be built by concatenation even when these keys are
        /// absent.
        /// </summary>
        [JsonProperty("range_status_prefix")]
        public string RangeStatusPrefix { get; set; } = "";
        [JsonProperty("range_status_suffix")]
        public string RangeStatusSuffix { get; set; } = "";
    }
}
