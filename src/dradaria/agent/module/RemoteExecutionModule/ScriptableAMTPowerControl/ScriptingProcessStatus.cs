using System;

namespace dradaria.agent.module.RemoteExecutionModule.ScriptableAMTPowerControl
{
    /// <summary>
    /// State of one script run. The order matters: ScriptingProcess counts Stopped and every
    /// value after it as finished.
    /// </summary>
    public enum ScriptingProcessStatus
    {
        Running,
        Stopped,
        Expired,
        Killed
    }

    /// <summary>
    /// What one script run came to: its state, exit code and how long it ran.
    /// </summary>
    public class ScriptingProcessStatusInfo
    {
        public ScriptingProcessStatusInfo(ScriptingProcessStatus status, int exitCode, TimeSpan duration)
        {
            ScriptingProcessStatus = status;
            ExitCode = exitCode;
            Duration = duration;
        }

        public ScriptingProcessStatus ScriptingProcessStatus { get; private set; }

        public int ExitCode { get; private set; }

        public TimeSpan Duration { get; private set; }
    }
}
