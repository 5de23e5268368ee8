/*
 * Copies a task's files from the agent's local cache into a directory on each target device, one
 * target at a time, and reports a result per target back to the server. Execute parses the
 * parameters; DoBeforeLaunch fills the cache from a download or a network share and counts the
 * cached copies. Launch then runs TransferFile on a worker thread for each target and waits for it
 * within a timeout, and DoAfterLaunch releases the cache. While Launch runs, one timer
 * periodically drains activityResultList into a progress report, and another aborts the current
 * worker when the agent enters its special status. Worker threads and callbacks share
 * activityResultList under lockActivityResultList; lockProgressTimer orders the completion flag
 * against reporting.
 */
#region

using System;
using System.Collections;
using System.Threading;
using System.Timers;
using System.IO;

using dradaria.agent.framework.exception;
using dradaria.agent.framework.util;
using dradaria.agent.framework.serverproxy;
using dradaria.agent.framework;
using dradaria.agent.framework.rpc;

#endregion

namespace dradaria.agent.module.RemoteExecutionModule
{
    /// <summary>
    /// Implement the logic of copy file in Target Device using remote execution feature.
    /// </summary>
    public class FileTransferTask : RemoteExecutionBase
    {
        /// <summary>
        /// Starts true; only a parameter value equal to "False", ignoring case, turns it off, so a
        /// missing or unrecognised value keeps overwriting.
        /// </summary>
        private bool m_bOverwrite = true;

        const string DOUBLE_QUOTE = "\"";
        const string SPACE = " ";
        const string DOUBLE_QUOTE_ESCAPE = "\\\"";
        const string CMD_MAKEDIRECTORY = "cmd /c mkdir ";

        /// <summary>
        /// Parameter key for the per-target timeout; Launch treats the value as seconds.
        /// </summary>
        protected const string KEY_FILETRANSFER_TIMEOUT = "RemoteExecutionTimeout";
        protected const string KEY_READONLY = "FileReadOnly";

        private string m_downloadURI;
        /// <summary>
        /// Per-target time limit in seconds; for example 600 gives each target ten minutes before
        /// its worker is aborted.
        /// </summary>
        private int m_timeout;
        /// <summary>
        /// Progress report period in minutes; Launch converts it to milliseconds for progressTimer.
        /// </summary>
        private int m_responseInterval;
        private bool m_readonly;   //only valid for copy task
        /// <summary>
        /// Set by Launch once every target has been handled; read by both timer callbacks to decide
        /// whether to report completion or to re-arm.
        /// </summary>
        private bool m_jobCompleted = false;
        /// <summary>
        /// Worker for the target being copied; Launch sets and clears it, and
        /// CheckAgentStatusTimerCallback reads it to abort the copy.
        /// </summary>
        private Thread fileTransferThread = null;

        /// <summary>
        /// The target's URI, which TransferFile uses as the key for its results; Launch sets it
        /// before starting each worker and waits for that worker, so it names the target being
        /// copied.
        /// </summary>
        private string m_currentTargetIP = "";
        /// <summary>
        /// Guards m_jobCompleted and the enabling of both timers against a progress report that is
        /// still being built.
        /// </summary>
        private object lockProgressTimer = new Object();
        /// <summary>
        /// Guards activityResultList, which workers, Launch and ProgressTimerCallback all change or
        /// drain.
        /// </summary>
        private object lockActivityResultList = new Object();
        private System.Timers.Timer progressTimer;
        System.Timers.Timer                 checkAgentStatusTimer;
        /// <summary>
        /// Taken once in Execute; every final result reports this as its start time, not the time
        /// that target's copy began.
        /// </summary>
        private DateTime fileTransferTaskStartTime;

