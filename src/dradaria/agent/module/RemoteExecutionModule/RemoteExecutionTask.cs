/*
 * Runs one command line on a list of target IPs and records one result for each target. Execute
 * parses and checks the parameters. DoBeforeLaunch brings the task's files into the cache, from a
 * network share or by download, counts each file's users, and fetches the stub when a target is
 * remote and the stub is not cached. Launch then visits the targets in turn: it connects (a local
 * target gets no connection), copies the files, and runs the command through a local shell or
 * through the remote stub. It turns the exit code, times and output into that target's result.
 * DoAfterLaunch always runs last and may delete the copied files; CleanUp later releases the
 * cached files through the shared per-file counters, and int.MinValue marks a run that timed out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using dradaria.agent.framework;
using dradaria.agent.framework.exception;
using dradaria.agent.framework.serverproxy;
using dradaria.agent.framework.util;
using dradaria.agent.framework.wmi.common;

namespace dradaria.agent.module.RemoteExecutionModule
{
    /// <summary>
    /// Script and SoftwareDistribution task: brings the task's files to every target and runs
    /// the command line there in the working directory, with the task's timeout, reporting exit
    /// code, output and times per target. One target failing does not stop the others.
    /// </summary>
    public class RemoteExecutionTask : RemoteExecutionBase
    {
        /// <summary>
        /// Default that ParseParameter is given for RESULTS_OUTPUT_LIMIT_SIZE; Run cuts the joined
        /// standard output and error to m_outputLimit characters.
        /// </summary>
        private const int DEFAULT_OUTPUT_LIMIT = 4000;
        /// <summary>
        /// Default for m_fileLimit, the limit Run passes to
        /// CreateZipedOutputFileAsLimitedByteArray.
        /// </summary>
        private const int DEFAULT_FILE_LIMIT = 1048576;
        // Time a remote stub gets beyond the task's timeout to start and leave its result.
        private const int REMOTE_GRACE_SECONDS = 30;
        /// <summary>
        /// Joined with the task ID, so two tasks sharing a working directory use different stub
        /// file names, e.g. RemoteExec.42.cmd.
        /// </summary>
        private const String REMOTE_RESULT_PREFIX = "RemoteExec.";

        /// <summary>
        /// Read only when no network share supplies the files, so it stays null otherwise; the stub
        /// download then falls back to ServerConfig's URL.
        /// </summary>
        private String m_downloadURI;
        /// <summary>
        /// Passed after cmd.exe /c or escaped into /bin/sh -c locally; on a remote target it is
        /// written unchanged into the .cmd file.
        /// </summary>
        private String m_commandLine;
        /// <summary>
        /// Seconds, from 1 to MAX_TIMEOUT. Locally it becomes the WaitForExit milliseconds.
        /// Remotely it is the stub's argument and, plus REMOTE_GRACE_SECONDS, the wait for .result.
        /// </summary>
        private int m_timeout;
        /// <summary>
        /// Never negative after ParseParameter, so the Substring in Run gets a valid length.
        /// </summary>
        private int m_outputLimit;
        private int m_fileLimit;
        /// <summary>
        /// Set only by a case-insensitive "True" in KEY_CLEANUP.
        /// </summary>
        private bool m_cleanUp;
        // Targets the files were copied to; RemoteCleanUp removes them from these only.
        private readonly List<RemoteExecutionTarget> m_copied = new List<RemoteExecutionTarget>();

        /// <summary>
        /// ParseParameter runs outside the try, so a missing or invalid parameter reaches the
        /// caller, and neither DoAfterLaunch nor GenerateTaskResult runs. Any later failure is
        /// logged, and the task result is still returned.
        /// </summary>
        public override T_RemoteExecutionTaskResult Execute(Hashtable taskParameter)
        {
            ParseParameter(taskParameter);

            try
            {
                DoBeforeLaunch();
                // Reached only when the preparation succeeded; DoBeforeLaunch has already failed
                // every target before it rethrows.
                Launch();
            }
            catch (Exception e)
            {
                // Every target already has its failed result; the task result is still returned.
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error("[" + m_threadId + "] Execute", e);
                }
            }
            finally
            {
                // Also runs after a failed preparation; m_copied is then empty and nothing is
                // deleted.
                DoAfterLaunch();
            }

            return GenerateTaskResult();
        }

        protected override void ParseParameter(Hashtable taskParameter)
        {
            // The base sets its targets up from m_targetPath: the working directory is where the
            // files go and the command runs.
            ParseParameter(taskParameter, KEY_WORKINGDIR, ref m_targetPath, (String)null);
            base.ParseParameter(taskParameter);

            // Checked after the base call; without target IPs the task throws before any download
            // and before any result is recorded.
            if (m_targetIPs == null)
            {
                throw new MissingParameterException(NLocalMsg.Get_Exception_String("AG_ERR_DEF_002", 2) + ": " + KEY_TARGETIPS);
            }
            if (files == null)
            {
                // An empty list lets the file loops in DoBeforeLaunch and DoAfterLaunch run with
                // nothing to do.
                files = new ArrayList();
            }
            if (!m_useNetworkShare)
            {
                ParseParameter(taskParameter, KEY_SERVERPATH, ref m_downloadURI);
            }
            ParseParameter(taskParameter, KEY_COMMANDLINE, ref m_commandLine);

            // Starts at 0, which the range check rejects, so the task runs only with a timeout the
            // parameters supply.
            m_timeout = 0;
            ParseParameter(taskParameter, KEY_TIMEOUT, ref m_timeout);
            // E.g. 0 or -5 throws InvalidParameterException with the value appended.
            if (m_timeout <= 0 || m_timeout > MAX_TIMEOUT)
            {
                throw new InvalidParameterException(NLocalMsg.Get_Exception_String("AG_ERR_INV_017", 2) + ":" + m_timeout);
            }

            ParseParameter(taskParameter, RESULTS_OUTPUT_LIMIT_SIZE, ref m_outputLimit, DEFAULT_OUTPUT_LIMIT);
            ParseParameter(taskParameter, RESULTS_OUTPUT_FILE_UNCOMPRESSEDLIMIT_SIZE, ref m_fileLimit, DEFAULT_FILE_LIMIT);
            // E.g. -10 becomes 0, and the result then keeps no console text.
            m_outputLimit = Math.Max(0, m_outputLimit);

            String cleanUp = null;
            ParseParameter(taskParameter, KEY_CLEANUP, ref cleanUp, "False");
            // "TRUE" or "true" turns clean-up on; the default "False" or any other text leaves it
            // off.
            m_cleanUp = String.Compare(cleanUp, "True", true) == 0;
        }

        protected override void DoBeforeLaunch()
        {
            try
            {
                base.DoBeforeLaunch();

                // Counted per file as FileTransferTask does, so CleanUp deletes a cached file only
                // when its last task releases it.
                lock (downloadedFileCounter)
                {
                    // The share's files are copied into the cache first; otherwise each file is
                    // downloaded below and checked against its digest.
                    if (m_useNetworkShare)
                    {
                        CopyFilesFromNetworkShareToCache();
                    }
                    foreach (ExeFile file in files)
                    {
                        if (!m_useNetworkShare)
                        {
                            DownloadFile(m_downloadURI, file.Name, file.Digest);
                        }
                        // The first task using a file sets 1, and a second concurrent task raises
                        // it to 2. The lock keeps CleanUp of another task from reading a
                        // half-updated count.
                        downloadedFileCounter[file.Name] = downloadedFileCounter.ContainsKey(file.Name) ? (int)downloadedFileCounter[file.Name] + 1 : 1;
                    }
                }

                // A remote target runs the command through the stub, which is served like the task's files.
                if (m_TargetList.Exists(t => !t.isLocal) && !File.Exists(Path.Combine(new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.FullName, Keys.AgentCacheDirectory, STUB_FILENAME)))
                {
                    // Fetched only when some target is remote and the stub is not yet in the agent
                    // cache folder. The server URL replaces m_downloadURI, which is null with a
                    // network share.
                    DownloadFile(m_downloadURI ?? ServerConfig.Instance.ServerURL, STUB_FILENAME);
                }
            }
            catch (Exception e)
            {
                // A preparation failure gives every target IP a failed result with the exception
                // message. The rethrow makes Execute skip Launch.
                foreach (String ip in m_targetIPs)
                {
                    Fail(ip, e.Message);
                }
                throw;
            }
        }

        protected override void Launch()
        {
            foreach (String ip in m_targetIPs)
            {
                // The first target whose URI equals the IP string; null when the base built none
                // for it.
                RemoteExecutionTarget target = m_TargetList.Find(t => t.URI == ip);
                if (target == null)
                {
                    // The base could not set this target up from its settings and working directory.
                    Fail(ip, NLocalMsg.Get_Exception_String("AG_ERR_INV_016") + ": " + ip);
                    continue;
                }

                RemoteExecutionTaskInfo info = new RemoteExecutionTaskInfo(m_taskID, ip, target.TaskDomainAndUserName, NLocalMsg.Get_Exception_String("AG_REMO_EXEC_RUNNING"));
                // An in-progress result is submitted before the run, which may take up to the
                // timeout and more.
                SubmitInProgresssRemoteExecutionTaskResult(info);
                try
                {
                    Run(target, info);
                }
                catch (Exception e)
                {
                    if (Logger.IsErrorEnabled)
                    {
                        Logger.ErrorFormat("[" + m_threadId + "] Launch: the command failed on {0}: {1}", ip, e);
                    }
                    // Any exception from connecting, copying, running or reading the result turns
                    // this target into a failure with that message; later targets still run.
                    info.setStatus(RemoteExecutionTaskKeys.T_ACTIVITY_FAILURE_CODE, e.Message);
                }
                // Reached on success and on failure, so each target that has a set-up entry gets a
                // result here.
                CreateActivityResultData(info);
            }
        }

        /// <summary>
        /// Removes the files copied to the targets when the task asks for it (RemoteCleanUp).
        /// </summary>
        protected override void DoAfterLaunch()
        {
            if (!m_cleanUp)
            {
                return;
            }
            // Only targets whose directory check passed in Run are listed, even if their copy
            // later failed.
            foreach (RemoteExecutionTarget target in m_copied)
            {
                WNetConnection wnet = null;
                try
                {
                    // Null for a local target. The files are still deleted through FileIOHelper
                    // with a null connection, while the stub is deleted only on remote targets.
                    wnet = Connect(target);
                    foreach (ExeFile file in files)
                    {
                        FileIOHelper.Delete(wnet, target.FullTargetDir + "\\" + file.Name);
                    }
                    if (wnet != null)
                    {
                        FileIOHelper.Delete(wnet, target.FullTargetDir + "\\" + STUB_FILENAME);
                    }
                }
                catch (Exception e)
                {
                    // A target that cannot be cleaned is logged, and the loop goes on with the
                    // next one.
                    if (Logger.IsWarnEnabled)
                    {
                        Logger.WarnFormat("DoAfterLaunch: cannot remove the copied files from {0}: {1}", target.URI, e.Message);
                    }
                }
                finally
                {
                    if (wnet != null)
                    {
                        wnet.Disconnect();
                    }
                }
            }
        }

        /// <summary>
        /// Releases the task's files from the cache, as FileTransferTask does.
        /// </summary>
        public override void CleanUp(Hashtable taskParameter)
        {
            ArrayList cached = (ArrayList)taskParameter[Keys.Files];
            String shareFile = taskParameter[Keys.networkShareFile] as String;
            // For a network package, the single share file named by networkShareFile replaces the
            // Files list.
            if ("network".Equals(taskParameter[Keys.packageType]) && shareFile != null)
            {
                cached = new ArrayList();
                cached.Add(new ExeFile(shareFile, String.Empty, 0, String.Empty));
            }
            if (cached == null)
            {
                return;
            }
            lock (downloadedFileCounter)
            {
                foreach (ExeFile file in cached)
                {
                    // An uncounted file counts as one user, so it is removed. E.g. a count of 3
                    // becomes 2, and a count of 1 removes the file from the cache.
                    int users = downloadedFileCounter.ContainsKey(file.Name) ? (int)downloadedFileCounter[file.Name] : 1;
                    if (users <= 1)
                    {
                        downloadedFileCounter.Remove(file.Name);
                        RemoveFile(file.Name);
                    }
                    else
                    {
                        downloadedFileCounter[file.Name] = users - 1;
                    }
                }
            }
        }

        private void Run(RemoteExecutionTarget target, RemoteExecutionTaskInfo info)
        {
            WNetConnection wnet = Connect(target);
            try
            {
                // The connection is made and the directory checked before anything is recorded or
                // copied; a failure here leaves the target out of m_copied.
                target.CheckTargetDirectoryExists(wnet);
                // Recorded before copying, so DoAfterLaunch also cleans a target whose copy failed
                // partway.
                m_copied.Add(target);
                // The third argument is true only for a remote target.
                CopyFilesFromCacheToTarget(target, wnet, wnet != null);

                RemoteExecutionTaskFileIOUtil output = new RemoteExecutionTaskFileIOUtil(Logger);
                output.Taskid = m_taskID.ToString();
                DateTime start, finish;
                // No connection means a local target. Either runner returns int.MinValue for a
                // timeout.
                int exitCode = wnet == null ? RunLocal(target, output, out start, out finish) : RunRemote(target, wnet, output, out start, out finish);
                // A timed-out run gets no exit code in the capture file.
                if (exitCode != int.MinValue)
                {
                    output.setExitcode(exitCode);
                }
                // UTC in the round-trip "o" format, e.g. 2000-01-01T12:00:00.0000000Z.
                output.ProcessStartTime = start.ToUniversalTime().ToString("o");
                output.ProcessFinishTime = finish.ToUniversalTime().ToString("o");

                // The task ID and target URI in the name keep concurrent targets and tasks from
                // writing the same temp file.
                String outputFile = Path.Combine(Path.GetTempPath(), m_taskID + "-" + target.URI + RemoteExecutionTaskConst.OUTPUT_FILE_POSTPENDER + ".xml");
                output.WriteOutputFile(outputFile);
                byte[] zip = output.CreateZipedOutputFileAsLimitedByteArray(outputFile, m_fileLimit);
                // Zipping leaves a .txt copy, and the original when it had to be cut.
                File.Delete(outputFile);
                File.Delete(Path.ChangeExtension(outputFile, RemoteExecutionTaskConst.OUTPUT_FILE_EXTENSION));

                // Standard output comes first. E.g. with a limit of 4000, 3900 characters of
                // output and 500 of errors, only the first 100 error characters are kept.
                String console = output.OutputString + output.ErrorString;
                info.setOutput(exitCode, start, finish, console.Length > m_outputLimit ? console.Substring(0, m_outputLimit) : console, zip);
                // A timeout is a failure whatever the output shows. Otherwise exit code 0 is
                // success, and any other code is failure with the code in the text.
                if (exitCode == int.MinValue)
                {
                    info.setStatus(RemoteExecutionTaskKeys.T_ACTIVITY_FAILURE_CODE, String.Format(NLocalMsg.Get_Exception_String("AG_REMO_EXEC_TIMEOUT"), m_timeout));
                }
                else
                {
                    info.setStatus(exitCode == 0 ? RemoteExecutionTaskKeys.T_ACTIVITY_SUCCESS_CODE : RemoteExecutionTaskKeys.T_ACTIVITY_FAILURE_CODE,
                                   String.Format(NLocalMsg.Get_Exception_String("AG_REMO_EXEC_EXITCODE"), exitCode));
                }
            }
            finally
            {
                if (wnet != null)
                {
                    // Released even when the run or the result handling throws.
                    wnet.Disconnect();
                }
            }
        }

        /// <summary>
        /// Runs the command line on this machine (through cmd.exe, or /bin/sh off Windows) in the
        /// working directory; returns its exit code, or int.MinValue when it ran past the timeout.
        /// </summary>
        private int RunLocal(RemoteExecutionTarget target, RemoteExecutionTaskFileIOUtil output, out DateTime start, out DateTime finish)
        {
            using (Process p = new Process())
            {
                if (Environment.OSVersion.Platform == PlatformID.Unix)
                {
                    p.StartInfo.FileName = "/bin/sh";
                    // Backslashes are doubled before quotes are escaped, so the added escapes are
                    // not doubled again. E.g. echo "a\b" becomes -c "echo \"a\\b\"".
                    p.StartInfo.Arguments = "-c \"" + m_commandLine.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
                }
                else
                {
                    p.StartInfo.FileName = "cmd.exe";
                    p.StartInfo.Arguments = "/c " + m_commandLine;
                }
                p.StartInfo.WorkingDirectory = FileIOHelper.NativePath(target.FullTargetDir);
                // Required for redirecting standard output and error.
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.RedirectStandardError = true;

                // Taken before Start, so the time the process takes to start counts toward the
                // run.
                start = DateTime.Now;
                try
                {
                    p.Start();
                }
                catch (Win32Exception e)
                {
                    // E.g. a missing shell or working directory makes Start throw; the message is
                    // carried into the target's failure.
                    throw new GenericException(NLocalMsg.Get_Exception_String("AG_ERR_REMO_044", 3) + e.Message);
                }
                StringBuilder stdout = new StringBuilder();
                StringBuilder stderr = new StringBuilder();
                // Both streams are drained from the start, so a child filling a pipe buffer does
                // not block and hold up WaitForExit.
                Task[] readers = { Read(p.StandardOutput, stdout), Read(p.StandardError, stderr) };
                // E.g. a timeout of 60 waits 60000 ms.
                bool exited = p.WaitForExit(m_timeout * 1000);
                if (!exited)
                {
                    try
                    {
                        p.Kill();
                    }
                    catch (InvalidOperationException)
                    {
                        // it ended meanwhile
                    }
                }
                finish = DateTime.Now;

                // A child the command left running may keep the output open; what came so far is kept.
                Task.WaitAll(readers, 2000);
                // The readers may still be appending after WaitAll gives up, so the text is read
                // under the same lock.
                lock (stdout)
                {
                    output.OutputString = stdout.ToString();
                }
                lock (stderr)
                {
                    output.ErrorString = stderr.ToString();
                }
                // ExitCode is read only for a process that has exited.
                return exited ? p.ExitCode : int.MinValue;
            }
        }

        private static Task Read(StreamReader reader, StringBuilder text)
        {
            return Task.Run(() =>
            {
                char[] buffer = new char[4096];
                int count;
                // Read returns 0 at the end of the stream, when the process side closes the pipe.
                while ((count = reader.Read(buffer, 0, buffer.Length)) > 0)
                {
                    lock (text)
                    {
                        text.Append(buffer, 0, count);
                    }
                }
            });
        }

        /// <summary>
        /// Runs the command line on a remote target through the stub. The task writes the command
        /// line to RemoteExec.[taskID].cmd in the working directory and starts
        /// "RemoteExecStub.EXE RemoteExec.[taskID] [timeout]" there with ProcessCommand. The stub
        /// runs the command line in its own folder, stops it at the timeout, writes its standard
        /// output and error to .out and .err and, last, .result with the lines ExitCode=n,
        /// StartTime= and FinishTime= (UTC, ISO 8601) and TimedOut=true|false.
        /// </summary>
        private int RunRemote(RemoteExecutionTarget target, WNetConnection wnet, RemoteExecutionTaskFileIOUtil output, out DateTime start, out DateTime finish)
        {
            String name = REMOTE_RESULT_PREFIX + m_taskID;
            String path = target.FullTargetDir + "\\" + name;
            // Must exist before the stub starts, because the stub runs the command line taken from
            // this file.
            File.WriteAllText(path + ".cmd", m_commandLine);

            // A WMI connection with the target's task account is used only to start the stub.
            WMIConnection wmi = new WMIConnection(target.URI, @"root\cimv2", target.TaskDomainAndUserName, Password(target));
            try
            {
                wmi.Connect();
                // m_targetPath is the working directory as the target sees it. E.g. "C:\Work\" and
                // "C:\Work" both give "C:\Work\" plus STUB_FILENAME, and an empty path gives the
                // bare name.
                String stub = (String.IsNullOrEmpty(m_targetPath) ? "" : m_targetPath.TrimEnd('\\') + "\\") + STUB_FILENAME;
                if (Logger.IsDebugEnabled)
                {
                    Logger.DebugFormat("[" + m_threadId + "] RunRemote: starting {0} {1} {2} on {3}", stub, name, m_timeout, target.URI);
                }
                // E.g. "C:\Work\<stub>" RemoteExec.42 60 with the stub path quoted; the call
                // returns once the process is created and does not wait for it.
                new ProcessCommand(wmi).CreateProcess("\"" + stub + "\" " + name + " " + m_timeout);
            }
            finally
            {
                // The stub keeps running on its own; from here on the result is watched only
                // through the file connection.
                wmi.Disconnect();
            }

            // E.g. a 60-second timeout waits up to 90 seconds for .result.
            DateTime deadline = DateTime.Now.AddSeconds(m_timeout + REMOTE_GRACE_SECONDS);
            // The stub writes .result last, so its presence means .out and .err are complete.
            while (!FileIOHelper.FileExists(wnet, path + ".result"))
            {
                if (DateTime.Now > deadline)
                {
                    throw new GenericException(NLocalMsg.Get_Exception_String("AG_REMO_EXEC_NORESULT", 3));
                }
                Thread.Sleep(500);
            }

            Dictionary<String, String> result = new Dictionary<String, String>();
            foreach (String line in File.ReadAllLines(path + ".result"))
            {
                // Lines without '=', or starting with it, are skipped; a repeated key keeps its
                // last value. E.g. "ExitCode = 3" gives "ExitCode" and "3".
                int separator = line.IndexOf('=');
                if (separator > 0)
                {
                    result[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Trim();
                }
            }
            // A missing .out or .err file counts as empty output.
            output.OutputString = FileIOHelper.FileExists(wnet, path + ".out") ? File.ReadAllText(path + ".out") : String.Empty;
            output.ErrorString = FileIOHelper.FileExists(wnet, path + ".err") ? File.ReadAllText(path + ".err") : String.Empty;
            // All four files are removed before parsing, so a malformed result still leaves no
            // stub files behind.
            foreach (String extension in new String[] { ".cmd", ".out", ".err", ".result" })
            {
                FileIOHelper.Delete(wnet, path + extension);
            }

            // The parsed times have Kind Utc, so the ToUniversalTime calls in Run leave them
            // unchanged.
            DateTimeStyles utc = DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal;
            // A missing key throws KeyNotFoundException, which Launch records as this target's
            // failure.
            start = DateTime.Parse(result["StartTime"], CultureInfo.InvariantCulture, utc);
            finish = DateTime.Parse(result["FinishTime"], CultureInfo.InvariantCulture, utc);
            // A case-insensitive "true" in TimedOut returns int.MinValue without reading ExitCode.
            return String.Compare(result["TimedOut"], "true", true) == 0 ? int.MinValue : int.Parse(result["ExitCode"]);
        }

        private WNetConnection Connect(RemoteExecutionTarget target)
        {
            if (target.isLocal)
            {
                // A local target needs no share connection; callers treat null as "local".
                return null;
            }
            // Maps the target's drive with the task account's credentials and connects before
            // returning.
            WNetConnection wnet = new WNetConnection(target.TaskDomainAndUserName, Password(target), target.URI, target.Drive);
            wnet.Connect();
            return wnet;
        }

        private static String Password(RemoteExecutionTarget target)
        {
            // A target without a task account gets a null password.
            return target.TaskAccount == null ? null : target.TaskAccount.Password;
        }

        private void Fail(String ip, String reason)
        {
            RemoteExecutionTarget target = m_TargetList.Find(t => t.URI == ip);
            // An IP without a set-up target is still reported, with no user name.
            RemoteExecutionTaskInfo info = new RemoteExecutionTaskInfo(m_taskID, ip, target == null ? null : target.TaskDomainAndUserName, reason);
            info.setStatus(RemoteExecutionTaskKeys.T_ACTIVITY_FAILURE_CODE, reason);
            CreateActivityResultData(info);
        }
    }
}
