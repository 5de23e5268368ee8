using System;
using System.IO;
using System.Text;
using dradaria.agent.framework;

namespace dradaria.agent.module.RemoteExecutionModule.ScriptableAMTPowerControl
{
    /// <summary>
    /// The task's copy of a power-control script. ReplaceMacros fills in what the script cannot
    /// know itself: %AMTUSER% and %AMTPASSWORD% (the agent's Intel AMT account) and %TIMEOUT%
    /// (the task's timeout in seconds). The original is kept beside the copy as name.bak.
    /// </summary>
    public class AMTPowerControlScript
    {
        public enum ScriptFileErrorType
        {
            OK,
            FileNotFound,
            EmptyFile,
            AccessError
        }

        // One char per byte, so the script's own encoding and line ends are written back unchanged.
        private static readonly Encoding BYTES = Encoding.GetEncoding(28591);
        private readonly string scriptPath;
        private readonly int timeout_s;

        public AMTPowerControlScript(string scriptPath, int timeout_s)
        {
            this.scriptPath = scriptPath;
            this.timeout_s = timeout_s;
        }

        public ScriptFileErrorType ReplaceMacros()
        {
            if (!File.Exists(scriptPath))
            {
                return ScriptFileErrorType.FileNotFound;
            }
            try
            {
                string text = File.ReadAllText(scriptPath, BYTES);
                if (text.Trim().Length == 0)
                {
                    return ScriptFileErrorType.EmptyFile;
                }
                File.Copy(scriptPath, scriptPath + ".bak", true);
                string filled = text.Replace("%AMTUSER%", CredentialsConfig.Instance.AMTUserName)
                                    .Replace("%AMTPASSWORD%", CredentialsConfig.Instance.AMTPassword)
                                    .Replace("%TIMEOUT%", timeout_s.ToString());
                if (filled != text)
                {
                    File.WriteAllText(scriptPath, filled, BYTES);
                }
                return ScriptFileErrorType.OK;
            }
            catch (IOException)
            {
                return ScriptFileErrorType.AccessError;
            }
            catch (UnauthorizedAccessException)
            {
                return ScriptFileErrorType.AccessError;
            }
        }
    }
}
