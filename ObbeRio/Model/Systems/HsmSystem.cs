using ObbeRio.Util;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace ObbeRio.Model.Systems
{
    [JsonObject]
    public class HsmSystem : BravoBexSystem
    {
        [JsonIgnore]
        public string SystemVersion { get; set; } = "0.0.0.0";
        [JsonIgnore]
        public int MajorVersion { get { return int.Parse(SystemVersion.Split('.')[0]); } }
        /// <summary>
        /// Last part, e.g. 100 for 4.2.0.100.
        /// </summary>
        [JsonIgnore]
        public int BuildNumber { get { return int.Parse(SystemVersion.Split('.').Last()); } }

        [JsonIgnore]
        public string FolderName { get { return !string.IsNullOrEmpty(License) ? License : LocalIp; } }
        /// <summary>
        /// Falls back from FriendlyName to LocalIp to Url, treating blank values as missing.
        /// </summary>
        [JsonIgnore]
        public string DisplayName { get { return string.IsNullOrWhiteSpace(FriendlyName) ? string.IsNullOrWhiteSpace(LocalIp) ? Url : LocalIp : FriendlyName; } }

        /// <summary>
        /// MyHS relay to the system; OBBERIO_MYHS_URL points it elsewhere
        /// </summary>
        public static readonly string MyHsRelayUrl = GetMyHsUrl("https://connected2.example/");

        [JsonIgnore]
        public string Url { get; set; } = MyHsRelayUrl;

        /// <summary>
        /// Needs both a non-relay URL and a WanIp that matches the detected one.
        /// </summary>
        [JsonIgnore]
        public bool IsConnectionLocal { get { return ( Url != MyHsRelayUrl ) && IsOnSameLan; } }
        [JsonIgnore]
        public bool IsConnectedDirectly { get { return ( Url != MyHsRelayUrl ) && (string.IsNullOrWhiteSpace(WanIp)); } }

        [JsonProperty]
        public string Location1Label { get; set; } = "";

        [JsonProperty]
        public string Location2Label { get; set; } = "";

        [JsonProperty]
        public bool IsLocation1First { get; set; } = false;
        [JsonProperty]
        public bool UseLocation2 { get; set; } = true;

        [JsonConstructor]
        public HsmSystem() { }

        public HsmSystem( string license )
        {
            License = license;
        }

        public HsmSystem( BravoBexSystem system ) : base( system )
        {
        }
       
        /// <summary>
        /// The MyHS URL from OBBERIO_MYHS_URL, else the given default
        /// </summary>
        public static string GetMyHsUrl(string defaultUrl)
        {
            string url = Environment.GetEnvironmentVariable("OBBERIO_MYHS_URL");
            // A set value has all trailing slashes trimmed and one added back; the default is
            // returned as given.
            return string.IsNullOrWhiteSpace(url) ? defaultUrl : url.TrimEnd('/') + "/";
        }

        public string GetFirstLocationLabel()
        {
            return IsLocation1First ? Location1Label : Location2Label;
        }

        public string GetSecondLocationLabel()
        {
            return IsLocation1First ? Location2Label : Location1Label;
        }

        public async Task SetConnectionUrl(string url, bool https = false)
        {
            string prefix = https ? "https://" : "http://";
            // Only the first two colon-separated parts are used.
            string[] splitTarget = url.Split(':');
            try
            {
                string urlString;
                var dns = await System.Net.Dns.GetHostEntryAsync(splitTarget[0]);
                if (dns == null || dns?.AddressList.Length < 1)
                    throw new InvalidOperationException("DNS name resolution failed");

                // an IPv6 address goes in brackets in a URL
                string host = dns.AddressList[0].AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6 ? "[" + dns.AddressList[0] + "]" : dns.AddressList[0].ToString();
                if (splitTarget.Length > 1)
                {
                    urlString = prefix + host + ":" + splitTarget[1] + "/";
                }
                else
                {
                    urlString = prefix + host + "/";
                }

                if (Uri.IsWellFormedUriString(urlString, UriKind.Absolute))
                {
                    // use dns to convert hostname into ip in case hs mobile can not resolve the IP
                    Url = urlString;
                }
                else
                    throw new UriFormatException($"{urlString} is an invalid URL");
            }
            catch (Exception e)
            {
                HsLog.Log(this, e.Source);
                HsLog.Log(this, e.Message);
                // After any failure Url points at the relay, whatever it held before.
                Url = MyHsRelayUrl;
                throw;
            }
        }

        public void UseLocalIp()
        {
            // Without a local IP the current Url stays; the local URL is plain http on the default
            // port.
            if (!string.IsNullOrEmpty(LocalIp))
                Url = "http://" + LocalIp + "/";
        }

        public void UseMyHs()
        {
            Url = MyHsRelayUrl;
        }

        public void UpdateSettings( HsmSystem newSystem )
        {
            // The license is filled in only when empty here, while the location settings are
            // always overwritten.
            if (string.IsNullOrWhiteSpace(License) && !string.IsNullOrWhiteSpace(newSystem.License))
                License = newSystem.License;

            Location1Label = newSystem.Location1Label;
            Location2Label = newSystem.Location2Label;
            IsLocation1First = newSystem.IsLocation1First;
            UseLocation2 = newSystem.UseLocation2;
        }
    }
}
