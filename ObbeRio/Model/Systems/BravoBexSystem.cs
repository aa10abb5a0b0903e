using Newtonsoft.Json;

namespace ObbeRio.Model.Systems
{
    [JsonObject]
    public class BravoBexSystem
    {
        [JsonProperty("license")]
        public string License { get; set; } = "";

        /// <summary>
        /// Nickname chosen by user
        /// </summary>
        [JsonProperty("friendly_name")]
        public string FriendlyName { get; set; } = "";

        [JsonProperty("hslocalip")]
        public string LocalIp { get; set; } = "";

        /// <summary>
        /// IP configured in mobile access by user
        /// </summary>
        [JsonProperty("hswanip")]
        public string WanIp { get; set; } = "";

        /// <summary>
        /// Real external IP as detected by the server
        /// </summary>
        [JsonProperty("detected_wan_ip")]
        public string DetectedWanIp { get; set; } = "";

        /// <summary>
        /// True only when both addresses are non-empty and equal; two empty strings give false.
        /// </summary>
        [JsonIgnore]
        public bool IsOnSameLan { get { return ( ( WanIp != "" ) && ( DetectedWanIp != "" ) && (WanIp == DetectedWanIp) ); } }

        [JsonConstructor]
        public BravoBexSystem() { }
        /// <summary>
        /// Copy constructor; strings are immutable, so the copy shares no mutable state. A null
        /// argument throws NullReferenceException.
        /// </summary>
        public BravoBexSystem(BravoBexSystem system)
        {
            License = system.License;
            FriendlyName = system.FriendlyName;
            LocalIp = system.LocalIp;
            WanIp = system.WanIp;
            DetectedWanIp = system.DetectedWanIp;
        }
    }
}
