using System;
using System.Collections;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Timers;
using System.Text;
using dradaria.agent.framework.rpc;
using dradaria.agent.framework.framework;
using dradaria.agent.framework.util;
using dradaria.agent.framework.serverproxy;
using dradaria.agent.framework.exception;
using dradaria.agent.framework;

namespace dradaria.agent.module.RemoteExecutionModule.ScriptableAMTPowerControl
{
    /// <summary>
    /// Runs one power-control script against every target device, reporting in-progress results on
    /// a timer and a final status per device.
    /// </summary>
    public class ScriptableAMTPowerControlTask : RemoteExecutionBase
    {
        const char IP_SEPARATOR = ';';
        private String downloadURI;
        private int timeout_s;
        private int responseInterval;
        StringCollection targetIPList = new StringCollection();
        private string scriptArgs;
        private System.Timers.Timer progressTimer;
        private ScriptingProcessManager processMgr;
        private string localScriptName;
        private string scriptDestFolder = Utility.GetBinFolder();
        private object GetSynchHandle()
        {
            // Creates the lock object on first use without a race; whichever thread swaps first
            // wins and every caller gets the same instance.
            Interlocked.CompareExchange(ref synchHandle, new object(), null);
            return synchHandle;
        }

        private object synchHandle;

        /**
         * Execute the task.
         */
        public override T_RemoteExecutionTaskResult Execute(Hashtable taskParameter)
        {
            ParseParameter(taskParameter);

            // Failures during download or launch are turned into an error result instead of being
            // thrown, and DoAfterLaunch still runs to build per-device status and delete the
            // script copy.
            try
            {
                DoBeforeLaunch();
                Launch();
            }
            catch (Exception e)
            {
                // We swallow this exception to return an error status to the server instead of propagate the exception.
                // Each target gets the cause, unless the network-share copy has already recorded it.
                if (activityResultList.Count == 0)
                {
                    foreach (String ipaddress in targetIPList)
                    {
                        CreateActivityResultData(ipaddress, "Failed", e.Message);
                    }
                }
            }
            finally
            {
                DoAfterLaunch();
            }

            return GenerateTaskResult();
        }

        protected override void ParseParameter(Hashtable taskParameter)
        {
            base.ParseParameter(taskParameter);
            if (m_targetIPs != null) targetIPList.AddRange(m_targetIPs);

            ParseParameter(taskParameter, KEY_SERVERPATH, ref downloadURI);

            timeout_s = 0;
            ParseParameter(taskParameter, KEY_TIMEOUT, ref timeout_s);
            // The timeout must lie between 1 and MAX_TIMEOUT seconds inclusive; zero, negative or
            // missing values are rejected.
            if ((timeout_s <= 0) || (timeout_s > MAX_TIMEOUT))
            {
                throw new InvalidParameterException(NLocalMsg.Get_Exception_String("AG_ERR_INV_017", 2) + ":" + timeout_s);
            }

            // Exactly one file must be given; the rest of the task reads only files[0].
            if (files.Count == 0 || files.Count != 1)
            {
                throw new InvalidParameterException(NLocalMsg.Get_Exception_String("AG_ERR_INV_018", 2) + files.Count.ToString());
            }
            
            try
            {
                // The command line is optional; a parse failure leaves scriptArgs unset and the
                // task goes on.
                ParseParameter(taskParameter, KEY_COMMANDLINE, ref scriptArgs);
            }
            catch (Exception ex)
            {
                // We swallow this exception to return an error status to the server instead of propagate the exception.
                //ignore this field 
            }
            
            // Minutes between progress reports; Launch converts it to milliseconds.
            responseInterval = ApplianceConfig.Instance.FileTransferResponseInterval;
        }

