// Stand-in for the WMI query of a Windows host's operating-system architecture: there is only
// this machine, so after the account check the answer is this machine's.
using System;

namespace dradaria.agent.framework.wmi.common
{
    public static class WMIHelper
    {
        public enum OSArchitecture
        {
            x86,
            x64,
            /// <summary>The same value as x64 (callers use either name).</summary>
            Is64Bit = x64
        }

        /// <summary>Throws WMIAccessDenyException when the account may not log on to host.</summary>
        public static OSArchitecture GetOSArchitecture(string host, string userName, string password)
        {
            WMIConnection connection = new WMIConnection(host, @"root\cimv2", userName, password);
            connection.Connect();
            connection.Disconnect();
            return Environment.Is64BitOperatingSystem ? OSArchitecture.x64 : OSArchitecture.x86;
        }
    }
}
