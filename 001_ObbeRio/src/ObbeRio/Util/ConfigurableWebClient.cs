using System;
using System.Net;

namespace ObbeRio.Util
{
    /// <summary>
    /// WebClient with a request timeout
    /// </summary>
    public class ConfigurableWebClient : WebClient
    {
        /// <summary>
        /// Timeout in milliseconds
        /// </summary>
        public int Timeout { get; set; } = 20000;

        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest request = base.GetWebRequest(address);
            request.Timeout = Timeout;
            return request;
        }
    }
}
