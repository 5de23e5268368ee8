using System.Net;

namespace dradaria.agent.framework.serverproxy
{
    /// <summary>
    /// Connection settings shared by the agent's outgoing web calls.
    /// </summary>
    public static class ServerProxy
    {
        /// <summary>
        /// The proxy named by the ProxyURL setting, or none: the agent talks to its server and
        /// devices directly unless a proxy is set.
        /// </summary>
        public static IWebProxy GetWebProxy()
        {
            string proxyUrl = ConfigValues.Get("ProxyURL", "");
            return string.IsNullOrEmpty(proxyUrl) ? null : new WebProxy(proxyUrl, true);
        }
    }
}
