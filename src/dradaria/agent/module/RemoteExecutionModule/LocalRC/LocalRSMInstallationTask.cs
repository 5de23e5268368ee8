/*
 * Runs a Remote Support Manager installer or uninstaller as a local task in three steps.
 * ParseParameter validates the timeout and file list and fixes the target address. DoBeforeLaunch
 * places the files in the agent cache, either from a network share or by download from the server
 * path. Launch then runs the first file from that cache and waits for it with a bounded timeout.
 * It records exactly one activity result for the target, whether the process succeeds, fails,
 * times out or cannot start.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using dradaria.agent.framework;
using dradaria.agent.framework.exception;
using dradaria.agent.framework.util;

namespace dradaria.agent.module.RemoteExecutionModule.LocalRC
{
    /// <summary>
    /// Installs (InstScriptLogic) or removes (UnInstScriptLogic) Remote Support Manager on this
    /// agent: the task's files are fetched into the agent cache and the first one, the installer or
    /// uninstaller, runs there with the task's command line. Exit code 0 is reported as status 0,
    /// which RemoteExecution replaces by the installed version after an installation.
    /// </summary>
    class LocalRSMInstallationTask : LocalRCTask
    {
        private const string TASK_INSTALL = "InstScriptLogic";
        /// <summary>
        /// Applies when the task gives no timeout; 1800 s is 30 minutes.
        /// </summary>
        private const int DEFAULT_TIMEOUT = 1800; // seconds

        private string m_rcTask;
        private string m_downloadURI;
        private string m_commandLine;
        private int m_timeout;
        private string m_targetIP;

        protected override void ParseParameter(Hashtable taskParameter)
        {
            base.ParseParameter(taskParameter);

            // Only the exact value TASK_INSTALL counts as installation; any other value, including
            // none, is reported as removal.
            ParseParameter(taskParameter, "RemoteControlTask", ref m_rcTask);
            // With a network share the files are copied from the share, so no download location is
            // needed.
            if (!m_useNetworkShare)
            {
                ParseParameter(taskParameter, KEY_SERVERPATH, ref m_downloadURI);
            }
            ParseParameter(taskParameter, KEY_COMMANDLINE, ref m_commandLine, "");
            ParseParameter(taskParameter, KEY_TIMEOUT, ref m_timeout, DEFAULT_TIMEOUT);
            // Rejects zero, negative values and values above MAX_TIMEOUT before Launch multiplies
            // the value by 1000.
            if (m_timeout <= 0 || m_timeout > MAX_TIMEOUT)
            {
                throw new InvalidParameterException(NLocalMsg.Get_Exception_String("AG_ERR_INV_017", 2) + ": " + m_timeout);
            }

            // A missing file list counts as zero files and is rejected the same way as an empty
            // one.
            int fileCount = files == null ? 0 : files.Count;
            if (fileCount == 0 || fileCount > MAX_FILECOUNT)
            {
                throw new InvalidParameterException(NLocalMsg.Get_Exception_String("AG_ERR_INV_018", 2) + fileCount);
            }

            // The product is installed on this machine; the result is reported for the task's target.
            m_targetIP = m_targetIPs != null ? m_targetIPs[0] : "127.0.0.1";
        }

        protected override void DoBeforeLaunch()
        {
            if (m_useNetworkShare)
            {
                CopyFilesFromNetworkShareToCache();
                return;
            }

            foreach (ExeFile file in files)
            {
                // Passes each file's digest along with its name, so every file listed in the task
                // is fetched before Launch runs.
                DownloadFile(m_downloadURI, file.Name, file.Digest);
            }
        }

        protected override void Launch()
        {
            string action = m_rcTask == TASK_INSTALL ? "installation" : "removal";
            try
            {
                // The cache is a sibling of the program folder: for a base of "C:\Agent\bin\" it
                // is the AgentCacheDirectory under "C:\Agent".
                string cacheDir = Path.Combine(new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.FullName, Keys.AgentCacheDirectory);
                // Only the first file is executed; any further files only sit beside it in the
                // cache.
                ProcessStartInfo psi = new ProcessStartInfo(Path.Combine(cacheDir, ((ExeFile)files[0]).Name), m_commandLine);
                // Starting the file directly instead of through the shell is what makes
                // CreateNoWindow take effect.
                psi.UseShellExecute = false;
                psi.CreateNoWindow = true;
                psi.WorkingDirectory = cacheDir;

                if (Logger.IsInfoEnabled)
                {
                    Logger.InfoFormat("Running Remote Support Manager {0}: {1} {2}", action, psi.FileName, psi.Arguments);
                }

                using (Process process = Process.Start(psi))
                {
                    // For example, the default timeout of 1800 s waits 1,800,000 ms.
                    if (!process.WaitForExit(m_timeout * 1000))
                    {
                        // The process is killed so that a hung installer does not outlive the
                        // task, and the outcome is recorded as a failure.
                        process.Kill();
                        CreateActivityResultData(m_targetIP, (uint)RC_TASK_FAILURE, String.Format("Remote Support Manager {0} did not finish within {1} s.", action, m_timeout));
                    }
                    else if (process.ExitCode == 0)
                    {
                        CreateActivityResultData(m_targetIP, (uint)RC_TASK_SUCCESS, "Remote Support Manager " + action + " completed.");
                    }
                    else
                    {
                        CreateActivityResultData(m_targetIP, (uint)RC_TASK_FAILURE, String.Format("Remote Support Manager {0} failed with exit code {1}.", action, process.ExitCode));
                    }
                }
            }
            catch (Exception e)
            {
                // Catches any failure, such as a missing file or a refused start, and turns it
                // into a failure result, so Launch itself does not throw.
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error("Exception caught in Launch(): ", e);
                }
                CreateActivityResultData(m_targetIP, (uint)RC_TASK_FAILURE, e.Message);
            }
        }
    }
}