        protected override void DoBeforeLaunch()
        {
            base.DoBeforeLaunch();

            // Same lock as the progress timer, so preparing the script does not overlap a progress
            // report.
            lock (GetSynchHandle())
            {
                // Compute cache directory
                DirectoryInfo 	cwd = new DirectoryInfo( AppDomain.CurrentDomain.BaseDirectory );
                DirectoryInfo 	iaRoot = cwd.Parent;	// parent is the agent root directory
                String 			cacheDirectory = Path.Combine(iaRoot.FullName, Keys.AgentCacheDirectory);
                
                // Only one file is assumed. Files are being cached at the same time,
                // so this works.
                ExeFile file = (ExeFile)files[0];

                if (m_useNetworkShare)
                {
                    try
                    {
                        CopyFilesFromNetworkShareToCache();
                    }
                    catch (Exception ex)
                    {
                        // Every target gets an error entry before the exception is rethrown, so
                        // the server sees why each device failed.
                        foreach (String ip in m_targetIPs)
                        {
                            CreateActivityResultData(ip, m_taskNetworkShareDomainAndUser, (uint)TaskActivityStatusEnum.TASK_ACTIVITY_STATUS_ERROR, ex.Message);
                        }
                        throw ex;
                    }
                }
                else
                {
	                if (file.Digest == null)
	                {
	                    DownloadFile(downloadURI, file.Name);
	                }
	                else
	                {
	                    DownloadFile(downloadURI, file.Name, file.Digest);
	                }
                }


                // Make a copy with a task specific name
                localScriptName = GetTempLocalName(GetScriptFilename(), m_taskID.ToString());
                if (String.IsNullOrEmpty(localScriptName))
                {
                    throw new InvalidParameterException(NLocalMsg.Get_Exception_String("AG_REMO_AMTSCRIPT_EXC_IO") + "Cannot create script file.");
                }                       

                // Ensure that it is in the cache (it might not be if something has caused that
                // directory to be cleared - like wanting to retain Cacheable files...)
                if (!File.Exists(Path.Combine(cacheDirectory, file.Name)))
                {
                    throw new IOException(String.Format("{0}: {1}", NLocalMsg.Get_Exception_String("AG_ERR_GLFM_002"), Path.Combine(cacheDirectory, file.Name)));
                }

                // Copy it to the script destination folder
                File.Copy(Path.Combine(cacheDirectory, file.Name), Path.Combine(scriptDestFolder, localScriptName), true);
            
                if (!File.Exists(Path.Combine(scriptDestFolder,localScriptName)))
                {
                    throw new IOException(String.Format("{0}: {1}", NLocalMsg.Get_Exception_String("AG_ERR_GLFM_002"), Path.Combine(scriptDestFolder, localScriptName)));
                }
                AMTPowerControlScript scriptfile = new AMTPowerControlScript(Path.Combine(scriptDestFolder, localScriptName), timeout_s);

                AMTPowerControlScript.ScriptFileErrorType scripterr = AMTPowerControlScript.ScriptFileErrorType.OK;
                // Macros are replaced in the copy only; the cached file stays untouched.
                if (scriptfile == null || (scripterr = scriptfile.ReplaceMacros()) != AMTPowerControlScript.ScriptFileErrorType.OK)
                {
                    throw new InvalidParameterException(NLocalMsg.Get_Exception_String("AG_REMO_AMTSCRIPT_EXC_IO") + scripterr.ToString());
                }
            } // lock
        }

        protected override void Launch()
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug(".Launch() entered");
            }

            // With no targets there is nothing to run, and no timer or process manager is created.
            if (targetIPList.Count == 0)
            {
                return;
            }

            base.Launch();


            //Setup Timer state;
            progressTimer = new System.Timers.Timer();
            progressTimer.AutoReset = true;
            progressTimer.Enabled = true;
            // A value of 2 gives 2 * 60 * 1000 = 120000 ms between reports.
            progressTimer.Interval = responseInterval * 60 * 1000;
            progressTimer.Elapsed += new System.Timers.ElapsedEventHandler(ProgressTimerCallback);

            processMgr = new ScriptingProcessManager(targetIPList.Count, Path.Combine(scriptDestFolder, localScriptName), scriptArgs, timeout_s, responseInterval);

            if (processMgr == null)
            {
                throw new Exception(NLocalMsg.Get_Exception_String("AG_REMO_AMTSCRIPT_EXC_MEM") + "ScriptingProcessManager");
            }

