// Stand-in for a WMI connection to the management service of a Windows host. There is only this
// machine: Connect checks the account against the StubAccounts setting (the agent's own account
// is accepted for this machine, see StubAccounts) and contacts nothing.
using System;
using dradaria.agent.framework.exception;
using dradaria.agent.framework.util;

namespace dradaria.agent.framework.wmi.common
{
    public class WMIConnection
    {
        private bool m_connected;

        public WMIConnection()
            : this(null, @"root\cimv2", null, null)
        {
        }

        public WMIConnection(string hostName, string namespacePath, string userName, string password)
        {
            HostName = hostName;
            NamespacePath = namespacePath;
            UserName = userName;
            Password = password;
        }

        public string HostName { get; set; }
        public string NamespacePath { get; private set; }
        public string UserName { get; set; }
        public string Password { get; set; }

        /// <summary>True when HostName names this machine (or is empty).</summary>
        internal bool IsLocal
        {
            get { return String.IsNullOrEmpty(HostName) || Utility.IsLocalHost(HostName); }
        }

        /// <summary>Throws WMIAccessDenyException when the account may not log on to the host.</summary>
        public void Connect()
        {
            if (!StubAccounts.IsValid(IsLocal ? null : HostName, UserName, Password))
            {
                throw new WMIAccessDenyException(String.Format(
                    "WMI access to {0} ({1}) denied: unknown user name or bad password for {2}.", HostName, NamespacePath, StubAccounts.Describe(UserName)));
            }
            m_connected = true;
        }

        /// <summary>Connects on first use, as the commands do.</summary>
        internal void EnsureConnected()
        {
            if (!m_connected)
            {
                Connect();
            }
        }

        public void Disconnect()
        {
            m_connected = false;
        }
    }
}
