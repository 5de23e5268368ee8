using System;
using System.Net;
using dradaria.agent.framework.serverproxy;

namespace dradaria.agent.framework.util
{
    /// <summary>
    /// Downloads files from the management server over HTTP.
    /// </summary>
    public static class FileDownloader
    {
        private static readonly AgentLog Logger = new AgentLog(log4net.LogManager.GetLogger(typeof(FileDownloader)));

        /// <summary>
        /// Downloads url to localPath, creating the folder. A relative url ("/x/y" or "x/y") is
        /// taken from the server named by ServerConfig.ServerURL; an http(s) URL is used as given.
        /// An HTTP error throws a WebException.
        /// </summary>
        public static void DownloadFromServer(string url, string localPath)
        {
            string address = url;
            if (!url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) &&
                !url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                address = ServerConfig.Instance.ServerURL.TrimEnd('/') + "/" + url.TrimStart('/');
            }

            FileIOHelper.CreateParentDirectory(localPath);

            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat("DownloadFromServer: {0} -> {1}", address, localPath);
            }

            using (WebClient client = new WebClient())
            {
                client.Proxy = ServerProxy.GetWebProxy();
                client.DownloadFile(new Uri(address), FileIOHelper.NativePath(localPath));
            }
        }
    }
}
