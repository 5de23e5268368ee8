using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using dradaria.agent.framework;
using dradaria.agent.framework.util;

namespace RemoteControl
{
    /// <summary>
    /// Small helpers of the remote-control classes.
    /// </summary>
    public static class RCUtil
    {
        private const int TIMEOUT_MS = 5000;

        /// <summary>
        /// True when a service on this machine accepts a TCP connection on port and, when greeting
        /// is given, its first bytes start with it ("RFB" for a VNC server).
        /// </summary>
        public static bool TestAvailablility(int port, string greeting)
        {
            try
            {
                using (TcpClient client = new TcpClient())
                {
                    IAsyncResult connecting = client.BeginConnect(IPAddress.Loopback, port, null, null);
                    if (!connecting.AsyncWaitHandle.WaitOne(TIMEOUT_MS))
                    {
                        return false;
                    }
                    client.EndConnect(connecting);
                    if (String.IsNullOrEmpty(greeting))
                    {
                        return true;
                    }

                    client.ReceiveTimeout = TIMEOUT_MS;
                    byte[] buffer = new byte[64];
                    int count = client.GetStream().Read(buffer, 0, buffer.Length);
                    return Encoding.ASCII.GetString(buffer, 0, count).StartsWith(greeting, StringComparison.Ordinal);
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The folder of the remote-control data files (setting RemoteControlFolder, relative to
        /// the program's folder), created when missing.
        /// </summary>
        internal static string DataFolder
        {
            get
            {
                string folder = Path.Combine(Utility.GetBinFolder(), ConfigValues.Get("RemoteControlFolder", "RemoteControl"));
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        /// <summary>
        /// The value of key in section of an INI file (written with INIFileHelper); defaultValue
        /// when the file, the section or the key is missing.
        /// </summary>
        internal static string ReadIniValue(string path, string section, string key, string defaultValue)
        {
            if (!File.Exists(path))
            {
                return defaultValue;
            }

            bool inSection = false;
            foreach (string entry in File.ReadAllLines(path))
            {
                string line = entry.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    inSection = String.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
                    continue;
                }

                int equals = line.IndexOf('=');
                if (inSection && equals > 0 && String.Equals(line.Substring(0, equals).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    return line.Substring(equals + 1).Trim();
                }
            }
            return defaultValue;
        }
    }
}
