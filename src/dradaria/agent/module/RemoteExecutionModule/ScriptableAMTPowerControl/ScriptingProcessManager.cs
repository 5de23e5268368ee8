using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using dradaria.agent.framework;

namespace dradaria.agent.module.RemoteExecutionModule.ScriptableAMTPowerControl
{
    /// <summary>
    /// Runs one script once per target, with the target address and the task's command line as
    /// its arguments. All runs start together; those still running when the timeout ends are
    /// terminated.
    /// </summary>
    public class ScriptingProcessManager
    {
        [DllImport("libc", SetLastError = true)]
        private static extern int chmod(string path, uint mode);

        private readonly AgentLog Logger = new AgentLog(log4net.LogManager.GetLogger(typeof(ScriptingProcessManager)));
        private readonly int maxProcesses;
        private readonly string scriptPath;
        private readonly string scriptArgs;
        private readonly int timeout_s;
        private readonly int responseInterval;
        private readonly Dictionary<string, ScriptingProcess> scripts = new Dictionary<string, ScriptingProcess>();
        private readonly Dictionary<string, Process> processes = new Dictionary<string, Process>();

        /// <param name="responseInterval">minutes between progress lines in the log</param>
        public ScriptingProcessManager(int maxProcesses, string scriptPath, string scriptArgs, int timeout_s, int responseInterval)
        {
            this.maxProcesses = maxProcesses;
            this.scriptPath = scriptPath;
            this.scriptArgs = scriptArgs;
            this.timeout_s = timeout_s;
            this.responseInterval = responseInterval;
        }

        /// <summary>
        /// Prepares the run for one target; false when the target is already added or the
        /// manager is full.
        /// </summary>
        public bool Add(string targetAddress)
        {
            if (scripts.Count >= maxProcesses || scripts.ContainsKey(targetAddress))
            {
                return false;
            }
            Process p = new Process();
            p.StartInfo.FileName = scriptPath;
            p.StartInfo.Arguments = targetAddress + (String.IsNullOrEmpty(scriptArgs) ? "" : " " + scriptArgs);
            ScriptingProcess script = new ScriptingProcess(p, scriptPath);
            // ScriptingProcess raises this on every finishing state; it needs a handler before Run.
            script.ProcessCompleted += delegate
            {
                if (Logger.IsDebugEnabled)
                    Logger.DebugFormat("Script for {0} is {1}", targetAddress, script.LastStatus);
            };
            scripts.Add(targetAddress, script);
            processes.Add(targetAddress, p);
            return true;
        }

        /// <summary>
        /// Starts every run and returns when all have finished or the timeout has ended.
        /// </summary>
        public void RunAllProcesses()
        {
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                // The script is started as the program itself; a copy from the cache has no execute bit.
                chmod(scriptPath, Convert.ToUInt32("755", 8));
            }
            foreach (ScriptingProcess script in scripts.Values)
            {
                script.Run();
            }

            DateTime deadline = DateTime.Now.AddSeconds(timeout_s);
            DateTime nextReport = DateTime.Now.AddMinutes(responseInterval);
            while (!IsCompleted() && DateTime.Now < deadline)
            {
                Thread.Sleep(250);
                if (DateTime.Now >= nextReport && Logger.IsInfoEnabled)
                {
                    Logger.InfoFormat("Scripts still running after {0} minutes: {1}", responseInterval, RunningTargets());
                    nextReport = nextReport.AddMinutes(responseInterval);
                }
            }

            foreach (string targetAddress in scripts.Keys)
            {
                if (!IsCompleted(scripts[targetAddress]))
                {
                    Terminate(targetAddress);
                }
            }
        }

        public bool IsCompleted()
        {
            foreach (ScriptingProcess script in scripts.Values)
            {
                if (!IsCompleted(script))
                {
                    return false;
                }
            }
            return true;
        }

        public ScriptingProcessStatusInfo GetProcessStatus(string targetAddress)
        {
            ScriptingProcess script;
            int exitCode = ScriptingProcess.TERMINATED_EXIT_CODE;
            // A target whose run never started counts as expired.
            if (!scripts.TryGetValue(targetAddress, out script) || !IsCompleted(script))
            {
                return new ScriptingProcessStatusInfo(ScriptingProcessStatus.Expired, exitCode, TimeSpan.Zero);
            }
            if (script.LastStatus == ScriptingProcessStatus.Stopped)
            {
                script.Status(out exitCode);
            }
            TimeSpan duration = TimeSpan.Zero;
            try
            {
                duration = script.Duration();
            }
            catch (Exception)
            {
                // A run that failed to start has no start or exit time.
            }
            return new ScriptingProcessStatusInfo(script.LastStatus, exitCode, duration);
        }

        public void Clear()
        {
            foreach (ScriptingProcess script in scripts.Values)
            {
                script.Dispose();
            }
            scripts.Clear();
            processes.Clear();
        }

        /// <summary>
        /// Finished by state, or by polling: the Exited event may not have arrived yet.
        /// </summary>
        private static bool IsCompleted(ScriptingProcess script)
        {
            if (script.IsCompleted())
            {
                return true;
            }
            int exitCode;
            try
            {
                if (script.Status(out exitCode) == ScriptingProcessStatus.Stopped)
                {
                    script.LastStatus = ScriptingProcessStatus.Stopped;
                }
            }
            catch (InvalidOperationException)
            {
                // not started yet
            }
            return script.IsCompleted();
        }

        private void Terminate(string targetAddress)
        {
            if (Logger.IsWarnEnabled)
                Logger.WarnFormat("Script for {0} ran past {1} seconds; terminating it", targetAddress, timeout_s);
            try
            {
                scripts[targetAddress].Terminate();
            }
            catch (Exception e)
            {
                // ScriptingProcess ends the tree through kernel32/ntdll, which are not there off
                // Windows; the script process itself is ended instead.
                if (Logger.IsWarnEnabled)
                    Logger.Warn("Cannot terminate the process tree; killing the script process", e);
                Process p = processes[targetAddress];
                try
                {
                    p.Kill();
                    p.WaitForExit(5000);
                }
                catch (InvalidOperationException)
                {
                    // it ended meanwhile
                }
                scripts[targetAddress].LastStatus = ScriptingProcessStatus.Killed;
            }
        }

        private string RunningTargets()
        {
            List<string> running = new List<string>();
            foreach (string targetAddress in scripts.Keys)
            {
                if (!IsCompleted(scripts[targetAddress]))
                {
                    running.Add(targetAddress);
                }
            }
            return String.Join(", ", running.ToArray());
        }
    }
}
