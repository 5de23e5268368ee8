using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using dradaria.agent.framework;
using dradaria.agent.framework.util;
using System.ComponentModel;
using System.Security.Principal;
using System.IO;

namespace dradaria.agent.module.RemoteExecutionModule.ScriptableAMTPowerControl
{
    /// <summary>
    /// Wrapper to manage a process, intended to run a script
    /// </summary>
    internal class ScriptingProcess : IDisposable
    {
        #region Native Methods
        [DllImport("kernel32.dll")]
        private static extern bool TerminateProcess(IntPtr hProcess, int exitCode);

        [DllImport("ntdll.dll")]
        private static extern int NtQueryInformationProcess(IntPtr hProcess, int processInformationClass, ref PROCESS_BASIC_INFORMATION processBasicInformation, uint processInformationLength, out uint returnLength);

        /// <summary>
        /// Field order and sizes must match the native record exactly, because the size passed to
        /// NtQueryInformationProcess is taken from this struct.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct PROCESS_BASIC_INFORMATION
        {
            public int ExitStatus;
            public IntPtr PebBaseAddress;
            public IntPtr AffinityMask;
            public int BasePriority;
            public IntPtr UniqueProcessId;
            public IntPtr InheritedFromUniqueProcessId;
        }
        #endregion

        private Process xProcess;
        /// <summary>
        /// Exit code given to every process in the killed tree.
        /// </summary>
        public const int TERMINATED_EXIT_CODE = 1;
        readonly AgentLog Logger = new AgentLog(log4net.LogManager.GetLogger(typeof(ScriptingProcess)));

        /// <summary>
        /// Constructs a Scripting Process
        /// </summary>
        /// <param name="p">System process</param>
        /// <param name="ScriptPath">path to the script</param>
        public ScriptingProcess(Process p, string ScriptPath)
        {
            xProcess = p;
            scriptPath = ScriptPath;
        }

        private ScriptingProcessStatus lastStatus;
        private string scriptPath;

        /// <summary>
        /// Completed event handler
        /// Completed means that it did not need to be forcibly terminated.
        /// </summary>
        /// <param name="sender">the ScriptingProcess</param>
        /// <param name="e">empty</param>
        public delegate void ProcessCompletedEventHandler(object sender, EventArgs e);
        /// <summary>
        /// This event handles when should be done when a process completes gracefully
        /// </summary>
        public event ProcessCompletedEventHandler ProcessCompleted;

        #region IDisposable Members
        private bool disposed=false;
        public void Dispose() {
            CleanUp( true );
            GC.SuppressFinalize( this );
        }

        ~ScriptingProcess()
        {
            CleanUp( false );
        }

        private void CleanUp( bool disposing )
        {
            // Close runs once only; later calls just keep disposed set. The disposing flag makes
            // no difference here.
            if ( !this.disposed ) {
                xProcess.Close();
                xProcess = null;
            }
            disposed=true;
        }
        #endregion

        /// <summary>
        /// Determines if the process has ended
        /// </summary>
        /// <returns>True if the process has ended; otherwise false</returns>
        public bool IsCompleted()
        {
            // Relies on the enum ordering: Stopped and every value after it count as finished.
            return LastStatus >= ScriptingProcessStatus.Stopped;
        }

        /// <summary>
        /// Gets how long the process ran
        /// </summary>
        /// <returns>a TimeSpan object representing how long the process ran</returns>
        /// <exception cref="Exception">process has not finished</exception>
        public TimeSpan Duration() {
            // Both checks test the same condition; the call is legal only after the process is
            // done.
            if ((LastStatus < ScriptingProcessStatus.Stopped) && !IsCompleted()) {
                throw new Exception(string.Format(NLocalMsg.Get_Exception_String("AG_REMO_AMTSCRIPT_EXC_PWAIT"), xProcess.Id));
            }

            // Duration() makes the span positive regardless of clock order.
            return (xProcess.ExitTime - xProcess.StartTime).Duration();
        }

        /// <summary>
        /// Use this to determine the status of the process. Also sets the exit code.
        /// </summary>
        /// <param name="exitCode">process's exit code</param>
        /// <returns>the status of the process</returns>
        public ScriptingProcessStatus Status(out int exitCode)
        {
            // Sentinel exit code returned while no real exit code exists (still running or
            // expired).
            int exitCodePlaceHolder = -999999;
            try
            {
                if (xProcess.HasExited)
                {
                    exitCode = xProcess.ExitCode;
                    return ScriptingProcessStatus.Stopped;
                }
                else
                {
                    exitCode = exitCodePlaceHolder;
                    return ScriptingProcessStatus.Running;
                }
            }
            catch (ArgumentException ex)
            {
                if (Logger.IsDebugEnabled)
                    Logger.Debug("Process was closed: " + xProcess.Id + " - " + ex.Message);
                
                exitCode = exitCodePlaceHolder;
                LastStatus = ScriptingProcessStatus.Expired;
                return ScriptingProcessStatus.Expired;
            }
        }

        /// <summary>
        /// Gets or sets the status of the process. Upon being set to Stopped or Killed, it raises the ProcessCompleted event.
        /// IMPORTANT: Do not manually set to a status greater than StartFailed UNLESS you want to force the ProcessCompleted Event to be raised.
        /// You can set the status to Killed and then return true during an attempt to kill the process (such as in the Terminate method) to cause the event to 
        /// raise, and then set status to Stopped in the OnProcessCompleted method.
        /// </summary>
        public ScriptingProcessStatus LastStatus
        {
            get
            {
                return lastStatus;
            }
            set
            {
                lastStatus = value;
                // Any status at or above Stopped raises ProcessCompleted; this throws if no
                // handler is attached, so subscribe before Run, since failed starts also set
                // Expired here.
                if (LastStatus >= ScriptingProcessStatus.Stopped)
                    ProcessCompleted(this, new EventArgs());                
            }
        }

