/*
 * Small helpers for the agent's host checks, decoding, paths and null handling. IsLocalHost tries
 * the host as an IP literal first, matching loopback or any address of this machine's interfaces.
 * Failing that, it compares the name with "localhost" and with this machine's short and
 * DNS-resolved names, ignoring case.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;

namespace dradaria.agent.framework.util
{
    public static class Utility
    {
        /// <summary>
        /// True when the host is this machine: a loopback address, this machine's name (short or
        /// fully qualified) or one of its own addresses.
        /// </summary>
        public static bool IsLocalHost(string host)
        {
            if (string.IsNullOrEmpty(host))
            {
                return false;
            }
            host = host.Trim();
            IPAddress address;
            if (IPAddress.TryParse(host, out address))
            {
                return IPAddress.IsLoopback(address) || LocalAddresses().Contains(address);
            }
            string machine = Dns.GetHostName();
            return host.Equals("localhost", StringComparison.OrdinalIgnoreCase) ||
                host.Equals(machine, StringComparison.OrdinalIgnoreCase) ||
                host.Equals(FullyQualifiedName(machine), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// When the DNS lookup fails, it returns the short name, so the third comparison just
        /// repeats the second.
        /// </summary>
        private static string FullyQualifiedName(string machine)
        {
            try
            {
                return Dns.GetHostEntry(machine).HostName;
            }
            catch (Exception)
            {
                return machine;
            }
        }

        private static IPAddress[] LocalAddresses()
        {
            // Takes the unicast addresses of every interface regardless of its state, IPv4 and
            // IPv6 alike.
            return NetworkInterface.GetAllNetworkInterfaces()
                .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .Select(a => a.Address)
                .ToArray();
        }

        public static string Base64DecodeUTF8(string encoded)
        {
            // Throws FormatException when the input is not valid Base64.
            return Encoding.UTF8.GetString(Convert.FromBase64String(encoded));
        }

        /// <summary>The folder the agent's program runs from.</summary>
        public static string GetBinFolder()
        {
            // Drops any trailing separator, so "C:\Agent\bin\" becomes "C:\Agent\bin".
            return AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');
        }

        public static bool Is64BitWindows()
        {
            // Reports the operating system's bitness, not the process's.
            return Environment.Is64BitOperatingSystem;
        }

        public static string ReplaceNullStringWithEmptyString(string value)
        {
            return value ?? string.Empty;
        }
    }
}
