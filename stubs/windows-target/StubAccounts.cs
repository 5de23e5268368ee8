// Stand-in for the Windows account check of a target machine (local accounts and domain logons):
// the accounts it accepts are listed in the setting "StubAccounts" as
// "user:password;DOMAIN\user:password". Nothing is asked of any other machine.
using System;

namespace dradaria.agent.framework.util
{
    internal static class StubAccounts
    {
        /// <summary>
        /// True when the account may log on to host (null: this machine). An empty user name
        /// means the agent's own logon (CredentialsConfig), which this machine always accepts.
        /// </summary>
        public static bool IsValid(string host, string user, string password)
        {
            CredentialsConfig agent = CredentialsConfig.Instance;
            if (String.IsNullOrEmpty(user))
            {
                user = agent.AgentUserName;
                password = agent.AgentPassword;
            }
            user = Normalize(user);
            password = password ?? "";

            if ((String.IsNullOrEmpty(host) || Utility.IsLocalHost(host)) &&
                String.Equals(user, Normalize(agent.AgentUserName), StringComparison.OrdinalIgnoreCase) &&
                password == agent.AgentPassword)
            {
                return true;
            }

            foreach (string entry in ConfigValues.Get("StubAccounts", "").Split(';'))
            {
                int colon = entry.IndexOf(':');
                if (colon > 0 &&
                    String.Equals(Normalize(entry.Substring(0, colon)), user, StringComparison.OrdinalIgnoreCase) &&
                    entry.Substring(colon + 1) == password)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>The account as error messages name it.</summary>
        public static string Describe(string user)
        {
            return String.IsNullOrEmpty(user) ? "the agent's own account" : "user '" + user + "'";
        }

        // ".\user" names a local account, as "user" does.
        private static string Normalize(string user)
        {
            user = user.Trim();
            return user.StartsWith(@".\") ? user.Substring(2) : user;
        }
    }
}
