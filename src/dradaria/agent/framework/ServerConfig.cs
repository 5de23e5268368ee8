/*
 * Holds the server location settings in one shared instance and reads each of them fresh from
 * configuration.
 */
namespace dradaria.agent.framework
{
    /// <summary>
    /// Where the management server is.
    /// </summary>
    public class ServerConfig
    {
        private static readonly ServerConfig instance = new ServerConfig();

        public static ServerConfig Instance
        {
            get { return instance; }
        }

        public string ServerIP
        {
            get { return ConfigValues.Get("ServerIP", "127.0.0.1"); }
        }

        public int ServerPort
        {
            get { return ConfigValues.GetInt("ServerPort", 8000); }
        }

        /// <summary>Base address of the server's file downloads.</summary>
        public string ServerURL
        {
            // Without a ServerURL setting, the address is built as http, ServerIP, a colon,
            // ServerPort and a trailing slash. FileDownloader trims that slash before it appends a
            // path.
            get { return ConfigValues.Get("ServerURL", "http://" + ServerIP + ":" + ServerPort + "/"); }
        }
    }
}
