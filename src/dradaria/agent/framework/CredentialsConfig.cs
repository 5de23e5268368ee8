namespace dradaria.agent.framework
{
    /// <summary>
    /// The credentials the agent uses: its own account on managed machines and the Intel AMT account.
    /// </summary>
    public class CredentialsConfig
    {
        private static readonly CredentialsConfig instance = new CredentialsConfig();

        public static CredentialsConfig Instance
        {
            get { return instance; }
        }

        public string AgentUserName
        {
            get { return ConfigValues.Get("AgentUserName", ""); }
        }

        public string AgentPassword
        {
            get { return ConfigValues.Get("AgentPassword", ""); }
        }

        public string AMTUserName
        {
            get { return ConfigValues.Get("AMTUserName", ""); }
        }

        public string AMTPassword
        {
            get { return ConfigValues.Get("AMTPassword", ""); }
        }
    }
}