        /// <summary>
        /// Executes the script.
        /// </summary>
        /// <returns>returns whether the start was successful (true) or not (false)</returns>
        public bool Run()
        {
            if (Logger.IsDebugEnabled)
                Logger.Debug(".Run() entered");

            xProcess.StartInfo.UseShellExecute = false;
            xProcess.StartInfo.CreateNoWindow = true;

            try
            {
                // The script's own folder becomes the working directory so relative paths inside
                // the script resolve next to it.
                string scriptPathWorkingDirectory = Path.GetDirectoryName(scriptPath);
                xProcess.StartInfo.WorkingDirectory = scriptPathWorkingDirectory;
                if (Logger.IsDebugEnabled)
                    Logger.Debug(".Run() - working directory is " + xProcess.StartInfo.WorkingDirectory);
            }
            catch (ArgumentException e)
            {
                if (Logger.IsErrorEnabled)
                    Logger.Error("There was an error in getting the script path directory; the given path is invalid. - " + e.Message);
                LastStatus = ScriptingProcessStatus.Expired;
                return false;
            }
            catch (PathTooLongException pte)
            {
                if (Logger.IsErrorEnabled)
                    Logger.Error("There was an error in getting the script path directory; the given path is too long. - " + pte.Message);
                LastStatus = ScriptingProcessStatus.Expired;
                return false;
            }

            try
            {
                // Raising events is enabled before Start, so even an immediate exit is reported
                // through Exited.
                xProcess.EnableRaisingEvents = true;
                xProcess.Exited += xProcess_Exited;               
                xProcess.Start();
                if (Logger.IsDebugEnabled)
                    Logger.Debug("Run() - xProcess started");
            }
            catch (Win32Exception w)
            {
                if (Logger.IsErrorEnabled)
                    Logger.Error("There was an error in opening the associated file. - " + w.Message);
                LastStatus = ScriptingProcessStatus.Expired;
                return false;
            }
            catch (ObjectDisposedException o)
            {
                if (Logger.IsDebugEnabled)
                    Logger.Debug("The process object has already been disposed. - " + o.Message);
                LastStatus = ScriptingProcessStatus.Expired;
                return false;
            }
            catch (InvalidOperationException ioe)
            {
                if (Logger.IsDebugEnabled)
                    Logger.Debug("Invalid Configuration, this process cannot start. - " + ioe.Message);
                LastStatus = ScriptingProcessStatus.Expired;
                return false;
            }         

            return true;
        }
        void xProcess_Exited(object sender, EventArgs e)
        {
            if (Logger.IsDebugEnabled)
                Logger.Debug(".xProcess_Exitied() entered");

            Process asyncProcess = sender as Process;
            if (asyncProcess != null)
            {
                // Exited may arrive for a process object whose state is not final; status changes
                // only when HasExited confirms it.
                if (asyncProcess.HasExited)
                {
                    LastStatus = ScriptingProcessStatus.Stopped;
                    // Unsubscribed after the first exit so the completion is raised at most once
                    // from this path.
                    xProcess.Exited -= xProcess_Exited;

                    if (Logger.IsDebugEnabled)
                        Logger.DebugFormat("Exit time: {0}, Exit code: {1}", asyncProcess.ExitTime, asyncProcess.ExitCode);
                }
            }
        }

        /// <summary>
        /// Forcibly terminates this process and it's children.
        /// </summary>
        public void Terminate()
        {
            // The Exited handler is detached first so the kill below does not also raise Stopped;
            // the caller sees a single Killed completion.
            xProcess.Exited -= xProcess_Exited;

            TerminateProcessTree(xProcess.Handle, (uint)xProcess.Id, TERMINATED_EXIT_CODE);
            // Setting Killed (above Stopped) raises ProcessCompleted, as the LastStatus remarks
            // describe.
            LastStatus = ScriptingProcessStatus.Killed;
        }

        private void TerminateProcessTree(IntPtr hProcess, uint processID, int exitCode)
        {
            Process[] allProcesses = Process.GetProcesses();

            foreach (Process p in allProcesses)
            {
                PROCESS_BASIC_INFORMATION pbi = new PROCESS_BASIC_INFORMATION();
                try
                {
                    uint bytesWritten;
                    // Information class 0 asks for the basic-information layout below; only
                    // InheritedFromUniqueProcessId (the parent id) is compared, so every process
                    // whose parent is the target is a child to terminate.
                    NtQueryInformationProcess(p.Handle, 0, ref pbi, (uint)Marshal.SizeOf(pbi), out bytesWritten);
                    if ((uint)pbi.InheritedFromUniqueProcessId.ToInt64() == processID)
                    {
                        // Children are ended depth-first, before their parent, so the whole tree
                        // under the script is reached while each parent id still links it to the
                        // tree.
                        TerminateProcessTree(p.Handle, (uint)pbi.UniqueProcessId.ToInt64(), exitCode);
                    }
                }
                catch (Exception) { }
                finally { p.Dispose(); }
            }

            // The target process itself is terminated last, after all of its descendants.
            TerminateProcess(hProcess, exitCode); 
        }
    }
}