            // If any target cannot be added, the script copy is removed and the task fails before
            // any process runs.
            foreach (String ipaddress in targetIPList)
            {
                if (!processMgr.Add(ipaddress))
                {
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug("Cannot Add process: " + ipaddress);
                    }

                    FileCleanup();
                    throw new Exception(NLocalMsg.Get_Exception_String("AG_REMO_AMTSCRIPT_EXC_MEM") + ipaddress);
                }
            }

            // Runs the script once per target IP.
            processMgr.RunAllProcesses();
        }



        protected override void DoAfterLaunch()
        {
            base.DoAfterLaunch();

            // Same lock as the progress timer, so a report does not run while the results are
            // rebuilt and the timer and process manager are released.
            lock (GetSynchHandle())
            {
                // Entries collected earlier are dropped when a status per target follows, so the
                // final result lists exactly one status per target; else they carry the failure.
                if (activityResultList != null && processMgr != null)
                {
                    activityResultList.Clear();
                }

                foreach (String ipaddress in targetIPList)
                {
                    // processMgr is null when Launch failed before creating it; then no per-device
                    // status is added.
                    if (processMgr != null)
                    {
                        ScriptingProcessStatusInfo status = processMgr.GetProcessStatus(ipaddress);
                        int exitCode;
                        // Unlisted exit codes become 0, which reports "Completed".
                        exitCode = MaskOutProcessIDs(status.ExitCode);
                        String resultText = (exitCode == 0) ? "Completed": "Failed";
                    
                        String[] errorFormats =
                        {
                            status.ScriptingProcessStatus.ToString(),	// %1 text version of the status
                            NLocalMsg.Get_Exception_String("AG_REMO_AMTSCRIPT_DURATION"),	// %2 text version of Duration:
                            status.Duration.ToString(),	// %3 duration
                            NLocalMsg.Get_Exception_String("AG_REMO_AMTSCRIPT_EXITCODE"),	// %4 text version of Exit code:
                            GetExitCodeString(exitCode)	// %5 text version of the Exit code
                        };
                        StringBuilder statusResult = new StringBuilder();
                        // The argument order matches the %1 to %5 placeholders used in the localized
                        // text.
                        statusResult.AppendFormat("{0} - {1} {2} - {3} {4}", errorFormats);	// This is here to keep these args for localization purposes
                        CreateActivityResultData(ipaddress, resultText, statusResult.ToString());
                    }
                }


                if (progressTimer != null)
                {
                    // Detaching the handler and nulling the field makes a pending callback return
                    // early at its null check; disposing stops the timer.
                    progressTimer.Elapsed -= new System.Timers.ElapsedEventHandler(ProgressTimerCallback);
                    progressTimer.Dispose();
                    progressTimer = null;
                }

                if (processMgr != null)
                {
                    processMgr.Clear();
                    processMgr = null;
                }

                FileCleanup();
            } // lock
        }

        /// <summary>
        /// Keeps only the exit codes that have a known meaning; every other exit code is reported as 0.
        /// </summary>
        /// <param name="initialErrorCode"></param>
        /// <returns></returns>
        static private int MaskOutProcessIDs(int initialErrorCode)
        {
            int result = 0;
            // Only these codes keep their value; GetExitCodeString has a message for each.
            if ((1 == initialErrorCode) ||
                (2 == initialErrorCode) ||
                (5 == initialErrorCode) ||
                (6 == initialErrorCode) ||
                (740 == initialErrorCode) ||
                (53 == initialErrorCode) ||
                (1326 == initialErrorCode) ||
                (-2147024894 == initialErrorCode))
            {
                result = initialErrorCode;
            }
            else
            {
                result = 0;
            }
            return result;	// Since 0 is success, the generic error message will display.
        }


        private string GetExitCodeString(int ErrorCode)
        {
            switch (ErrorCode)
            {
                case 1:
                    return ErrorCode + " " + NLocalMsg.Get_Exception_String("AG_REMO_AMTSCRIPT_001");
                case 2:
                    return ErrorCode + " " + NLocalMsg.Get_Exception_String("AG_REMO_AMTSCRIPT_002");
                case 5:
                case 6:
                case 1326:
                    return ErrorCode + " " + NLocalMsg.Get_Exception_String("AG_REMO_AMTSCRIPT_004");
                // This code's message has no numeric prefix, unlike the others.
                case -2147024894:
                    return NLocalMsg.Get_Exception_String("AG_REMO_AMTSCRIPT_006");
                case 740:
                    return ErrorCode + " " + NLocalMsg.Get_Exception_String("AG_REMO_AMTSCRIPT_003");
                case 53:
                    return ErrorCode + " " + NLocalMsg.Get_Exception_String("AG_REMO_AMTSCRIPT_005");
                default:
                    return ErrorCode.ToString();
            }
        }

        /**
           * Clean up the resources related to this task based the task parameter.<br>
           * The local copy of the script is removed.
           */
        public override void CleanUp(Hashtable taskParameter)
        {
            if (scriptDestFolder != null && localScriptName != null)
            {
                FileCleanup();
            }
        }

        //Because the timer is not re-entrant, we don't have to check for a second instance of it....
        //however, the Activity Status structure is not thread safe
        public void ProgressTimerCallback(object sender, System.Timers.ElapsedEventArgs e)
        {
            lock (GetSynchHandle()) //Making it thread safe so the first two processes do not clobber the
            //populated list when the timer goes off and tries to send the list.
            {
                if (progressTimer == null || !progressTimer.Enabled)
                {
                    return;
                }
                // The timer is paused while a report is built so slow sending does not stack up
                // callbacks; it is re-enabled at the end.
                progressTimer.Enabled = false;
                // Once every process has finished nothing is sent here; the final result comes
                // from DoAfterLaunch.
                if (!processMgr.IsCompleted())
                {
                    remoteExecutionTaskResult.Status = "In-Progress";
                    remoteExecutionTaskResult.RemoteExecutionTaskID = m_taskID;
                    remoteExecutionTaskResult.StatusMessage = "";

                    // Results sent in this report are removed from the list, so each progress
                    // report carries only entries added since the last one.
                    remoteExecutionTaskResult.DeviceResults = null;
                    if (activityResultList.Count != 0)
                    {
                        remoteExecutionTaskResult.DeviceResults = (T_ActivityResult[])activityResultList.ToArray(typeof(T_ActivityResult));
                    }
                    activityResultList.Clear();

                    ArrayList resultList = new ArrayList();
                    resultList.Add(remoteExecutionTaskResult);
                    DTOResponse request = new DTOResponse((T_RemoteExecutionTaskResult[])resultList.ToArray(typeof(T_RemoteExecutionTaskResult)), m_taskID);
                    DataSender.getInstance().EnqueueForSubmit(request, m_taskID);
                }
                progressTimer.Enabled = true;
            }
        }



        protected void CreateActivityResultData(String targetIP, String status, String description)
        {
            T_ActivityResult2 result = new T_ActivityResult2();

            result.DeviceURI = targetIP;
            result.Status = status;
            result.Message = description;

            activityResultList.Add(result);
        }

        private String GetCacheDirectory()
        {
            DirectoryInfo cwd = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            DirectoryInfo iaRoot = cwd.Parent;	// parent is the agent root directory
            if (cwd != null)
            {
                if (iaRoot != null)
                {
                    return Path.Combine(iaRoot.FullName, Keys.AgentCacheDirectory);
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns null for a null or empty name, which DoBeforeLaunch treats as a failure.
        /// </summary>
        public static String GetTempLocalName(String scriptFileName, String append)
        {
            if (String.IsNullOrEmpty(scriptFileName))
            {
                return null;
            }
            // Keeps any directory part of the name, so the copy lands beside where the original
            // would be.
            return Path.Combine(Path.GetDirectoryName(scriptFileName), Path.GetFileNameWithoutExtension(scriptFileName) + "." + append + Path.GetExtension(scriptFileName));
        }


        private void FileCleanup()
        {
            if (scriptDestFolder != null && localScriptName != null)
            {
                if (File.Exists(Path.Combine(scriptDestFolder, localScriptName)))
                {
                    File.Delete(Path.Combine(scriptDestFolder, localScriptName));
                }
                // A ".bak" copy may be left beside the script, so it is deleted as well.
                if (File.Exists(Path.Combine(scriptDestFolder, localScriptName + ".bak")))
                {
                    File.Delete(Path.Combine(scriptDestFolder, localScriptName + ".bak"));
                }
            }
        }

        private String GetScriptFilename()
        {
            if ((files != null) && (files.Count == 1))
            {
                ExeFile file = (ExeFile)files[0];
                if (file != null)
                {
                    return file.Name;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }
        
    }
}
