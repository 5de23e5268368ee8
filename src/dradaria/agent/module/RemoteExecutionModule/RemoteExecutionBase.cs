/*
 * Reads a remote execution task's parameter table into fields and a list of per-target settings,
 * then supports the run by fetching files into a local cache or bin folder, picking working
 * credentials for each target, copying files to targets and collecting per-device results into one
 * task result. A derived class overrides Execute. That class needs ParseParameter(Hashtable) to
 * run first, because it fills the file list, target list, task ID, execution type and network
 * share fields that DoBeforeLaunch, the copy methods and GenerateTaskResult read later. Cached
 * files are guarded by named mutexes keyed by file name, and the copy loops lock one static table,
 * so concurrent tasks do not write the same file at the same time. Per-device results build up in
 * activityResultList until GenerateTaskResult packs them into the shared result object.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.Security.AccessControl;
using System.Web;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.IO;
using Microsoft.Win32;

using dradaria.agent.framework;
using dradaria.agent.framework.Timers;
using dradaria.agent.framework.serverproxy;
using dradaria.agent.framework.exception;
using dradaria.agent.framework.util;
using dradaria.agent.module.proxy.rpc;
using dradaria.agent.framework.rpc;
using dradaria.agent.module.tunnel_common;

using Ionic.Zip;

namespace dradaria.agent.module.RemoteExecutionModule
{
    /// <summary>
    /// Holds the state of one task run, so an instance is filled by ParseParameter and then used by
    /// the launch, copy and result methods of that same run.
    /// </summary>
    public class RemoteExecutionBase
    {
        /// <summary>
        /// Keys looked up in the task parameter Hashtable. This class reads KEY_EXECTYPE and
        /// KEY_TARGETIPS itself; the other keys are not read anywhere in this class.
        /// </summary>
        protected const String KEY_EXECTYPE = "RemoteExecutionType";
        protected const String REMOTE_EXECUTION_ITEM_NAME = "RemoteExecutionItemName";
        protected const String KEY_APPLIANCETYPE = "ApplianceType";
        protected const String KEY_FILECOUNT = "FileCount";
        protected const String KEY_SERVERIP = "Server";
        protected const String KEY_SERVERPATH = "RemoteExecutionDownloadServerPath";
        protected const String KEY_PROTOCOL = "Protocol";
        protected const String KEY_TARGETIPS = "TargetIPs";
        protected const String KEY_TIMEOUT = "RemoteExecutionTimeout";
        protected const String KEY_UNIQUEID = "UniqueID"; //Key to identify a particular task's custom info.
        protected const String KEY_WORKINGDIR = "RemoteExecutionWorkingDirectory";
        /// <summary>
        /// Used both as the stub's file name in the cache and on the target, and as the name of the
        /// mutex that guards copying it, so every copy of the stub in any task waits on the same
        /// lock.
        /// </summary>
        protected const String STUB_FILENAME = "RemoteExecStub.EXE";
        protected const String KEY_PORT = "Port";
        protected const String KEY_DEBUGLOG = "RemoteDebugLog";
        protected const String KEY_OVERWRITE = "FileOverwrite";
        protected const String KEY_CLEANUP = "RemoteCleanUp";
        protected const String KEY_COMMANDLINE = "CommandLine";
        protected const String KEY_SCHEDULETYPE = "ScheduleType";
        /// <summary>
        /// Upper bound checked by CopyFilesFromNetworkShareToCache; a list of zero files is
        /// rejected there as well, so the accepted range is 1 to 50.
        /// </summary>
        protected const int MAX_FILECOUNT = 50;
        protected const int MAX_TIMEOUT = 86400;
        protected const String SYS64DIR = "SysWOW64";
        protected const String RESULTS_OUTPUT_LIMIT_SIZE = "ScheduledTasks: Results Output Limit Size";
        protected const String RESULTS_OUTPUT_FILE_UNCOMPRESSEDLIMIT_SIZE = "ScheduledTasks: Results Output File Uncompressed Limit Size";
        protected const String AGENT_ON_EXECUTE_DOWN_TIME = "downtimeDuringExecution";
        protected const char IP_SEPARATOR = ';';
        /// <summary>
        /// Created in the constructor for the runtime type, so log lines carry the derived class's
        /// name.
        /// </summary>
        protected AgentLog Logger;
        /// <summary>
        /// m_userName and m_password come from the agent credentials config in ParseParameter, and
        /// m_domain is set to an empty string there; they are not taken from the task parameters.
        /// </summary>
        protected String m_userName;
        protected String m_password;
        protected String m_domain;
        protected String m_domain_and_user;
        /// <summary>
        /// Accumulates per-device result objects appended by the CreateActivityResultData
        /// overloads; GenerateTaskResult turns this list into the DeviceResults array.
        /// </summary>
        protected ArrayList activityResultList;
        /// <summary>
        /// Shared result object that GenerateTaskResult fills and returns;
        /// SubmitInProgresssRemoteExecutionTaskResult builds its own separate result and leaves
        /// this one alone.
        /// </summary>
        protected T_RemoteExecutionTaskResult remoteExecutionTaskResult;
        /// <summary>
        /// Managed ID of the thread that constructed the instance, used as a log prefix; it is not
        /// updated if later calls run on another thread.
        /// </summary>
        protected int m_threadId;
        /// <summary>
        /// Set in DoBeforeLaunch from the appliance config; when true a helper is fetched into the
        /// bin folder and the stub is not copied to remote targets.
        /// </summary>
        protected bool m_usePsexec;
        /// <summary>
        /// Required parameter read first in ParseParameter; the value "FileTransfer" makes
        /// TargetPath required, and "RemoteControl" enables the status rewrite in
        /// GenerateTaskResult.
        /// </summary>
        private String remoteExecutionType;
        /// <summary>
        /// List of ExeFile entries: a single entry naming the share file in network mode, otherwise
        /// the ArrayList passed in the task parameters under Keys.Files.
        /// </summary>
        protected ArrayList files;
        protected String m_workingDir;
        protected bool m_useNetworkShare;
        protected bool m_useCustomShare;
        /// <summary>
        /// The three network share fields are copied from the first parsed target, because the task
        /// parameters do not carry them directly.
        /// </summary>
        protected String m_taskNetworkShareURL;
        protected String m_taskNetworkShareDomainAndUser;
        protected String m_taskNetworkSharePassword;
        /// <summary>
        /// Read from the parameters only for "FileTransfer" tasks; for other types it keeps its
        /// prior value and is still assigned to every target.
        /// </summary>
        protected String m_targetPath;
        /// <summary>
        /// Left null when TargetIPs is missing, empty, or splits into no addresses, in which case
        /// m_TargetList stays empty.
        /// </summary>
        protected String[] m_targetIPs;
        protected int m_taskID;
        protected String m_scheduleType;
        /// <summary>
        /// Filled by ParseParameter, one entry per address that has a config entry; DoBeforeLaunch
        /// walks it to validate credentials.
        /// </summary>
        protected List<RemoteExecutionTarget> m_TargetList = new List<RemoteExecutionTarget>();
        /// <summary>
        /// Static, so it is shared by every instance in the process; in this class it serves only
        /// as the lock object that serializes the file copy loops.
        /// </summary>
        protected static Hashtable downloadedFileCounter = new Hashtable();

        /// <summary>
        /// Captures the logger, an empty result list, a fresh result object and the creating
        /// thread's ID; no task data is read until ParseParameter runs.
        /// </summary>
        public RemoteExecutionBase()
        {
            Type baseClassType = this.GetType();
            Logger = new AgentLog(log4net.LogManager.GetLogger(baseClassType));
            activityResultList = new ArrayList();
            remoteExecutionTaskResult = new T_RemoteExecutionTaskResult();
            m_threadId = Thread.CurrentThread.ManagedThreadId;
        }

        public int ThreadID
        {
            get { return m_threadId; }
        }

        public int TaskID
        {
            get { return m_taskID; }
            set { m_taskID = value; }
        }

        /// <summary>
        /// Required, non-empty variant: it delegates with allowEmpty false, so the value comes back
        /// trimmed and whitespace-only input throws.
        /// </summary>
        protected void ParseParameter(Hashtable taskParameter, String key, ref String value)
        {
            ParseParameter(taskParameter, key, ref value, false);
        }

        /// <summary>
        /// Parses the parameter.
        /// </summary>
        /// <param name="taskParameter">The task parameter.</param>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        /// <exception cref="MissingParameterException">Thrown when <paramref name="key"/> does not exist
        /// in <paramref name="taskParameter"/>.</exception>
        /// <exception cref="InvalidParameterException">Thrown when <paramref name="allowEmpty"/> is set to false and the value in
        /// <paramref name="taskParameter"/> is empty.</exception>
        protected void ParseParameter(Hashtable taskParameter, String key, ref String value, bool allowEmpty)
        {
            // The cast throws InvalidCastException if the stored value is not a string; only a
            // null (absent key) maps to MissingParameterException.
            String data = (String)taskParameter[key];

            if (data == null)
            {
                throw new MissingParameterException(NLocalMsg.Get_Exception_String("AG_ERR_DEF_002", 2) + ": " + key);
            }

            // With allowEmpty true the value is returned as stored, untrimmed, and may be empty or
            // whitespace.
            if (!allowEmpty)
            {
                data = data.Trim();

                if (String.IsNullOrEmpty(data))
                {
                    throw new InvalidParameterException(NLocalMsg.Get_Exception_String("AG_ERR_DEF_001", 2) + ": " + key);
                }
            }

            value = data;
        }

        /// <summary>
        /// Parses the optional parameter.
        /// </summary>
        /// <param name="taskParameter">The task parameter.</param>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        /// <param name="defaultValue">The default value.</param>
        protected void ParseParameter(Hashtable taskParameter, String key, ref String value, String defaultValue)
        {
            // Optional string: missing, empty or whitespace-only input gives defaultValue;
            // anything else comes back trimmed, e.g. "  zip " yields "zip".
            String data = (String)taskParameter[key];
            if (data != null)
            {
                data = data.Trim();
            }

            value = String.IsNullOrEmpty(data) ? defaultValue : data;
        }

        /// <summary>
        /// Parses the parameter.
        /// </summary>
        /// <param name="taskParameter">The task parameter.</param>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        /// <exception cref="MissingParameterException">- Thrown when <paramref name="key"/> is not present in <paramref name="taskParameter"/>.</exception>
        /// <exception cref="InvalidParameterException"> - Thrown when value for <paramref name="key"/> in <paramref name="taskParameter"/> is empty or cannot be parsed to an integer.</exception>
        protected void ParseParameter(Hashtable taskParameter, String key, ref int value)
        {
            // Required integer: absence, blank text and unparsable text each throw, and the
            // exception message carries the key or the bad text.
            String data = (String)taskParameter[key];

            if (data == null)
            {
                throw new MissingParameterException(NLocalMsg.Get_Exception_String("AG_ERR_DEF_002", 2) + ": " + key);
            }

            data = data.Trim();

            if (String.IsNullOrEmpty(data))
            {
                throw new InvalidParameterException(NLocalMsg.Get_Exception_String("AG_ERR_DEF_001", 2) + ": " + key);
            }

            try
            {
                // Convert.ToInt32 parses " 42 " (already trimmed to "42") as 42; "4x" throws
                // FormatException and "99999999999" throws OverflowException, and both become
                // InvalidParameterException below.
                value = Convert.ToInt32(data);
            }
            catch
            {
                throw new InvalidParameterException(NLocalMsg.Get_Exception_String("AG_ERR_INV_008", 2) + ": " + data);
            }
        }

        /// <summary>
        /// Parses the optional parameter.
        /// </summary>
        /// <param name="taskParameter">The task parameter.</param>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        /// <param name="defaultValue">The default value.</param>
        protected void ParseParameter(Hashtable taskParameter, String key, ref int value, int defaultValue)
        {
            // Optional integer: unlike the required form, bad text does not throw but quietly
            // yields defaultValue, e.g. "12x" or an out-of-range number.
            String data = (String)taskParameter[key];
            if (data != null)
            {
                data = data.Trim();
            }

            if (String.IsNullOrEmpty(data))
            {
                value = defaultValue;
                return;
            }

            try
            {
                value = Convert.ToInt32(data);
            }
            catch
            {
                value = defaultValue;
            }
        }

        /// <summary>
        /// Downloads a file to cache and checks its integrity if a checksum is defined.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="checksum">The checksum.</param>
        protected void DownloadFile(String url, String fileName, String checksum)
        {
            // Builds the request path from url plus a possibly URL-encoded file name.
            string fileandurl = FixTheFileName(url, fileName);
            // The cache folder sits one level above the application base directory, under
            // Keys.AgentCacheDirectory; it is created on first use.
            DirectoryInfo dirInfo = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            DirectoryInfo parent = dirInfo.Parent;
            String baseCacheDir = parent.FullName + "\\" + Keys.AgentCacheDirectory;

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("[" + m_threadId + "] DownloadFile: Will enter lock");
            }

            if (!Directory.Exists(baseCacheDir))
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.DebugFormat("[" + m_threadId + "] DownloadFile: Need to create directory {0}", baseCacheDir);
                }

                Directory.CreateDirectory(baseCacheDir);
            }

            // From here baseCacheDir holds the full path of the cached file, not the folder.
            baseCacheDir = baseCacheDir + "\\" + fileName;

            bool createdNew = false;
            // A named mutex is visible across processes; the requested initial ownership is
            // granted only when this call creates it, otherwise WaitOne blocks until the current
            // holder releases, so one download per file name runs at a time.
            Mutex mutex = new Mutex(true, fileName, out createdNew);

            if (!createdNew)
            {
                mutex.WaitOne();
            }

            try
            {
                // A cached copy that already exists and matches the checksum is reused and no
                // download happens.
                if (CompareFile(baseCacheDir, checksum, 0) == false)
                {
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.DebugFormat("[" + m_threadId + "] DownloadFile: Need to download {0} to {1}", fileandurl, baseCacheDir);
                    }

                    // First attempt; the following checks add at most one retry for a missing file
                    // and one more for a zero-length file.
                    FileDownloader.DownloadFromServer(fileandurl, baseCacheDir);

                        if (!File.Exists(baseCacheDir)) // Check to see if file was downloaded.
                        {
                            if (Logger.IsDebugEnabled)
                            {
                                Logger.DebugFormat("File {0} download failed - retrying", baseCacheDir);
                            }
                            FileDownloader.DownloadFromServer(fileandurl, baseCacheDir);  // Retry once.
                        }

                        // If the file is still absent after the retry, reading Length throws
                        // FileNotFoundException, which the catch below logs and rethrows.
                        FileInfo downloadedFile = new FileInfo(baseCacheDir);
                        if (downloadedFile.Length == 0)
                        {
                            if (Logger.IsDebugEnabled)
                            {
                                Logger.DebugFormat("File {0} size is {1} - retrying download", baseCacheDir, downloadedFile.Length); 
                            }
                            FileDownloader.DownloadFromServer(fileandurl, baseCacheDir); // Retry once.
                            downloadedFile.Refresh();

                            if (downloadedFile.Length > 0)
                            {
                                if (Logger.IsDebugEnabled)
                                {
                                    Logger.DebugFormat("File {0} successfully downloaded.", baseCacheDir); 
                                }
                            }
                            else
                            {
                                if (Logger.IsWarnEnabled)
                                {
                                    Logger.WarnFormat("Downloaded file {0} size is:{1}", baseCacheDir, downloadedFile.Length);
                                }
                            }
                        }

                    // Final gate: a missing file or checksum mismatch throws GenericException.
                    // With an empty checksum, existence alone passes, so a zero-length file after
                    // the last retry is accepted and only logged as a warning.
                    if (!CompareFile(baseCacheDir, checksum, 0))
                    {
                        if (Logger.IsDebugEnabled)
                        {
                            Logger.DebugFormat("[" + m_threadId + "] DownloadFile: Unable to read checksum or checksum does not match for: {0}.", baseCacheDir);
                        }
                        throw new GenericException(NLocalMsg.Get_Exception_String("AG_ERR_REME_012", 3)+" "+ baseCacheDir);
                    }
                }
            }
            catch (Exception e)
            {
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error("[" + m_threadId + "] DownloadFile", e);
                }

                // Rethrow keeps the original exception and stack for the caller; the mutex is
                // still released in finally.
                throw;
            }
            finally
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.DebugFormat("DownloadFile: Release the mutex");
                }

                // Released in finally so waiting downloads of the same name can proceed even after
                // a failure.
                mutex.ReleaseMutex();
                mutex.Close();

                if (Logger.IsDebugEnabled)
                {
                    Logger.DebugFormat("DownloadFile: Mutex released.");
                }
            }
        }

        /// <summary>
        /// Returns url followed by the file name, URL-encoding the name unless it contains a space,
        /// e.g. "a&amp;b.exe" becomes "a%26b.exe" while "my file.exe" is appended unchanged.
        /// </summary>
        private string FixTheFileName(string url, string fileName)
        {
            string fullDownloadPath = url + fileName;

            // Names with spaces are left raw because HttpUtility.UrlEncode would turn each space
            // into "+" rather than "%20".
            if (!(fileName.Contains(" ")))  //HttpUtility.UrlEncode spaces with "+" instead of %20.
            {
                string fixedFileName = HttpUtility.UrlEncode(fileName); 
                fullDownloadPath = url + fixedFileName;
            }
            return fullDownloadPath;
        }

        /// <summary>
        /// Downloads a file to cache.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <param name="fileName">Name of the file.</param>
        protected void DownloadFile(String url, String fileName)
        {
            // Unconditional variant: no cache check, no checksum verification and no retry, it
            // always calls the download while holding the per-name mutex.
            string fileandurl = FixTheFileName(url, fileName);

            DirectoryInfo dirInfo = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            DirectoryInfo parent = dirInfo.Parent;
            String baseCacheDir = parent.FullName + "\\" + Keys.AgentCacheDirectory;

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("[" + m_threadId + "] DownloadFile: Will enter lock");
            }

            if (!Directory.Exists(baseCacheDir))
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.DebugFormat("[" + m_threadId + "] DownloadFile: Need to create directory {0}", baseCacheDir);
                }

                Directory.CreateDirectory(baseCacheDir);
            }

            baseCacheDir = baseCacheDir + "\\" + fileName;
            bool createdNew = false;
            Mutex mutex = new Mutex(true, fileName, out createdNew);

            if (!createdNew)
            {
                mutex.WaitOne();
            }

            try
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.DebugFormat("[" + m_threadId + "] DownloadFile: Need to download {0} to {1}", fileandurl, baseCacheDir);
                }

                FileDownloader.DownloadFromServer(fileandurl, baseCacheDir);
            }
            catch (Exception e)
            {
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error("[" + m_threadId + "] DownloadFile", e);
                }

                throw;
            }
            finally
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.DebugFormat("DownloadFile: Release the mutex");
                }

                mutex.ReleaseMutex();
                mutex.Close();

                if (Logger.IsDebugEnabled)
                {
                    Logger.DebugFormat("DownloadFile: Mutex released.");
                }
            }
        }

        protected void DownloadFileToBin(String url, String fileName, String checksum, long fileSize)
        {
            // A leading slash is added to the path, e.g. "tools/x.exe" becomes "/tools/x.exe".
            String httpUrl = "/" + url;

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("[" + m_threadId + "] DownloadFileToBin: Will enter lock");
            }

            // Target is the agent's bin folder rather than the cache folder, but the mutex is
            // still keyed only by file name, so it shares a lock with any cache file of the same
            // name.
            String localFilePath = Utility.GetBinFolder() + "\\" + fileName;

            bool createdNew = false;
            Mutex mutex = new Mutex(true, fileName, out createdNew);

            if (!createdNew)
            {
                mutex.WaitOne();
            }

            try
            {
                // Unlike DownloadFile, the expected size is passed on, so a local file must match
                // both checksum and length to be reused.
                if (CompareFile(localFilePath, checksum, fileSize) == false)
                {
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.DebugFormat("[" + m_threadId + "] DownloadFileToBin: Need to download {0} to {1}", httpUrl, localFilePath);
                    }

                    FileDownloader.DownloadFromServer(httpUrl, localFilePath);

                    // A single attempt is made; a file that still fails the checksum or size test
                    // raises GenericException.
                    if (CompareFile(localFilePath, checksum, fileSize) == false)
                    {
                        if (Logger.IsDebugEnabled)
                        {
                            Logger.DebugFormat("[" + m_threadId + "] DownloadFileToBin: Unable to read checksum or checksum does not match for: {0}.", localFilePath);
                        }
                        throw new GenericException(NLocalMsg.Get_Exception_String("AG_ERR_REME_012", 3) + " " + localFilePath);
                    }
                }
            }
            catch (Exception e)
            {
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error("[" + m_threadId + "] DownloadFileToBin", e);
                }

                throw;
            }
            finally
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.DebugFormat("DownloadFileToBin: Release the mutex");
                }

                mutex.ReleaseMutex();
                mutex.Close();

                if (Logger.IsDebugEnabled)
                {
                    Logger.DebugFormat("DownloadFileToBin: Mutex released.");
                }
            }
        }

        /// <summary>
        /// Returns true when the file exists and either no hash is given, the hash helper returns
        /// null, or the hash matches and the size matches when fileSize is non-zero; a missing file
        /// or any exception gives false.
        /// </summary>
        private bool CompareFile(String filePath, String hash, long fileSize)
        {
            if (Logger.IsDebugEnabled)
            {
                if (fileSize > 0)
                {
                    Logger.DebugFormat("CompareFile: Server checksum for {0} is \"{1}\", Server file size is \"{2}\"", filePath, hash, fileSize);
                }
                else
                {
                    Logger.DebugFormat("CompareFile: Server checksum for {0} is \"{1}\"", filePath, hash);
                }
            }

            Boolean result = false;
            String localHash = null;
            try
            {
                // A missing file is logged as an error and returns false, which makes the callers
                // download it.
                if (File.Exists(filePath))
                {
                    // A null, empty or whitespace-only expected hash means no check is needed, so
                    // mere existence counts as a match.
                    if (String.IsNullOrEmpty(hash))
                    {
                        if (Logger.IsDebugEnabled)
                        {
                            Logger.Debug("CompareFile: File does not require checksum matching.");
                        }

                        result = true;
                    }
                    else if (String.IsNullOrEmpty(hash.Trim()))
                    {
                        if (Logger.IsDebugEnabled)
                        {
                            Logger.Debug("CompareFile: File does not require checksum matching.");

                        }

                        result = true;
                    }
                    else
                    {
                        // The file's SHA-1 comes from SHA1Helper; dashes are stripped from both
                        // sides and the comparison ignores case, so "AB-CD" matches "abcd".
                        String localhashstring = SHA1Helper.encodeFile(filePath);

                        if (localhashstring != null)
                        {
                            localHash = localhashstring.Replace("-", "");
                            hash = hash.Replace("-", "");
                            if (Logger.IsDebugEnabled)
                            {
                                Logger.Debug("CompareFile: Local  file checksum is: " + localHash);
                               
                            }

                            if (Logger.IsDebugEnabled)
                            {
                                Logger.Debug("CompareFile: Server file checksum is: " + hash);

                            }
                            if (String.Compare(hash, localHash, true) == 0)
                            {
                                if (Logger.IsDebugEnabled)
                                {
                                    Logger.Debug("CompareFile: Checksum matches.");
                                }

                                // A fileSize of 0 skips the length check; DownloadFile always
                                // passes 0, DownloadFileToBin passes the configured size.
                                if (fileSize == 0) //Not required
                                {
                                    result = true;
                                }
                                else
                                {
                                    FileInfo f = new FileInfo(filePath);
                                    long localfileSize = f.Length;
                                    if (Logger.IsDebugEnabled)
                                    {
                                        Logger.Debug("CompareFile: File size is " + localfileSize);
                                    }
                                    // A length mismatch leaves result false even though the hash
                                    // matched.
                                    if (localfileSize == fileSize)
                                    {
                                        if (Logger.IsDebugEnabled)
                                        {
                                            Logger.Debug("CompareFile: File size matches.");
                                        }
                                        result = true;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A null hash is treated as a match, so a file that cannot be read
                            // right now is assumed valid rather than downloaded again.
                            if (Logger.IsDebugEnabled)
                            {
                                Logger.Debug("SHA1Helper.encodeFile() returned null, suppose this means file is in use");
                            }

                            //Suppose this need to be set to true, otherwise it would return false and the download would be attempted again,
                            //but this time the download would fail because the file is also being accessed by PSTools instance.
                            result = true;
                        }
                    }

                    
                }
                else
                {
                    
                    if (Logger.IsErrorEnabled)
                    {
                        Logger.ErrorFormat("CompareFile: File not found {0}.", filePath);
                    }
                }
            }
            catch(Exception e)
            {
                // Any exception while hashing or reading the size is logged and the method returns
                // false.
                if (Logger.IsErrorEnabled)
                {
                    Logger.ErrorFormat("CompareFile: Failed to get checksum for file {0}. Error Message = {1}", filePath, e.Message);
                }
            }

            return result;
        }

        /// <summary>
        /// Removes the file.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        protected void RemoveFile(String fileName)
        {
            // Builds the same cache path as DownloadFile, so the mutex below is the one a
            // concurrent download of this name holds; removal waits until that download finishes.
            DirectoryInfo dirInfo = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            DirectoryInfo parent = dirInfo.Parent;
            String baseCacheDir = parent.FullName + "\\" + Keys.AgentCacheDirectory + "\\" + fileName;
            bool createdNew = false;
            Mutex mutex = new Mutex(true, fileName, out createdNew);

            if (!createdNew)
            {
                mutex.WaitOne();
            }

            try
            {
                // Deleting a file that is not there is skipped, so removing twice is harmless.
                if (File.Exists(baseCacheDir))
                {
                    File.Delete(baseCacheDir);
                }
            }
            catch (Exception e)
            {
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error("[" + m_threadId + "] RemoveFile", e);
                }

                // Deletion errors are logged and rethrown after the finally block frees the mutex.
                throw;
            }
            finally
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.DebugFormat("RemoveFile: Release the mutex");
                }

                mutex.ReleaseMutex();
                mutex.Close();

                if (Logger.IsDebugEnabled)
                {
                    Logger.DebugFormat("RemoveFile: Mutex released.");
                }
            }
        }

        /// <summary>
        /// Parses the Remote Execution parameters.
        /// </summary>
        /// <param name="taskParameter">The task parameter.</param>
        protected virtual void ParseParameter(Hashtable taskParameter)
        {
            // The execution type is parsed before anything else, so a missing or blank value
            // throws before the parameters are even logged.
            ParseParameter(taskParameter, KEY_EXECTYPE, ref remoteExecutionType);
            // Logs every parameter with passwords masked; this call never throws.
            LogAllTaskParameters(taskParameter);
            // Credentials come from the agent's own config, not from the task parameters, and the
            // domain is always cleared.
            m_userName = CredentialsConfig.Instance.AgentUserName;
            m_password = CredentialsConfig.Instance.AgentPassword;
            m_domain = String.Empty;
            // TaskID is required and must parse as an int, otherwise the exception propagates to
            // the caller.
            ParseParameter(taskParameter, "TaskID", ref m_taskID);

            try
            {
                string tempPackageType = "";
                // A missing or blank packageType throws inside this try and is caught below, which
                // selects the non-network path.
                ParseParameter(taskParameter, Keys.packageType, ref tempPackageType);
                // The comparison is case-sensitive, so "Network" selects the non-network path.
                m_useNetworkShare = tempPackageType.Equals("network");
            }
            catch
            {
                //If not specified, use zip.
                m_useNetworkShare = false;
            }

            if (m_useNetworkShare == true)
            {
                String networkShareFile = String.Empty;
                // In network mode the share file name is required and its absence propagates as
                // MissingParameterException.
                ParseParameter(taskParameter, Keys.networkShareFile, ref networkShareFile);
                // The single file entry has length 0 and an empty digest, so no size or checksum
                // data exists for it.
                ExeFile fileObj = new ExeFile(networkShareFile, "network file", 0, String.Empty);
                files = new ArrayList();
                files.Add(fileObj);

                String tmpUseCustomShare = String.Empty;
                ParseParameter(taskParameter, "useCustomNetworkShare", ref tmpUseCustomShare);
                
                // Boolean.Parse accepts "true" or "false" in any case; other text throws
                // FormatException, which is not caught here.
                m_useCustomShare = Boolean.Parse(tmpUseCustomShare);
         
            }
            else
            {
                // The cast yields null if the key is absent and throws InvalidCastException if the
                // value is not an ArrayList.
                files = (ArrayList)taskParameter[Keys.Files];
                m_useCustomShare = false;
            }

            try
            {
                String providedIPs = null;
                ParseParameter(taskParameter, KEY_TARGETIPS, ref providedIPs);
                m_targetIPs = providedIPs.Split(new char[] { IP_SEPARATOR }, StringSplitOptions.RemoveEmptyEntries);
                // Throwing here lands in the outer catch, which sets m_targetIPs to null, so the
                // method returns normally with no targets.
                if (m_targetIPs == null || m_targetIPs.Length == 0)
                {
                    throw new InvalidParameterException(NLocalMsg.Get_Exception_String("AG_ERR_INV_019", 2) + ": " + providedIPs);
                }
                else
                {
                    try
                    {
                        // Only "FileTransfer" tasks require TargetPath; the match is exact and
                        // case-sensitive.
                        if (remoteExecutionType.Equals("FileTransfer"))
                        {
                            ParseParameter(taskParameter, Keys.TargetPath, ref m_targetPath);
                        }
                        // Per-target settings keyed by address; the cast throws if the value has
                        // another type, and that is caught by the inner catch.
                        Dictionary<string, Dictionary<string, string>> configs = (Dictionary<string, Dictionary<string, string>>) taskParameter[Keys.TargetConfigs];
                        foreach (String ip in m_targetIPs)
                        {
                            // An address without an entry in configs throws KeyNotFoundException;
                            // the inner catch logs it and ends the loop, keeping targets added so
                            // far and dropping the rest, while m_targetIPs still lists them all.
                            RemoteExecutionTarget tmpTarget = new RemoteExecutionTarget(ip, configs[ip]);

                            // Each target receives the shared target path and share flag before
                            // its path helpers run.
                            tmpTarget.TargetPath = m_targetPath;
                            tmpTarget.setDriveAndDir();

                            tmpTarget.UseNetworkShare = m_useNetworkShare;
                            tmpTarget.SetTargetUNCPath();
                            tmpTarget.SetFullTargetDirectory();

                            // Pseudo hack.  MVLD doesn't pass additional parameters needed for network share
                            // ... use the first target as a default value to get CUSTOM data (if needed)
                            if (m_useNetworkShare && m_taskNetworkShareURL == null)
                            {
                                m_taskNetworkShareURL = tmpTarget.networkShareURL;
                                m_taskNetworkShareDomainAndUser = tmpTarget.NetworkShareDomainAndUserName;
                                m_taskNetworkSharePassword = tmpTarget.NetworkShareAccount.Password;
                                
                            }

                            // A target is added only after all its setup calls succeed.
                            m_TargetList.Add(tmpTarget);
                        }   // foreach
                    }
                    catch (Exception e)
                    {
                        if (Logger.IsErrorEnabled)
                        {
                            Logger.ErrorFormat("ParseParameter: Error: {0}", e.ToString());
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Reached on a missing TargetIPs value or an empty split; the file list and share
                // settings parsed above remain in place.
                m_targetIPs = null;
            }
        }

        /// <summary>
        /// Writes each parameter at Info level, choosing a format by value type; the outer catch
        /// swallows any error so logging never fails the task.
        /// </summary>
        private void LogAllTaskParameters(Hashtable taskParameter)
        {
            try
            {
                if (Logger.IsInfoEnabled)
                {
                    Logger.InfoFormat("Remote Execution task received with the following parameters:");

                    foreach (object key in taskParameter.Keys)
                    {
                        string paramName = key as string;
                        object paramValue = taskParameter[key];

                        if (paramValue != null)
                        {
                            // The SSH password is logged as asterisks of the same length, e.g.
                            // "abc" as "***"; an empty one is not logged at all.
                            if (paramName != null && paramName.Equals("SSHPassword"))
                            {
                                string val = paramValue as string;
                                if (!string.IsNullOrEmpty(val))
                                {
                                    int paddingCount = val.Length;
                                    string maskedVal = new string('*', paddingCount);
                                    Logger.InfoFormat("tunnelInfo.SSHPassword = {0}", maskedVal);
                                }
                                continue;
                            }

                            // The "as" tests pick the first matching shape: string array,
                            // ArrayList of files, nested dictionary, or else the value's ToString.
                            string[] arrayItems = paramValue as string[];
                            ArrayList arrayListItems = paramValue as ArrayList;
                            Dictionary<string, Dictionary<string, string>> dictionaryItems = paramValue as Dictionary<string, Dictionary<string, string>>;

                            if (arrayItems != null)
                            {
                                Logger.InfoFormat("{0} = {1}", key.ToString(), StringArrayToString(arrayItems));                                
                            }
                            else if (arrayListItems != null)
                            {
                                StringBuilder filesToLog = new StringBuilder();
                                filesToLog.Append(key);
                                filesToLog.AppendLine(":");
                                filesToLog.AppendLine(FilesArrayListToString(arrayListItems));
                                Logger.Info(filesToLog.ToString());
                            }
                            else if (dictionaryItems != null)
                            {
                                LogDictionary(dictionaryItems);
                            }
                            else
                            {
                                // Values whose ToString is not overridden log as their type name.
                                Logger.InfoFormat("{0} = {1}", key.ToString(), taskParameter[key].ToString());
                            }
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Logs each outer key and then its inner pairs, skipping null values and masking the
        /// network share and task passwords.
        /// </summary>
        private void LogDictionary(Dictionary<string, Dictionary<string, string>> items)
        {
            try
            {
                Dictionary<string, string> innerItems;

                foreach (string key in items.Keys)
                {
                    Logger.InfoFormat("{0}:", key);

                    innerItems = items[key];

                    if (innerItems != null)
                    {
                        foreach (string innerKey in innerItems.Keys)
                        {
                            if (innerItems[innerKey] != null)
                            {
                                if (innerKey.Equals(Keys.networkSharePassword) || innerKey.Equals(Keys.taskPassword))
                                {
                                    Logger.InfoFormat("\t{0}=(password received)", innerKey);
                                }
                                else
                                {
                                    Logger.InfoFormat("\t{0}={1}", innerKey, innerItems[innerKey].ToString());
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Simple routine to format a simple array of strings for logging
        /// </summary>
        /// <param name="Items">Name of the Array, used for logging</param>
        /// <returns>Formated string</returns>
        private static string StringArrayToString(string[] Items)
        {
            // Quotes and joins the items with a trailing separator, e.g. {"a","b"} gives "\"a\",
            // \"b\", ".
            StringBuilder ret = new StringBuilder();
            foreach (string item in Items)
            {
                ret.AppendFormat("\"{0}\", ", item);
            }

            return ret.ToString();
        }

        /// <summary>
        /// Convert a list of ExeFile instances to a string that can be logged
        /// </summary>
        /// <param name="List">ArrayList of type ExeFile</param>
        /// <returns>Contents of ExeFile</returns>
        private static String FilesArrayListToString(ArrayList List)
        {
            // Entries that are not ExeFile are skipped; checksum and file type lines appear only
            // when they are non-empty.
            String str = "";

            using (System.IO.StringWriter sw = new System.IO.StringWriter())
            {
                foreach (Object obj in List)
                {
                    ExeFile file = obj as ExeFile;

                    if (file != null)
                    {
                        sw.WriteLine("Filename: {0}", file.Name.ToString());
                        sw.WriteLine("  - Size: \"{0}\"", file.Length);

                        if (!String.IsNullOrEmpty(file.Digest))
                        {
                            sw.WriteLine("  - Checksum: \"{0}\"", file.Digest);
                        }

                        if (!String.IsNullOrEmpty(file.FileType))
                        {
                            sw.WriteLine("  - FileType: \"{0}\"", file.FileType);
                        }
                    }
                }

                str = sw.ToString();
            }

            return str;
        }

        /// <summary>
        /// Validates the credentials of the given target.
        /// </summary>
        /// <param name="target">The target.</param>
        protected void ValidateCredentials(RemoteExecutionTarget target)
        {
            // Chooses target.TaskAccount: the first provided account that passes the check, else
            // the probe credentials on non-standalone agents, else a LocalSystem placeholder on
            // standalone agents or when no probe credentials exist.
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("ValidateCredentials start");
            }

            if (target.TaskAccounts.Count == 0)
            {
                if (Logger.IsErrorEnabled)
                {
                    Logger.ErrorFormat("ValidateCredentials: No Credentials provided for {0}.", target.URI);
                }
            }
            else
            {
                // Accounts are tried in list order and the loop stops at the first success, so
                // earlier entries win over later ones.
                foreach (NetworkCredential account in target.TaskAccounts)
                {
                    if (checkSingleCredential(target, account))
                    {
                        target.TaskAccount = account;
                        if (Logger.IsDebugEnabled)
                        {
                            Logger.DebugFormat("ValidateCredentials: Setting {0} as preferred credentials on {1}", account.UserName, target.URI);
                        }
                        break;
                    }
                }
            }

            // A null TaskAccount here means no provided account worked, or none was given; the
            // flag records that the provided credentials failed.
            if (target.TaskAccount == null)
            {
                target.providedCredsFailed = true;
                // since all the credentials provided failed, try using the default probe creds. 
                if (ApplianceConfig.Instance.DeployType != ApplianceConfig.AgentDeployType.STANDALONEAGENT && target.ProbeConfiguredCredentials != null)
                {
                    if (Logger.IsErrorEnabled)
                    {
                        Logger.ErrorFormat("Testing probe credentials for {0}.", target.URI);
                    }

                    if (checkSingleCredential(target, target.ProbeConfiguredCredentials))
                    {
                        target.TaskAccount = target.ProbeConfiguredCredentials;
                        if (Logger.IsDebugEnabled)
                        {
                            Logger.DebugFormat("ValidateCredentials: Setting {0} as preferred credentials on {1}", target.ProbeConfiguredCredentials.UserName, target.URI);
                        }
                    }
                }
                else
                {
                    // standlalone agents will default to local system..
                    if (Logger.IsErrorEnabled)
                    {
                        Logger.ErrorFormat("Defaulting to LocalSystem account for {0}.", target.URI);
                    }
                    // A credential with null user name and password is what this method uses for
                    // LocalSystem.
                    target.TaskAccount = new NetworkCredential(null, (String)null);
                }
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("ValidateCredentials end");
            }

        }

        /// <summary>
        /// Returns true when the credential works on the target: local targets test impersonation,
        /// remote ones open and close a connection to FullTargetDir. A null credential or any
        /// exception gives false.
        /// </summary>
        private bool checkSingleCredential(RemoteExecutionTarget target, NetworkCredential credentials)
        {
            WNetConnection wnet = null;
            bool success = false;

            if (credentials == null)
            {
                return false;
            }

            try
            {
                String username = credentials.UserName;

                // Domain and user are joined for the connection, e.g. domain "CORP" and user
                // "admin" give "CORP\admin".
                if (!string.IsNullOrEmpty(credentials.Domain))
                {
                    username = credentials.Domain + "\\" + username;
                }

                // The remote application will not be running on locally so we can avoid specifying a path such as \\machine\c$\new_path.
                if (target.isLocal)
                {
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.DebugFormat("ValidateCredentials: Testing if user {0} has access.", username);
                    }

                    // For a local target no share path is involved, so the check only asks whether
                    // the account can be impersonated.
                    using (Impersonator i = new Impersonator(credentials.Domain, credentials.UserName, credentials.Password))
                    {
                        if (i.IsValidUser())
                        {
                            success = true;
                        }
                    }
                }
                else
                {
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.DebugFormat("ValidateCredentials: Testing if user {0} has access to {1}.", username, target.FullTargetDir);
                    }

                    // Connecting and immediately disconnecting proves access to the target
                    // directory without leaving the connection open.
                    wnet = new WNetConnection(username, credentials.Password, target.FullTargetDir);

                    wnet.Connect();
                    wnet.Disconnect();

                    success = true;
                }
            }
            catch(Exception e)
            {
                if (Logger.IsWarnEnabled)
                {
                    Logger.WarnFormat("ValidateCredentials: Username {0} unable to connect to {1}. Error: {2}", credentials.UserName, target.FullTargetDir, e.ToString());

                }
            }
            finally
            {
                // If an exception struck between Connect and Disconnect, the connection is still
                // closed here.
                if (wnet != null && wnet.Connected)
                {
                    wnet.Disconnect();
                    wnet = null;
                }
            }

            return success;
        }

        /// <summary>
        /// Does the setup required before starting stub process.
        /// </summary>
        protected virtual void DoBeforeLaunch()
        {
            // Reads the m_usePsexec flag, fetches its helper into the bin folder when set, then
            // picks working credentials for every parsed target; a failed download throws before
            // any target is checked.
            m_usePsexec = ApplianceConfig.Instance.IsUsingPsexec;

            if (m_usePsexec)
            {
                //Check for psexec and download
                DownloadFileToBin(ApplianceConfig.Instance.PsexecDownloadURL, ApplianceConfig.Instance.PsexecFileName, ApplianceConfig.Instance.PsexecFileDigest, ApplianceConfig.Instance.PsexecFileSize);
            }

            // Each target's TaskAccount is settled here, before the launch hooks run.
            foreach (RemoteExecutionTarget target in m_TargetList)
            {
                ValidateCredentials(target);
            }
        }

        /// <summary>
        /// Launches the remote stub process for the given target.
        /// </summary>
        protected virtual void Launch()
        {

        }

        /// <summary>
        /// Does any post launch actions.
        /// </summary>
        protected virtual void DoAfterLaunch()
        {

        }

        /// <summary>
        /// Executes the specified Remote Execution task.
        /// </summary>
        /// <param name="taskParameter">The task parameter.</param>
        /// <returns></returns>
        public virtual T_RemoteExecutionTaskResult Execute(Hashtable taskParameter)
        {
            // The base class has no run logic; calling it without an override always throws.
            throw new Exception("Derived Classes must override");
        }

        /// <summary>
        /// Records a result for a target with no user name, which becomes the LocalSystem name in
        /// the record.
        /// </summary>
        protected void CreateActivityResultData(String targetIP, uint statusCode, String description)
        {
            CreateActivityResultData(targetIP, null, statusCode, description);
        }

        protected void CreateActivityResultData(String targetIP, String username, uint statusCode, String description)
        {
            String result;

            // A status of 0 is labelled success and anything else failed, but that label appears
            // only in the debug log; the record stores the code as text, e.g. 5 becomes "5".
            if (statusCode == 0)
            {
                result = dradaria.agent.framework.util.RemoteExecutionTaskKeys.T_ACTIVITY_SUCCESS;
            }
            else
            {
                result = dradaria.agent.framework.util.RemoteExecutionTaskKeys.T_ACTIVITY_FAILED;
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat("CreateActivityResultData(\"{0}\", \"{1}\", \"{2}\")", targetIP, String.Format("{0}/{1}", statusCode, result), description);
            }

            // Stores a T_ActivityResult2 entry, which is the type GenerateTaskResult casts the
            // list to.
            T_ActivityResult2 activityResult = new T_ActivityResult2();
            activityResult.DeviceURI = targetIP;

            // REMO-7677 - if username is not provided then we use LocalSystem
            if (string.IsNullOrEmpty(username))
            {
                username = RemoteExecutionTaskKeys.LOCAL_SYSTEM;
            }
            activityResult.Username = username;

            activityResult.Status = Convert.ToString(statusCode);
            activityResult.Message = description;
            activityResultList.Add(activityResult);
        }

        /// <summary>
        /// Sends one in-progress report for a single device straight to the data sender, separate
        /// from the final result; errors are logged and not rethrown.
        /// </summary>
        protected void SubmitInProgresssRemoteExecutionTaskResult(RemoteExecutionTaskInfo remoteExecutionTaskInfoLocal)
        {
            try
            {
                // This local result object is distinct from the field of the same name, so the
                // final task result is not changed.
                T_RemoteExecutionTaskResult remoteExecutionTaskResult = new T_RemoteExecutionTaskResult();
                remoteExecutionTaskResult.RemoteExecutionTaskID = remoteExecutionTaskInfoLocal.getTaskId();
                remoteExecutionTaskResult.Status = RemoteExecutionTaskKeys.REMOTE_EXECUTION_TASK_IN_PROGRESS;
                remoteExecutionTaskResult.StatusMessage = RemoteExecutionTaskKeys.EMPTY_MESSAGE;

                ArrayList tempForDeviceResults = new ArrayList();
                T_ActivityResult3 activityResult = new T_ActivityResult3();
                activityResult.DeviceURI = remoteExecutionTaskInfoLocal.getTargetIP();
                activityResult.Username = remoteExecutionTaskInfoLocal.getUserName();
                activityResult.Status = remoteExecutionTaskInfoLocal.getStatusString();
                activityResult.Message = remoteExecutionTaskInfoLocal.getDescription();
                // The in-progress record always carries the success return code, whatever the
                // device status string says.
                activityResult.return_code = RemoteExecutionTaskKeys.T_ACTIVITY_SUCCESS_CODE;
                tempForDeviceResults.Add(activityResult);

                if (tempForDeviceResults.Count > 0)
                {
                    remoteExecutionTaskResult.DeviceResults = (T_ActivityResult[])tempForDeviceResults.ToArray(typeof(T_ActivityResult));
                }

                if (Logger.IsDebugEnabled)
                { Logger.DebugFormat("SubmitInProgresssActivityResultData( \"{0}\", \"{1}\", \"{2}\", \"{3}\", \"{4}\"  ) ", remoteExecutionTaskInfoLocal.getTargetIP(), remoteExecutionTaskInfoLocal.getUserName(), remoteExecutionTaskInfoLocal.getStatusString(), remoteExecutionTaskInfoLocal.getDescription(), remoteExecutionTaskInfoLocal.getTaskId()); }

                ArrayList tempForData = new ArrayList();
                tempForData.Add(remoteExecutionTaskResult);
                DTOResponse response = new DTOResponse((T_RemoteExecutionTaskResult[])tempForData.ToArray(typeof(T_RemoteExecutionTaskResult)),
                    remoteExecutionTaskInfoLocal.getTaskId()
                );

                // The response is queued under the task ID rather than returned to the caller.
                DataSender.getInstance().EnqueueForSubmit(response, remoteExecutionTaskInfoLocal.getTaskId());
            }
            catch (Exception e)
            {
                if (Logger.IsErrorEnabled)
                {
                    Logger.ErrorFormat("SubmitInProgresssActivityResultData: Failed to create activity result data: {0} ", e.Message);
                }
            }
        }

        /// <summary>
        /// Builds the richer T_ActivityResult3 record from a task info object, adding output,
        /// optional capture file, return code and UTC start and finish times.
        /// </summary>
        protected void CreateActivityResultData(RemoteExecutionTaskInfo remoteExecutionTaskInfo)
        {
            String result;

            if (remoteExecutionTaskInfo.getStatusCode() == 0)
            {
                result = dradaria.agent.framework.util.RemoteExecutionTaskKeys.T_ACTIVITY_SUCCESS;
            }
            else
            {
                result = dradaria.agent.framework.util.RemoteExecutionTaskKeys.T_ACTIVITY_FAILED;
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat("CreateActivityResultData(\"{0}\", \"{1}\", \"{2}\")", remoteExecutionTaskInfo.getTargetIP(), String.Format("{0}/{1}", remoteExecutionTaskInfo.getStatusCode(), result), remoteExecutionTaskInfo.getDescription());
            }

            T_ActivityResult3 activityResult = new T_ActivityResult3();
            activityResult.DeviceURI = remoteExecutionTaskInfo.getTargetIP();

            // REMO-7677 - if username is not provided then we use LocalSystem
            if (string.IsNullOrEmpty(remoteExecutionTaskInfo.getUserName()))
            {
                // The default user name is written back into the info object, so the caller sees
                // LocalSystem afterwards.
                remoteExecutionTaskInfo.setUserName(RemoteExecutionTaskKeys.LOCAL_SYSTEM);
            }
            activityResult.Username = remoteExecutionTaskInfo.getUserName();

            activityResult.Status = Convert.ToString(remoteExecutionTaskInfo.getStatusCode());
            activityResult.Message = remoteExecutionTaskInfo.getDescription();

            try
            {
                // A failure anywhere in this block is logged and leaves the remaining fields
                // unset, but the record is still added below.
                activityResult.limited_output = remoteExecutionTaskInfo.getLimitedOutput();
                // The capture file is attached only when the info object says the zip should be
                // submitted.
                if (remoteExecutionTaskInfo.ShouldWeSubmitZipFile())
                {
                    activityResult.output_capture_file = remoteExecutionTaskInfo.getOutputCaptureFile();
                }
                // int.MinValue marks an unset return code and is reported as 1.
                if (remoteExecutionTaskInfo.getReturnCode() != int.MinValue)
                {
                    activityResult.return_code = remoteExecutionTaskInfo.getReturnCode();
                }
                else
                {
                    activityResult.return_code = 1;
                }

                // Times are converted to UTC before they go into the record.
                activityResult.start_time = remoteExecutionTaskInfo.getStartTime().ToUniversalTime(); ;
                activityResult.finish_time = remoteExecutionTaskInfo.getFinishTime().ToUniversalTime();
            }
            catch (Exception e)
            {
                if (Logger.IsErrorEnabled)
                {
                    Logger.ErrorFormat("CreateActivityResultData: Failed to get data for remote execution task: {0} ", e.Message);
                }
            }

            activityResultList.Add(activityResult);



        }

        /// <summary>
        /// Packs the collected results into the shared result object, marks the task completed and
        /// returns that same object, so repeated calls refill and return one instance.
        /// </summary>
        public virtual T_RemoteExecutionTaskResult GenerateTaskResult()
        {
            // For remote control tasks that use the remote control tunnel feature, modify the task status
            // message if SSH tunnel is not available and we are going to use the alternative tunnel
            try
            {
                // The rewrite below applies only to "RemoteControl" tasks with an alternative
                // tunnel active for this task ID; any error in it is logged and the result is
                // built anyway.
                if (this.remoteExecutionType.Equals("RemoteControl"))
                {
                    if (TunnelManager.Instance.isAlternativeTunnelActive(m_taskID))
                    {
                        foreach (T_ActivityResult2 result in this.activityResultList)
                        {
                            // Entries with status "999" are never rewritten.
                            if (!result.Status.Equals(Convert.ToString(999)))
                            {
                                // A non-zero status whose message is not one of the four listed
                                // connectivity failures is turned into success with the tunnel
                                // message, e.g. status "5" with "Access denied" becomes "0".
                                if (!result.Status.Equals("0") &&
                                    !result.Message.Equals("Failed RSM connectivity test.  This could be because RSM has been removed or misconfigured.") &&
                                    !result.Message.Equals("Failed Remote Desktop connectivity test.  This could be because Remote Desktop has been disabled or misconfigured.") &&
                                    !result.Message.Equals("Failed VNC connectivity test.  This could be because VNC has been removed or misconfigured.") &&
                                    !result.Message.Equals("Remote application did not respond."))
                                {
                                    Logger.Debug("Modifying status message: " + result.Message + " status: " + result.Status);
                                    result.Status = "0";
                                    result.Message = "The SSH tunnel is not available will use alternative tunnel.";
                                    Logger.Debug("Modifyed to status message: " + result.Message + " status: " + result.Status);
                                }
                            }
                            else
                            {
                                Logger.Debug("Not modifying status message: " + result.Message + " status: " + result.Status);
                            }
                        }
                    }
                }
            }
            catch (Exception e1)
            {
                Logger.Error(" *** ERROR: Failed to modify activity result list:" + e1.Message);
            }
            
            

            // Status is set to completed regardless of the per-device outcomes, which travel in
            // DeviceResults.
            remoteExecutionTaskResult.RemoteExecutionTaskID = m_taskID;
            remoteExecutionTaskResult.Status = RemoteExecutionTaskKeys.REMOTE_EXECUTION_TASK_COMPLETED;
            remoteExecutionTaskResult.StatusMessage = RemoteExecutionTaskKeys.EMPTY_MESSAGE;
            remoteExecutionTaskResult.DeviceResults = null;

            // DeviceResults stays null when no results were recorded.
            if (activityResultList.Count != 0)
            {
                activityResultList.ToArray(typeof(T_ActivityResult2));
                remoteExecutionTaskResult.DeviceResults = (T_ActivityResult2[])activityResultList.ToArray(typeof(T_ActivityResult2));
            }

            // Debug-only dump of the result; its own catch means the log can never break result
            // generation.
            if (Logger.IsDebugEnabled)
            {
                try
                {
                    StringBuilder deviceResultsToLog = new StringBuilder();
                    deviceResultsToLog.AppendLine("RemoteExecutionBase.GenerateTaskResult():");
                    deviceResultsToLog.AppendLine(" - T_RemoteExecutionTaskResult.RemoteExecutionTaskID: " + remoteExecutionTaskResult.RemoteExecutionTaskID);
                    deviceResultsToLog.AppendLine(" - T_RemoteExecutionTaskResult.Status: " + remoteExecutionTaskResult.Status);
                    deviceResultsToLog.AppendLine(" - T_RemoteExecutionTaskResult.StatusMessage: " + remoteExecutionTaskResult.StatusMessage);
                    deviceResultsToLog.AppendLine(" - T_RemoteExecutionTaskResult.RemoteExecutionTaskID: " + remoteExecutionTaskResult.RemoteExecutionTaskID);
                    deviceResultsToLog.AppendLine(" - T_RemoteExecutionTaskResult.DeviceResults:");
                    foreach (T_ActivityResult deviceResult in remoteExecutionTaskResult.DeviceResults)
                    {
                        T_ActivityResult2 theResult = deviceResult as T_ActivityResult2;
                        deviceResultsToLog.AppendFormat("   - DeviceURI={0}, Status={1}, Message={2}.", theResult.DeviceURI, theResult.Status, theResult.Message);
                    }
                    Logger.Debug(deviceResultsToLog.ToString());
                }
                catch { }
            }

            return remoteExecutionTaskResult;
        }

        /// <summary>
        /// Hook for derived classes; the base version does nothing.
        /// </summary>
        public virtual void CleanUp(Hashtable taskParameter)
        {

        }

        /// <summary>
        /// Copies the files from stub cache to target.
        /// </summary>
        /// <param name="target">The target IP.</param>
        /// <param name="wnetConnection">The wnet connection.</param>
        /// <param name="copyRemoteExecStub">if set to <c>true</c> [copy remote exec stub].</param>
        protected void CopyFilesFromCacheToTarget(RemoteExecutionTarget target, WNetConnection wnetConnection, bool copyRemoteExecStub)
        {
            // A null connection means the target is this machine, so plain file copies are used
            // instead of the connection-aware helper.
            bool isLocal = wnetConnection == null;

            if (Logger.IsDebugEnabled)
            {
                if (isLocal)
                {
                    Logger.Debug("About to copy files to: " + target.FullTargetDir);
                }
                else
                {
                    Logger.DebugFormat("About to copy files to: {0} on {1}", target.FullTargetDir, target.IP);
                }
            }

            String drive = target.Drive;
            String remoteDir = "";

            if (String.IsNullOrEmpty(target.workDir))
            {
                remoteDir = "\\\\" + target.IP + "\\" + drive;
            }
            else
            {
                remoteDir = "\\\\" + target.IP + "\\" + drive + "\\" + target.workDir ;
            }

            DirectoryInfo dirInfo = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            DirectoryInfo diParent = dirInfo.Parent;
            // This is the folder above the base directory; the cache subfolder is appended per
            // file below.
            String baseCacheDir = diParent.FullName;

            if (copyRemoteExecStub)
            {
                // The stub is copied only when requested and only if m_usePsexec is off or the
                // target is local.
                if (!m_usePsexec || isLocal)
                {
                    //Copy stub
                    bool createdNew = false;
                    // The shared stub mutex means only one stub copy runs at a time across tasks.
                    Mutex stubMutex = new Mutex(true, STUB_FILENAME, out createdNew);

                    if (!createdNew)
                    {
                        stubMutex.WaitOne();
                    }

                    try
                    {
                        String stubFilePath = baseCacheDir + "\\" + Keys.AgentCacheDirectory + "\\" + STUB_FILENAME;

                        if (isLocal)
                        {
                            String stubTargetFilePath = target.Drive + ":\\" + target.workDir + "\\" + STUB_FILENAME;

                            if (Logger.IsDebugEnabled)
                            {
                                Logger.DebugFormat("[" + m_threadId + "] CopyFiles(): Copy file. Source = {0}. Target = {1}.", stubFilePath, stubTargetFilePath);
                            }

                            // Local copies overwrite an existing file.
                            File.Copy(stubFilePath, stubTargetFilePath, true);
                        }
                        else
                        {
                            String stubTargetFilePath = remoteDir + @"\" + STUB_FILENAME;

                            if (Logger.IsDebugEnabled)
                            {
                                Logger.DebugFormat("[" + m_threadId + "] CopyFiles(): Copy file. Source = {0}. Target = {1}.", stubFilePath, stubTargetFilePath);
                            }

                            FileIOHelper.Copy(wnetConnection, stubFilePath, stubTargetFilePath);
                        }
                    }
                    finally
                    {
                        // Released in finally so a failed stub copy does not block later copies.
                        stubMutex.ReleaseMutex();
                        stubMutex.Close();
                    }
                }
            }

            // Copies of the task's files are serialized across all instances in the process
            // through the static lock; a failed copy throws and ends the loop.
            lock (downloadedFileCounter)
            {
                for (int count = 0; count < files.Count; count++)
                {
                    ExeFile exe = (ExeFile)files[count];
                    String filepath = baseCacheDir + "\\" + Keys.AgentCacheDirectory + "\\" + exe.Name;

                    if (isLocal)
                    {
                        // Local targets use a drive-letter path, e.g. drive "C" and workDir "Work"
                        // give "C:\Work\" followed by the file name.
                        String targetPath = target.Drive + ":\\" + target.workDir + "\\" + exe.Name;

                        if (Logger.IsDebugEnabled)
                        {
                            Logger.DebugFormat("[" + m_threadId + "] CopyFiles(): Copy file. Source = {0}. Target = {1}.", filepath, targetPath);
                        }

                        File.Copy(filepath, targetPath, true);
                    }
                    else
                    {
                        String targetPath = remoteDir + @"\" + exe.Name;

                        if (Logger.IsDebugEnabled)
                        {
                            Logger.DebugFormat("[" + m_threadId + "] CopyFiles(): Copy file. Source = {0}. Target = {1}.", filepath, targetPath);
                        }

                        FileIOHelper.Copy(wnetConnection, filepath, targetPath);
                    }
                }
            }
        }

        /// <summary>
        /// Pulls every listed file from the task's network share into the local cache using the
        /// share credentials taken from the first target.
        /// </summary>
        protected void CopyFilesFromNetworkShareToCache()
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat("About to copy files from network share: {0}", m_taskNetworkShareURL);
            }

            // The file count must be between 1 and MAX_FILECOUNT, otherwise
            // InvalidParameterException is thrown before any connection is made.
            if (files.Count == 0 || files.Count > MAX_FILECOUNT)
            {
                throw new InvalidParameterException(NLocalMsg.Get_Exception_String("AG_CPP_REMO_020", 2) + ": " + files.Count.ToString());
            }

            // A share path ending in a backslash is rejected because the code below appends its
            // own separator.
            if (!String.IsNullOrEmpty(m_taskNetworkShareURL) && m_taskNetworkShareURL.EndsWith("\\"))
            {
                //REMO-7070
                //We can't have a trailing backslash on the network share URL, so fail the task here.
                throw new InvalidParameterException(NLocalMsg.Get_Exception_String("AG_ERR_REMO_049", 2));
            }

            // Connect runs before the try, so a failed connection throws without the Disconnect
            // below.
            WNetConnection wnetConnection = new WNetConnection(m_taskNetworkShareDomainAndUser, m_taskNetworkSharePassword, m_taskNetworkShareURL);
            wnetConnection.Connect();

            // Source paths are the share path, a backslash and the file name, e.g. "\\srv\pkg" and
            // "a.exe" give "\\srv\pkg\a.exe".
            String remoteSharePath = m_taskNetworkShareURL + @"\";

            DirectoryInfo dirInfo = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            DirectoryInfo diParent = dirInfo.Parent;
            String baseCacheDir = diParent.FullName;

            try
            {
                // Uses the same static lock as CopyFilesFromCacheToTarget, so filling the cache
                // and copying from it never overlap within the process.
                lock (downloadedFileCounter)
                {
                    for (int count = 0; count < files.Count; count++)
                    {
                        ExeFile file = (ExeFile)files[count];
                        String sourcePath = remoteSharePath + file.Name;
                        String filepath = baseCacheDir + "\\" + Keys.AgentCacheDirectory + "\\" + file.Name;
                        if (Logger.IsDebugEnabled)
                        {
                            Logger.DebugFormat("[" + m_threadId + "] CopyFiles(): Copy file. Source = {0}. Target = {1}.", sourcePath, filepath);
                        }

                        // Each file lands in the cache folder under its own name; the first
                        // failure throws out of the loop and the remaining files are not copied.
                        FileIOHelper.CopyFromShare(wnetConnection, sourcePath, filepath);
                    }
                }
            }
            finally
            {
                // Disconnected also when a copy fails, e.g. a file missing on the share.
                wnetConnection.Disconnect();
            }
        }
    }
}