        #region ParseParameter
        /// <summary>
        /// This operation is used to check the content of Remote Deplay Task inputs 
        /// </summary>
        /// <param name="taskParameter">The content of a Remote Task to be deployed</param>
        protected override void ParseParameter(Hashtable taskParameter) 
        {
            base.ParseParameter(taskParameter);

            ParseParameter(taskParameter, KEY_SERVERPATH, ref m_downloadURI);

            // Reset first so that, if the parse leaves the value untouched because the key is
            // absent, the range check below rejects it.
            m_timeout = 0;
            ParseParameter(taskParameter, KEY_FILETRANSFER_TIMEOUT, ref m_timeout);
            if (m_timeout <= 0 || m_timeout > MAX_TIMEOUT)
                throw new InvalidParameterException(
                    NLocalMsg.Get_Exception_String("AG_ERR_INV_017", 2) + ":" + m_timeout);

            string strOverwrite = null;
            string strReadonly = null;
            ParseParameter(taskParameter, KEY_OVERWRITE, ref strOverwrite);
            ParseParameter(taskParameter, KEY_READONLY, ref strReadonly);
            // string.Compare with a null value returns a non-zero result, so an absent key leaves
            // the default in place; "false" or "FALSE" would disable overwriting.
            if (string.Compare(strOverwrite, "False", true) == 0)
                m_bOverwrite = false;
            if (string.Compare(strReadonly, "True", true) == 0)
                m_readonly = true;

            ParseParameter(taskParameter, KEY_SCHEDULETYPE, ref m_scheduleType);

            // Read from the agent configuration, not from the task parameters.
            m_responseInterval = ApplianceConfig.Instance.FileTransferResponseInterval;
        }
        #endregion

        #region DoBeforeLaunch
        protected override void DoBeforeLaunch()
        {
            base.DoBeforeLaunch();

            // Holding the counter's lock across the downloads keeps the count changes consistent
            // with CleanUpDownloadedFiles, which takes the same lock.
            lock (downloadedFileCounter)
            {
                for (int i = 0; i < files.Count; i++)
                {
                    ExeFile file = (ExeFile) files[i];

                    // The network-share branch fills the cache without naming the file, so it runs
                    // once per entry in files.
                    if (m_useNetworkShare)
                    {
                        try
                        {
                            CopyFilesFromNetworkShareToCache();
                        }
                        catch (Exception ce)
                        {
                            // Each target gets a failed result before the rethrow, so the server
                            // sees why no copy was attempted; Execute catches the exception, so
                            // Launch is skipped but DoAfterLaunch still runs.
                            foreach (string ip in m_targetIPs)
                            {
                                CreateActivityResultDataLocal(ip, RemoteExecutionTaskKeys.T_ACTIVITY_FAILED,
                                                              m_taskNetworkShareDomainAndUser, NLocalMsg.Get_MultilineException_String(ce.Message));

                            }
                            throw ce;
                        }
                    }
                    else
                    {
                        try
                        {
                            // The file's digest is passed with the name so the download can be
                            // checked against it.
                            DownloadFile(m_downloadURI, file.Name, file.Digest);
                        }
                        catch (Exception dfex)
                        {
                            foreach (RemoteExecutionTarget target in m_TargetList)
                            {
                                CreateActivityResultDataLocal(target.IP, RemoteExecutionTaskKeys.T_ACTIVITY_FAILED,
                                                              target.TaskDomainAndUserName,
                                                              NLocalMsg.Get_MultilineException_String(dfex.Message));
                            }
                            throw dfex;
                        }
                    }

                    //Increment the count by one.
                    if (downloadedFileCounter.ContainsKey(file.Name))
                        downloadedFileCounter[file.Name] = (int) downloadedFileCounter[file.Name] + 1;
                    else
                        downloadedFileCounter.Add(file.Name, 1);
                }
            }
        }
        #endregion

