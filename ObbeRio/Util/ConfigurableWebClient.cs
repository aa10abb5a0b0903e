using System.Net;

namespace ObbeRio.Util
{
    /// <summary>
    /// The WebClient that BravoBexApi downloads with
    /// </summary>
    public class ConfigurableWebClient : WebClient
    {
    }
}
