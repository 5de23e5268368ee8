// Stand-in for the UltraVNC server installed on this machine: its service is a listener on
// 127.0.0.1 (port from the setting VNCPort) greeting with the RFB banner, and its UltraVNC.ini
// (kick-RDP and password entries) lives in the remote-control folder (setting RemoteControlFolder).
using System;
using System.IO;
using System.Text;
using dradaria.agent.framework;
using dradaria.agent.framework.util;

namespace RemoteControl
{
    public static class VNCInterface
    {
        private const string SECTION = "admin";

        private static readonly object s_lock = new object();
        private static ServiceListener s_service;

        private static string IniPath
        {
            get { return Path.Combine(RCUtil.DataFolder, "UltraVNC.ini"); }
        }

        /// <summary>Starts the VNC service unless it runs; throws when its port is taken.</summary>
        public static void StartService()
        {
            lock (s_lock)
            {
                if (s_service == null)
                {
                    s_service = new ServiceListener(ConfigValues.GetInt("VNCPort", 5900), "RFB 003.008\n");
                }
            }
        }

        public static void StopService()
        {
            lock (s_lock)
            {
                if (s_service != null)
                {
                    s_service.Stop();
                    s_service = null;
                }
            }
        }

        public static bool IsKickRDPEnabled()
        {
            return RCUtil.ReadIniValue(IniPath, SECTION, "kickrdp", "0") == "1";
        }

        public static void SetKickRDP(bool enabled)
        {
            new INIFileHelper(IniPath).WriteValue(SECTION, "kickrdp", enabled ? "1" : "0");
        }

        /// <summary>Stores the password hex-encoded, as the ini keeps passwords encoded.</summary>
        public static void SetPassword(string password)
        {
            new INIFileHelper(IniPath).WriteValue(SECTION, "passwd", BitConverter.ToString(Encoding.UTF8.GetBytes(password)).Replace("-", ""));
        }

        /// <summary>True when a VNC server greets on port of this machine.</summary>
        public static bool CheckConnectivity(int port)
        {
            return RCUtil.TestAvailablility(port, "RFB");
        }
    }
}
