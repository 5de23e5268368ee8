/*
 * Exposes the appliance settings through one shared instance. Each property reads the
 * configuration again on every access and parses it, falling back to a default when needed. The
 * nested enum lists the deployment kinds that DeployType can return.
 */
using System;

namespace dradaria.agent.framework
{
    /// <summary>
    /// The appliance (agent) settings.
    /// </summary>
    public class ApplianceConfig
    {
        public enum AgentDeployType
        {
            Agent,
            Solute,
            WinAgent,
            RMM_LITE,
            STANDALONE,
            STANDALONEAGENT
        }

        private static readonly ApplianceConfig instance = new ApplianceConfig();

        public static ApplianceConfig Instance
        {
            get { return instance; }
        }

        public AgentDeployType DeployType
        {
            // Parsing ignores case, so "winagent" gives WinAgent. An unknown name makes Enum.Parse
            // throw ArgumentException instead of falling back to Agent.
            get { return (AgentDeployType)Enum.Parse(typeof(AgentDeployType), ConfigValues.Get("DeployType", "Agent"), true); }
        }

        /// <summary>Minutes between two in-progress reports of a long task.</summary>
        public int FileTransferResponseInterval
        {
            // A missing or non-numeric value gives 5 minutes.
            get { return ConfigValues.GetInt("FileTransferResponseInterval", 5); }
        }

        public bool IsUsingPsexec
        {
            get { return ConfigValues.GetBool("IsUsingPsexec", false); }
        }

        public string PsexecDownloadURL
        {
            get { return ConfigValues.Get("PsexecDownloadURL", ""); }
        }

        public string PsexecFileDigest
        {
            get { return ConfigValues.Get("PsexecFileDigest", ""); }
        }

        public string PsexecFileName
        {
            get { return ConfigValues.Get("PsexecFileName", "psexec.exe"); }
        }

        public long PsexecFileSize
        {
            // The value is read as an int and then widened to long. A number too large for int
            // fails to parse and yields the default of 0.
            get { return ConfigValues.GetInt("PsexecFileSize", 0); }
        }

        public int SOLIDERMaxThreads
        {
            get { return ConfigValues.GetInt("SOLIDERMaxThreads", 10); }
        }

        public string TunnelStunEndpoint
        {
            get { return ConfigValues.Get("TunnelStunEndpoint", ""); }
        }

        public string TunnelURL
        {
            get { return ConfigValues.Get("TunnelURL", ""); }
        }

        public bool UseNewVNC
        {
            // Defaults to true, so only an explicit "false", in any case, turns it off. An
            // unparsable value leaves it on.
            get { return ConfigValues.GetBool("UseNewVNC", true); }
        }
    }
}
