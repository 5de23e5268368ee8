using System.IO;
using dradaria.agent.framework.util;

namespace RemoteControl
{
    /// <summary>
    /// The agent's remote-control settings, kept in RCConfig.ini in the remote-control folder
    /// (setting RemoteControlFolder); every property reads or writes the file.
    /// </summary>
    public class RCConfig
    {
        private const string SECTION = "VNC";

        private static readonly RCConfig instance = new RCConfig();

        public static RCConfig Instance
        {
            get { return instance; }
        }

        private static string IniPath
        {
            get { return Path.Combine(RCUtil.DataFolder, "RCConfig.ini"); }
        }

        /// <summary>The password the VNC server was last given; "" when none was.</summary>
        public string VNCPassword
        {
            get { return RCUtil.ReadIniValue(IniPath, SECTION, "Password", ""); }
            set { new INIFileHelper(IniPath).WriteValue(SECTION, "Password", value); }
        }
    }
}
