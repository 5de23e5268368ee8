// Stand-in for the Windows network-share (SMB) connection to a target's share. There is no
// remote machine: under MONO_IOMAP=all the share \\host\share is the folder /host/share here, so
// Connect only checks the user and password against the StubAccounts setting (see StubAccounts)
// and sends nothing over the network.
using System;
using dradaria.agent.framework.exception;

namespace dradaria.agent.framework.util
{
    public class WNetConnection
    {
        private static readonly AgentLog Logger = new AgentLog(log4net.LogManager.GetLogger(typeof(WNetConnection)));

        private readonly string m_userName;
        private readonly string m_password;
        private readonly string m_remoteName;
        private bool m_connected;

        /// <param name="uncPath">The share or a folder in it, e.g. \\host\C$\Temp.</param>
        public WNetConnection(string userName, string password, string uncPath)
        {
            m_userName = userName;
            m_password = password;
            m_remoteName = uncPath;
        }

        /// <param name="drive">The share name on host, e.g. C$ or ADMIN$.</param>
        public WNetConnection(string userName, string password, string host, string drive)
            : this(userName, password, @"\\" + host + @"\" + drive)
        {
        }

        public bool Connected
        {
            get { return m_connected; }
        }

        /// <summary>Throws WMIAccessDenyException when the account may not use the share.</summary>
        public void Connect()
        {
            string host = m_remoteName.TrimStart('\\').Split('\\')[0];
            if (!StubAccounts.IsValid(host, m_userName, m_password))
            {
                throw new WMIAccessDenyException(String.Format(
                    "Access to {0} denied: unknown user name or bad password for {1}.", m_remoteName, StubAccounts.Describe(m_userName)));
            }
            m_connected = true;
            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat("Connect: {0} connected as '{1}'.", m_remoteName, m_userName);
            }
        }

        public void Disconnect()
        {
            m_connected = false;
        }
    }
}