       #region TransferFile
        private void TransferFile(object param)
        {
             RemoteExecutionTarget target = (RemoteExecutionTarget) param;

            // The local host is copied to with plain file calls, and any other target goes through
            // an authenticated network connection.
            bool isLocal = Utility.IsLocalHost(m_currentTargetIP);
            if (!isLocal)
            {
                WNetConnection conn = null;
                try
                {
                    // Without a task account the connection is opened with a null password.
                    if (target.TaskAccount != null)
                    {
                        conn = new WNetConnection(target.TaskDomainAndUserName, target.TaskAccount.Password, target.URI,
                                                  target.Drive);
                    }
                    else
                    {
                        conn = new WNetConnection(target.TaskDomainAndUserName, null, target.URI, target.Drive);
                    }

                    conn.Connect();

                    //check whether destination drive and directory exist.
                    target.CheckTargetDirectoryExists(conn);

                    // The cache sits under the parent of the application's base directory; for a
                    // base of C:\Agent\bin\ the source root becomes C:\Agent.
                    DirectoryInfo curPath =
                        new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                    DirectoryInfo parentPath = curPath.Parent;
                    string strCurPath = parentPath.FullName;

                    SendDistributionFiles(isLocal, conn, strCurPath, target);

                    // The in-progress entry is swapped for the final one under one lock, so a
                    // progress report never sees both or neither.
                    lock (lockActivityResultList)
                    {
                        RemoveInProgressState(m_currentTargetIP);
                        // Both branches report success; the flag only selects which message goes
                        // with it.
                        if (target.providedCredsFailed)
                        {
                            CreateActivityResultDataLocal(m_currentTargetIP, RemoteExecutionTaskKeys.T_ACTIVITY_SUCCESS,
                                                          target.TaskDomainAndUserName,
                                                          NLocalMsg.Get_Exception_String(
                                                              "AG_ERR_REMO_048"));
                        }
                        else
                        {
                            CreateActivityResultDataLocal(m_currentTargetIP, RemoteExecutionTaskKeys.T_ACTIVITY_SUCCESS,
                                                          target.TaskDomainAndUserName,
                                                          NLocalMsg.Get_Exception_String("AG_ERR_REMO_035"));
                        }
                    }
                }
                catch (WMIAccessDenyException wade)
                {
                    lock (lockActivityResultList)
                    {
                        RemoveInProgressState(m_currentTargetIP);
                        // With no username or password supplied, a fixed localized message
                        // replaces the exception text.
                        if (string.IsNullOrEmpty(m_userName) || string.IsNullOrEmpty(m_password))
                        {
                            CreateActivityResultDataLocal(m_currentTargetIP, RemoteExecutionTaskKeys.T_ACTIVITY_FAILED,
                                                          target.TaskDomainAndUserName,
                                                          NLocalMsg.Get_Exception_String("AG_ERR_REMO_004"));
                        }
                        else
                        {
                            CreateActivityResultDataLocal(m_currentTargetIP, RemoteExecutionTaskKeys.T_ACTIVITY_FAILED,
                                                          target.TaskDomainAndUserName, wade.Message);
                        }
                    }
                }
                catch (WMIUnreachableException wue)
                {
                    lock (lockActivityResultList)
                    {
                        RemoveInProgressState(m_currentTargetIP);
                        if (string.IsNullOrEmpty(m_userName) || string.IsNullOrEmpty(m_password))
                        {
                            CreateActivityResultDataLocal(m_currentTargetIP, RemoteExecutionTaskKeys.T_ACTIVITY_FAILED,
                                                          target.TaskDomainAndUserName,
                                                          NLocalMsg.Get_Exception_String("AG_ERR_REMO_004"));
                        }
                        else
                        {
                            CreateActivityResultDataLocal(m_currentTargetIP, RemoteExecutionTaskKeys.T_ACTIVITY_FAILED,
                                                          target.TaskDomainAndUserName, wue.Message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (Logger.IsErrorEnabled)
                    {
                        Logger.ErrorFormat("[" + m_threadId + "] Launch: exception caught when executing task in {0}. Error = {1}",
                                           m_currentTargetIP, ex.Message);
                    }

                    lock (lockActivityResultList)
                    {
                        RemoveInProgressState(m_currentTargetIP);
                        CreateActivityResultDataLocal(m_currentTargetIP, RemoteExecutionTaskKeys.T_ACTIVITY_FAILED,
                                                      target.TaskDomainAndUserName, ex.Message);
                    }
                }
                finally
                {
                    // Runs even when Connect threw, provided the connection object was created.
                    if (conn != null)
                    {
                        conn.Disconnect();
                    }
                }
            }
            //if isLocal = true
            else
            {
                try
                {
                    DirectoryInfo curPath =
                        new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                    DirectoryInfo parentPath = curPath.Parent;
                    string strCurPath = parentPath.FullName;

                    // No connection object is needed, since local copies use plain file calls.
                    SendDistributionFiles(isLocal, null, strCurPath, target);

                    lock (lockActivityResultList)
                    {
                        RemoveInProgressState(m_currentTargetIP);
                        if (target.providedCredsFailed)
                        {
                            CreateActivityResultDataLocal(m_currentTargetIP, RemoteExecutionTaskKeys.T_ACTIVITY_SUCCESS,
                                                          target.TaskDomainAndUserName,
                                                          NLocalMsg.Get_Exception_String(
                                                              "AG_ERR_REMO_048"));
                        }
                        else
                        {
                            CreateActivityResultDataLocal(m_currentTargetIP, RemoteExecutionTaskKeys.T_ACTIVITY_SUCCESS,
                                                          target.TaskDomainAndUserName,
                                                          NLocalMsg.Get_Exception_String("AG_ERR_REMO_035"));
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (Logger.IsErrorEnabled)
                    {
                        Logger.ErrorFormat("[" + m_threadId + "] Launch: exception caught when executing task in {0}. Error = {1}",
                                           m_currentTargetIP, ex.Message);
                    }

                    lock (lockActivityResultList)
                    {
                        RemoveInProgressState(m_currentTargetIP);
                        CreateActivityResultDataLocal(m_currentTargetIP, RemoteExecutionTaskKeys.T_ACTIVITY_FAILED,
                                                      target.TaskDomainAndUserName, ex.Message);
                    }
                }
            }
        }

        private void SendDistributionFiles(bool isLocal, WNetConnection wnetConnection, string strCurPath,
                                           RemoteExecutionTarget target)
        {
            // Files are copied in list order; an exception stops the remaining files, and copies
            // already made stay on the target.
            for (int i = 0; i < files.Count; i++)
            {
                ExeFile file = (ExeFile) files[i];

                // Source is the cache path built from strCurPath, for example C:\Agent\<cache
                // directory>\a.exe, and the target is the same file name under the target's full
                // directory.
                string strSource = strCurPath + "\\" + Keys.AgentCacheDirectory + "\\" + file.Name;
                string strTarget = target.FullTargetDir + "\\" + file.Name;

                if (Logger.IsDebugEnabled)
                {
                    Logger.DebugFormat("[" + m_threadId + "] Launch: Copy file. Source = {0}. Target = {1}.",
                                       strSource, strTarget);
                }
                // With overwriting off, an existing target file throws, and TransferFile records
                // it as the target's failure.
                if (!m_bOverwrite)
                {
                    if (!isLocal)
                    {

                        if (!FileIOHelper.FileExists(wnetConnection, strTarget))
                            FileIOHelper.Copy(wnetConnection, strSource, strTarget, m_readonly);
                        else
                            throw (new GenericException(
                                NLocalMsg.Get_Exception_String("AG_ERR_REMO_042", 2)));
                    }
                    else
                    {
                        if (!File.Exists(strTarget))
                        {
                            File.Copy(strSource, strTarget);
                            if (m_readonly)
                            {
                                // The read-only attribute is applied after the copy, since the
                                // copy itself is made without it.
                                File.SetAttributes(strTarget, FileAttributes.ReadOnly);
                            }
                        }
                        else
                            throw (new GenericException(
                                NLocalMsg.Get_Exception_String("AG_ERR_REMO_042", 2)));
                    }
                }
                else
                {
                    if (!isLocal)
                    {
                        FileIOHelper.Copy(wnetConnection, strSource, strTarget, m_readonly);
                    }
                    else
                    {
                        // Replaces also a read-only copy left by an earlier run.
                        FileIOHelper.Copy(null, strSource, strTarget, m_readonly);
                    }

                }

            }
        }

        #endregion

        protected override void Launch()
        {
            base.Launch();

            // The interval is minutes to milliseconds; for example a response interval of 5 gives
            // 300000 ms between reports.
            progressTimer = new System.Timers.Timer();
            progressTimer.AutoReset = true;
            progressTimer.Enabled = true;
            progressTimer.Interval = m_responseInterval*60*1000;
            progressTimer.Elapsed += new ElapsedEventHandler(ProgressTimerCallback);

            // Polls the agent status every 5 seconds so a copy can be cut short without waiting
            // for the timeout.
            checkAgentStatusTimer = new System.Timers.Timer();
            checkAgentStatusTimer.AutoReset = true;
            checkAgentStatusTimer.Enabled = true;
            checkAgentStatusTimer.Interval = 5000;
            checkAgentStatusTimer.Elapsed += new ElapsedEventHandler(CheckAgentStatusTimerCallback);
            
            //
            //begin copy to multi targets
            //
            foreach (RemoteExecutionTarget target in m_TargetList)  //for each target IP
            {
                m_currentTargetIP = target.URI;
                if (Logger.IsInfoEnabled)
                    Logger.InfoFormat("******Running FileTransferTask({0} for IP:{1}", m_taskID, m_currentTargetIP);                    

                // Entering the special status stops any further targets from being started;
                // targets not reached get no result.
                if (StatusMachine.Instance.Status == AgentStatus.AgentStatus_Special)
                {
                    break;
                }
                m_currentTargetIP = target.URI;
                lock (lockActivityResultList)
                {
                    // An in-progress entry is queued for each target before its worker starts, so
                    // reports show the target as running until TransferFile or the timeout path
                    // replaces it.
                    CreateActivityResultDataLocal(m_currentTargetIP, RemoteExecutionTaskKeys.T_ACTIVITY_IN_PROGRESS,
                                                  target.TaskDomainAndUserName,
                                                  NLocalMsg.Get_Exception_String("AG_ERR_REMO_040"));
                }

                fileTransferThread = new Thread(TransferFile);
                fileTransferThread.Start(target);
                fileTransferThread.Name = "FileTransferThread-" + m_currentTargetIP;
                
                // The deadline is counted from the worker's start; because the loop sleeps 3
                // seconds between checks, a stuck copy can run up to about 3 seconds past it.
                DateTime timeout = DateTime.Now.Add(new TimeSpan(0, 0, m_timeout));  // Timeout value of one task set in job
                int       						sleepTime = 3000;
                // The wait ends when the worker finishes, the deadline passes, or the agent enters
                // its special status.
                while ( fileTransferThread.IsAlive && DateTime.Now.CompareTo(timeout) < 0 && StatusMachine.Instance.Status!=AgentStatus.AgentStatus_Special)
                {
                    Thread.Sleep(sleepTime);
                }

                // A worker still alive here either timed out or was interrupted by the status
                // change; in both cases it is aborted and recorded as failed with a timeout
                // message.
                if ( fileTransferThread.IsAlive)
                {
                    fileTransferThread.Abort();
                    lock (lockActivityResultList)
                    {
                        RemoveInProgressState(m_currentTargetIP);
                        CreateActivityResultDataLocal(m_currentTargetIP, RemoteExecutionTaskKeys.T_ACTIVITY_FAILED,
                                                      target.TaskDomainAndUserName,
                                                      NLocalMsg.Get_Exception_String("AG_ERR_REMO_041"));
                    }
                }
                // Cleared so the status timer has no worker to abort between targets.
                fileTransferThread = null;
            }  // for each target

            // This lock is shared with ProgressTimerCallback, so a report in progress finishes
            // before the job is marked complete. The next report then carries the success status.
            // The status timer stops too.
            lock (lockProgressTimer)
            {
                m_jobCompleted = true;
                progressTimer.Enabled = false;
                checkAgentStatusTimer.Enabled = false;
            }
        }

        protected override void DoAfterLaunch()
        {
            base.DoAfterLaunch();

            //Clean up the download files
            if (ApplianceConfig.Instance.DeployType == ApplianceConfig.AgentDeployType.STANDALONE)
            {
                // Only standalone agents running a one-off schedule release the cache here; for
                // other schedules the files and their counts stay.
                if (m_scheduleType == Keys.SCHEDULER_RUN_ONCE ||
                    m_scheduleType == Keys.SCHEDULER_RUN_ONCE_LATER)
                {
                    CleanUpDownloadedFiles(files);
                }
            }
        }

        /// <summary>
        /// Execute command.
        /// </summary>
        /// <param name="taskParameter">Hash table with task parameters.</param>
        /// <returns></returns>
        public override T_RemoteExecutionTaskResult Execute(Hashtable taskParameter)
        {
            // Recorded before parsing so every final result shares this start time.
            fileTransferTaskStartTime = DateTime.Now;

            // Called outside the try block, so an invalid-parameter exception leaves Execute at
            // once, without DoAfterLaunch or a result.
            ParseParameter(taskParameter);

            // Exceptions from DoBeforeLaunch or Launch are caught without being rethrown, so
            // cleanup and the result still happen; failures reach the server only through the
            // activity results already recorded.
            try
            {
                //DoBeforeLaunch first.
                DoBeforeLaunch();

                //Main task logic.
                Launch();
            }
            catch (Exception)
            {
            }
            finally
            {
                DoAfterLaunch();
            }

            return GenerateTaskResult();
        }

        /// <summary>
        /// Does not lock on its own; the calls in Launch and TransferFile hold
        /// lockActivityResultList, and the calls in DoBeforeLaunch happen before either timer
        /// exists.
        /// </summary>
        private void CreateActivityResultDataLocal(string targetIP, string status, string username, string description)
        {
            T_ActivityResult3 actResult = new T_ActivityResult3();

            actResult.DeviceURI = targetIP;
            actResult.Status = status;
            actResult.Message = description;
            actResult.Username = username;

            // In-progress entries carry the success code; a status other than the three listed
            // leaves return_code at its default.
            if (status.Equals(RemoteExecutionTaskKeys.T_ACTIVITY_SUCCESS) ||
                status.Equals(RemoteExecutionTaskKeys.T_ACTIVITY_IN_PROGRESS))
                actResult.return_code = RemoteExecutionTaskKeys.T_ACTIVITY_SUCCESS_CODE;
            else if (status.Equals(RemoteExecutionTaskKeys.T_ACTIVITY_FAILED))
                actResult.return_code = RemoteExecutionTaskKeys.T_ACTIVITY_FAILURE_CODE;

            // Only final statuses get times, both converted to UTC.
            if (status.Equals(RemoteExecutionTaskKeys.T_ACTIVITY_SUCCESS) || status.Equals(RemoteExecutionTaskKeys.T_ACTIVITY_FAILED))
            {
                DateTime completedTime = DateTime.Now;
                actResult.start_time = fileTransferTaskStartTime.ToUniversalTime();
                actResult.finish_time = completedTime.ToUniversalTime();
            }

            activityResultList.Add(actResult);
        }

        public override void CleanUp(Hashtable taskParameter)
        {
            ArrayList fileList;
            if (m_useNetworkShare)
            {
                // For a network share the single file is named by a task parameter; the digest is
                // empty because only the name is used for cleanup.
                ExeFile fileToDelete = new ExeFile((string)taskParameter[Keys.networkShareFile], string.Empty, 0, string.Empty);
                fileList = new ArrayList();
                fileList.Add(fileToDelete);
            } else
            {
                fileList = (ArrayList) taskParameter[Keys.Files];
            }

            // A missing file list leaves the cache untouched.
            if (null != fileList)
            {
                CleanUpDownloadedFiles(fileList);
            }
        }

        private void CleanUpDownloadedFiles(ArrayList fileList)
        {
            lock (downloadedFileCounter)
            {
                for (int i = 0; i < fileList.Count; i++)
                {
                    ExeFile file = (ExeFile) fileList[i];

                    // A name missing from the counter, such as a file whose download failed before
                    // it was counted, is still deleted from the cache.
                    if (downloadedFileCounter.ContainsKey(file.Name))
                    {
                        int fileNumber = (int) downloadedFileCounter[file.Name];
                        // The last user removes both the count and the cached file; others only
                        // lower the count, as in 2 becoming 1.
                        if (fileNumber <= 1)
                        {
                            downloadedFileCounter.Remove(file.Name);
                            RemoveFile(file.Name);
                        }
                        else
                        {
                            downloadedFileCounter[file.Name] = (int) downloadedFileCounter[file.Name] - 1;
                        }
                    }
                    else
                    {
                        // According to the scenario above, never be here. Add the safety code for clean up.
                        RemoveFile(file.Name);
                    }
                }
            }
        }

        /// <summary>
        /// Removes only the first in-progress entry for the target; callers hold
        /// lockActivityResultList. Any exception during the scan is ignored and the list is left as
        /// it is.
        /// </summary>
        void RemoveInProgressState(string targetIP)
        {
            try
            {
                for (int i = 0; i < activityResultList.Count; i++)
                {

                    T_ActivityResult2 actResult = (T_ActivityResult2) activityResultList[i];
                    if (actResult.DeviceURI == targetIP &&
                        actResult.Status.Equals(RemoteExecutionTaskKeys.T_ACTIVITY_IN_PROGRESS))
                    {
                        activityResultList.RemoveAt(i);
                        break;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sends one report holding the task status and every activity result queued since the
        /// previous report.
        /// </summary>
        public void ProgressTimerCallback(object sender, ElapsedEventArgs e)
        {

            lock (lockProgressTimer)
            {
                // A tick that arrives after Launch has disabled the timer does nothing.
                if (!progressTimer.Enabled)
                {
                    return;
                }

                // Disabled while the report is built so overlapping ticks from the thread pool
                // return at the check above; re-enabled at the end.
                progressTimer.Enabled = false;

                // The status is success once Launch has marked the job complete, and in progress
                // otherwise.
                if (m_jobCompleted)
                {
                    remoteExecutionTaskResult.Status = RemoteExecutionTaskKeys.T_ACTIVITY_SUCCESS;
                }
                else
                {
                    remoteExecutionTaskResult.Status = RemoteExecutionTaskKeys.T_ACTIVITY_IN_PROGRESS;
                }
                remoteExecutionTaskResult.RemoteExecutionTaskID = m_taskID;
                remoteExecutionTaskResult.StatusMessage = "";
                remoteExecutionTaskResult.DeviceResults = null;

                lock (lockActivityResultList)
                {
                    // Draining the list means each result is sent once; with nothing queued,
                    // DeviceResults stays null.
                    if (activityResultList.Count != 0)
                        remoteExecutionTaskResult.DeviceResults =
                            ((T_ActivityResult[]) activityResultList.ToArray(typeof (T_ActivityResult)));

                    activityResultList.Clear();
                }

                ArrayList taskSubmit = new ArrayList();
                taskSubmit.Add(remoteExecutionTaskResult);

                DTOResponse respData =
                    new DTOResponse(((T_RemoteExecutionTaskResult[]) taskSubmit.ToArray(typeof (T_RemoteExecutionTaskResult))), m_taskID);

                // The report is queued for submission, not sent here.
                DataSender.getInstance().EnqueueForSubmit(respData, m_taskID);

                progressTimer.Enabled = true;
            }
        }
        
         public void CheckAgentStatusTimerCallback(object sender, ElapsedEventArgs e)
        {
            // Disabled first so a slow callback and the next tick cannot overlap.
            checkAgentStatusTimer.Enabled = false;
            // Aborting here ends the current copy early; the wait loop in Launch then stops
            // because the thread is no longer alive. The field is Launch's to clear: it reads it
            // in that loop.
            Thread thread = fileTransferThread;
            if (StatusMachine.Instance.Status == AgentStatus.AgentStatus_Special && thread != null)
            {
                thread.Abort();
            }
            // Once Launch has finished every target the timer is left off.
            if (!m_jobCompleted)
            {
                checkAgentStatusTimer.Enabled = true;
            }
        }

    }
}
