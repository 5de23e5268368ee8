// Stand-in for a Windows logon with impersonation of the logged-on user: there is no Windows
// account database here, so the logon succeeds when the account is in the StubAccounts setting
// (or is the agent's own account, see StubAccounts); the thread's identity is not changed.
using System;

namespace dradaria.agent.framework.util
{
    public class Impersonator : IDisposable
    {
        private bool m_loggedOn;

        public Impersonator(string domain, string userName, string password)
        {
            string account = String.IsNullOrEmpty(domain) ? userName : domain + @"\" + userName;
            m_loggedOn = !String.IsNullOrEmpty(userName) && StubAccounts.IsValid(null, account, password);
        }

        public bool IsValidUser()
        {
            return m_loggedOn;
        }

        /// <summary>Ends the logon.</summary>
        public void Dispose()
        {
            m_loggedOn = false;
        }
    }
}
