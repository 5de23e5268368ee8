/*
 * Describes one machine that commands will run on: its address, the credentials used to reach it,
 * and the directory to work in. The constructor decodes and parses the network share, task and
 * probe credentials into NetworkCredential objects. Callers then pick a TaskAccount and set
 * TargetPath. SetFullTargetDirectory checks whether the address is the local host, derives the
 * drive and working directory, and stores the full directory that CheckTargetDirectoryExists and
 * FullTargetDir read, so it must run first. SetTargetUNCPath reuses the remote drive and directory
 * from that same step, and IP and IsValid resolve host names through DNS.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using dradaria.agent.framework;
using dradaria.agent.framework.cache;
using dradaria.agent.framework.util;
using dradaria.agent.framework.exception;
using System.Net;
using System.Net.Sockets;

namespace dradaria.agent.module.RemoteExecutionModule
{
    public class RemoteExecutionTarget
    {
        #region VARIABLES
        /// <summary>
        /// Share name used as the remote drive when TargetPath has no drive letter, so the work
        /// happens below the remote Windows folder.
        /// </summary>
        private const String ADMIN = "ADMIN$";
        private const String SYS32DIR = "system32";
        private const String SYS64DIR = "SysWOW64";
        private static String BACKSLASH = @"\";
        private static Char SPLIT_STR = '\\';
        /// <summary>
        /// Host name or IP text given by the caller; UNC paths and DNS lookups are built from it.
        /// </summary>
        private string m_targetURI;
        /// <summary>
        /// Lazily filled by the IP getter; an empty value means "not resolved yet" or "resolution
        /// failed".
        /// </summary>
        private string m_targetIP;
        private string m_targetUNC;
        private bool m_useNetworkShare;
        private string m_networkShareURL;// netowrk share machine name "/ip address"
        private NetworkCredential m_networkShareAccount; // network share credentials
        /// <summary>
        /// The network share user name exactly as given (after any base64 decoding), with its
        /// domain prefix kept.
        /// </summary>
        private string m_networkShareDomainUserName;
        /// <summary>
        /// Parsed in order from the comma-separated task user and password lists.
        /// </summary>
        private List<NetworkCredential> m_agentProbeAccounts; // list of task credentials to use
        private NetworkCredential m_agentProbePreferredAccount; // preferred account
        private string m_taskDomainUserName;
        private bool m_providedCredsFailed;
        /// <summary>
        /// Read from CredentialsConfig; stays null when no agent user name is configured.
        /// </summary>
        private NetworkCredential m_probeDefaultAccount; // probe account to fall back on
        private bool m_64Bit;
        private bool m_isLocal;
        /// <summary>
        /// Share name such as "ADMIN$" or "D$", filled by SetRemoteDriveAndDir.
        /// </summary>
        private string m_remoteDrive;
        private string m_remoteWorkingDirectory;
        /// <summary>
        /// Single drive letter without a colon, filled by SetLocalDriveAndDir.
        /// </summary>
        private string m_localDrive;
        private string m_localWorkingDirectory;
        private string m_targetPath;
        /// <summary>
        /// Built by SetFullTargetDirectory and then read by CheckTargetDirectoryExists; it stays
        /// null until that call.
        /// </summary>
        private string m_fullTargetDir;

        protected AgentLog Logger;

        /// <summary>
        /// Both are overwritten on every read of IsValid, so InvalidMessage only reflects the
        /// latest check.
        /// </summary>
        private string _InvalidMessage = null;
        private bool _IsValid = false;
        #endregion VARIABLES

        #region CONSTRUCTOR

        private RemoteExecutionTarget()
        {
        }

        /// <summary>
        /// Builds all credential sets. Each user name and password pair is first decoded as base64;
        /// if either fails with FormatException, both are used as given. If either part of a pair
        /// is null or empty, that pair is skipped.
        /// </summary>
        public RemoteExecutionTarget(string targetURI,
                           string networkShareURL,
                           string networkShareAccountUserName,
                           string networkShareAccountPassword,
                           string agentProbeAccountUserName,
                           string agentProbeAccountPassword)
        {
            m_targetURI = targetURI;
            m_targetIP = ("");
            m_networkShareURL = networkShareURL;
            m_networkShareDomainUserName = "";
            // The logger must exist before the credential parsing below, which writes debug output
            // through it.
            Logger = new AgentLog(log4net.LogManager.GetLogger(GetType()));

            // Network share username/password & domain -- accept either base 64 encoded or not.
            if (!string.IsNullOrEmpty(networkShareAccountUserName) && !string.IsNullOrEmpty(networkShareAccountPassword))
            {
                try
                {
                    string nUser = Utility.Base64DecodeUTF8(networkShareAccountUserName);
                    string nPass = Utility.Base64DecodeUTF8(networkShareAccountPassword);

                    networkShareAccountUserName = nUser;
                    networkShareAccountPassword = nPass;
                }
                catch (System.FormatException)
                {
                    // Send in non-base64 string
                }
                if (networkShareAccountUserName.Contains(BACKSLASH))
                {
                    m_networkShareDomainUserName = networkShareAccountUserName;
                    string[] pieces = networkShareAccountUserName.Split(SPLIT_STR);
                    m_networkShareAccount = new NetworkCredential(pieces[1], networkShareAccountPassword, pieces[0]);
                }
                else
                {
                    m_networkShareDomainUserName = networkShareAccountUserName;
                    m_networkShareAccount = new NetworkCredential(networkShareAccountUserName, networkShareAccountPassword);
                }

                if (Logger.IsDebugEnabled)
                {
                    Logger.DebugFormat("RemoteExecutionTarget: Network Share username: {0}", m_networkShareAccount.UserName);
                }
            }
            else
            {
                // When no share credentials are given, an empty credential is stored, so
                // NetworkShareAccount is not null after construction.
                m_networkShareAccount = new NetworkCredential(null, (string)null);
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug(@"RemoteExecutionTarget: No Network Share credentials found.");
                }
            }

            m_agentProbePreferredAccount = null;
            m_agentProbeAccounts = new List<NetworkCredential>();
            m_taskDomainUserName = "";

            if (!string.IsNullOrEmpty(agentProbeAccountUserName) && !string.IsNullOrEmpty(agentProbeAccountPassword))
            {

                try
                {
                    string nUser = Utility.Base64DecodeUTF8(agentProbeAccountUserName);
                    string nPass = Utility.Base64DecodeUTF8(agentProbeAccountPassword);

                    // Should be successful, system store values are base64encoded
                    agentProbeAccountUserName = nUser;
                    agentProbeAccountPassword = nPass;
                }
                catch (System.FormatException)
                {
                    // Send in non-base64 string
                }

                // Both lists are comma separated and paired by position. For example, users
                // "DOM\a,b" with passwords "p1,p2" give (a, p1, domain DOM) and (b, p2), so each
                // user name needs a password at the same index.
                string[] userNames = agentProbeAccountUserName.Split(',');
                string[] passwords = agentProbeAccountPassword.Split(',');

                if (userNames.Length == 0)
                {
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug(@"RemoteExecutionTarget: no task credentials found.");
                    }
                }

                for (int i = 0; i < userNames.Length; i++)
                {
                    if (userNames[i].Contains(BACKSLASH))
                    {
                        string[] pair = userNames[i].Split(SPLIT_STR);
                        m_agentProbeAccounts.Add(new NetworkCredential(pair[1], passwords[i], pair[0]));
                        if (Logger.IsDebugEnabled)
                        {
                            Logger.DebugFormat("RemoteExecutionTarget: Adding task username: {0}", pair[1]);
                        }
                    }
                    else
                    {
                        m_agentProbeAccounts.Add(new NetworkCredential(userNames[i], passwords[i]));
                        if (Logger.IsDebugEnabled)
                        {
                            Logger.DebugFormat("RemoteExecutionTarget: Adding task username: {0}", userNames[i]);
                        }
                    }
                }
            }

            // support probe username and password
            string ProbeUserName = CredentialsConfig.Instance.AgentUserName;
            // The probe password is used as read and is not run through base64 decoding as the
            // task and share passwords are.
            string ProbePassword = CredentialsConfig.Instance.AgentPassword;

            // if empty then no default credentials
            if (!string.IsNullOrEmpty(ProbeUserName))
            {
                if (ProbeUserName.Contains(BACKSLASH))
                {
                    string[] probePair = ProbeUserName.Split(SPLIT_STR);
                    m_probeDefaultAccount = new NetworkCredential(probePair[1], ProbePassword, probePair[0]);
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.DebugFormat("RemoteExecutionTarget: Found probe username: {0}", probePair[1]);
                    }
                }
                else
                {
                    m_probeDefaultAccount = new NetworkCredential(ProbeUserName, ProbePassword);
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.DebugFormat("RemoteExecutionTarget: Found probe username: {0}", ProbeUserName);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the five values from the dictionary by key; a missing key throws
        /// KeyNotFoundException from the indexer before the main constructor runs.
        /// </summary>
        public RemoteExecutionTarget(string uri, Dictionary<string, string> target)
            : this(uri,
                   target[Keys.NetworkShareURL],
                   target[Keys.networkShareUserName],
                   target[Keys.networkSharePassword],
                   target[Keys.taskUserName],
                   target[Keys.taskPassword])
        {
        }
        #endregion CONSTRUCTOR

        #region PROPERTIES
        public string URI
        {
            get
            {
                return m_targetURI;
            }
            set
            {
                m_targetURI = value;
            }
        }

        public string IP
        {
            get
            {
                if (m_targetIP == "" || m_targetIP == null || m_targetIP == string.Empty)
                {
                    try
                    {
                        // IP Address passed?
                        IPAddress result = null;

                        if (!IPAddress.TryParse(m_targetURI, out result))
                        {
                            // host name passed, retrieve IP from DNS
                            IPAddress[] IPs = Dns.GetHostAddresses(m_targetURI);
                            m_targetIP = IPs[0].ToString();  // Grab the first IPAddress
                        }

                        else
                        {
                            m_targetIP = m_targetURI;
                        }
                    }
                    catch (Exception)
                    {
                        m_targetIP = string.Empty;
                    }
                }
                return m_targetIP;
            }
        }
        public string networkShareURL
        {
            get
            {
                return m_networkShareURL;
            }
        }
        // network share account and may be different then task accounts and probe
        public NetworkCredential NetworkShareAccount
        {
            get
            {
                return m_networkShareAccount;
            }
        }
        // returns list of all task credentials (acount/passwd pairs)
        public List<NetworkCredential> TaskAccounts
        {
            get
            {
                return m_agentProbeAccounts;
            }
        }
        // contains the configured probe account credentials
        public NetworkCredential ProbeConfiguredCredentials
        {
            get
            {
                return m_probeDefaultAccount;
            }
        }
        // the task account to use; setting it also sets the
        // domain\username string of that account
        public NetworkCredential TaskAccount
        {
            get
            {
                return m_agentProbePreferredAccount;
            }
            set
            {
                m_agentProbePreferredAccount = value; // this is the task account to use
                m_taskDomainUserName = m_agentProbePreferredAccount.UserName; // set username w/o domain

                if (!String.IsNullOrEmpty(m_agentProbePreferredAccount.Domain))
                {
                    m_taskDomainUserName = m_agentProbePreferredAccount.Domain + @"\" + m_taskDomainUserName; // add domain
                }
            }
        }
        public string NetworkShareDomainAndUserName
        {
            get
            {
                return m_networkShareDomainUserName;
            }
        }
        public String TaskDomainAndUserName
        {
            get
            {
                return m_taskDomainUserName;
            }
        }
        /// <summary>
        /// Re-checks the target on every read and records why it failed in InvalidMessage. Text
        /// that parses as an IP is accepted only if the parsed address prints back exactly as
        /// given. Text that does not parse is treated as a host name and is valid when DNS returns
        /// at least one address.
        /// </summary>
        public bool IsValid
        {
            get
            {

                try
                {
                    IPAddress result = IPAddress.Parse(m_targetURI);
                    // Any input that parses but whose canonical text differs is rejected, rather
                    // than being passed on to DNS.
                    if (result.ToString() != m_targetURI)
                    {
                        _InvalidMessage = "Invalid IP address: " + m_targetURI;
                        _IsValid = false;
                    }
                    else
                    {
                        _InvalidMessage = null;
                        _IsValid = true;
                    }

                }
                catch
                {
                    IPAddress[] IPs = null;
                    try
                    {
                        IPs = Dns.GetHostAddresses(m_targetURI);
                        if (IPs != null && IPs.Length > 0)
                        {
                            _InvalidMessage = null;
                            _IsValid = true;
                        }
                        else
                        {
                            _InvalidMessage = "DNS did not resolved any IP addresses for the host " + m_targetURI;
                            _IsValid = false;
                        }
                    }
                    catch (SocketException)
                    {
                        // SocketException is the usual failure when a name cannot be resolved, so
                        // it gets its own message; any other error reports the exception text.
                        _InvalidMessage = "Could not resolve the host name " + m_targetURI;
                        _IsValid = false;
                    }
                    catch (Exception e)
                    {
                        _IsValid = false;
                        _InvalidMessage = e.Message;
                    }
                }

                return _IsValid;
            }
        }


        public string InvalidMessage
        {
            get
            {
                return _InvalidMessage;
            }
        }

        public bool UseNetworkShare
        {
            get
            {
                return m_useNetworkShare;
            }
            set
            {
                m_useNetworkShare = value;
            }
        }
        public string TargetPath
        {
            get
            {
                return m_targetPath;
            }
            set
            {
                m_targetPath = value;
            }
        }
        public bool OS_64Bit
        {
            get
            {
                return m_64Bit;
            }

            set
            {
                m_64Bit = value;
            }
        }
        /// <summary>
        /// Set by setIsLocal during setDriveAndDir; workDir and Drive choose between the local and
        /// remote values by reading it.
        /// </summary>
        public bool isLocal
        {
            get
            {
                return m_isLocal;
            }
            set
            {
                m_isLocal = value;
            }
        }

        /// <summary>
        /// The setter writes the local or the remote field depending on isLocal at that moment, so
        /// isLocal must already be correct before a value is assigned.
        /// </summary>
        public string workDir
        {
            get
            {
                if (isLocal)
                {
                    return m_localWorkingDirectory;
                }
                return m_remoteWorkingDirectory;
            }
            set
            {
                if (isLocal)
                {
                    m_localWorkingDirectory = value;
                }
                else
                {
                    m_remoteWorkingDirectory = value;
                }
            }
        }
        public string Drive
        {
            get
            {
                if (isLocal)
                {
                    return m_localDrive;
                }
                return m_remoteDrive;
            }
        }
        public bool providedCredsFailed
        {
            get
            {
                return m_providedCredsFailed;
            }
            set
            {
                m_providedCredsFailed = value;
            }
        }

        #endregion PROPERTIES

        /// <summary>
        /// Recomputes whether the target is local and derives the drive and directory from
        /// TargetPath, then builds the directory path. For example, remote host "host1" with
        /// TargetPath "D:\tools" gives "\\host1\D$\tools". Locally, the system folder
        /// "C:\Windows\system32" gives "C:\Windows\system32".
        /// </summary>
        public string SetFullTargetDirectory()
        {
            setDriveAndDir();

            if (isLocal)
            {
                m_fullTargetDir = m_localDrive + @":\" + m_localWorkingDirectory;
            }
            else
            {
                m_fullTargetDir = @"\\" + URI + @"\" + m_remoteDrive + (m_remoteWorkingDirectory == "" ? "" : @"\" + m_remoteWorkingDirectory);
            }
            // A single trailing backslash is removed. For example, local TargetPath "D:\" gives
            // working directory "", and "D:\" is trimmed to "D:". An empty result would fail this
            // index check.
            if (m_fullTargetDir[m_fullTargetDir.Length - 1] == '\\')
            {
                m_fullTargetDir = m_fullTargetDir.Remove(m_fullTargetDir.Length - 1);
            }
            return m_fullTargetDir;
        }

        /// <summary>
        /// Works on the path stored by SetFullTargetDirectory. It creates the directory through the
        /// given connection only when the directory is missing and a TargetPath was set. Without a
        /// TargetPath, a missing directory is left alone.
        /// </summary>
        public void CheckTargetDirectoryExists(WNetConnection wnetConnection)
        {
            if (!FileIOHelper.DirectoryExists(wnetConnection, m_fullTargetDir) && !string.IsNullOrEmpty(m_targetPath))
            {
                try
                {
                    FileIOHelper.CreateDiretory(wnetConnection, m_fullTargetDir);
                    //give some time before getting the FileList after creating directory
                    Thread.Sleep(5000);
                }
                catch (Exception e)
                {
                    if (Logger.IsErrorEnabled)
                    {
                        this.Logger.ErrorFormat("Launch: Exception caught when remotely create directory {0}. Error = {1}", m_fullTargetDir, e.Message);
                    }
                    // Creation errors are logged and rethrown as GenericException, built from
                    // localized message text plus the directory and the original error.
                    throw new GenericException(NLocalMsg.Get_Exception_String("AG_ERR_REMO_034", 2) + m_fullTargetDir + NLocalMsg.Get_Exception_String("AG_ERR_CMN_003",3) + "= " + e.Message);
                }
            }
        }

        public string TargetUNC
        {
            get
            {
                return m_targetUNC;
            }
        }
        public string FullTargetDir
        {
            get
            {
                return m_fullTargetDir;
            }
        }

        public string SetTargetUNCPath()
        {
            if (UseNetworkShare)
            {
                m_targetUNC = URI;      // New Rmotecmd widget no longer parses out netork share information
            }
            else
            {
                m_targetUNC = @"\\" + IP + (string.IsNullOrEmpty(m_remoteDrive) ? "" : @"\" + m_remoteDrive) + (string.IsNullOrEmpty(m_remoteWorkingDirectory) ? "" : @"\" + m_remoteWorkingDirectory) + @"\";
            }

            return m_targetUNC;
        }

        /// <summary>
        /// The local check must come first, because it decides which of the two path parsers fills
        /// in the drive and directory.
        /// </summary>
        public void setDriveAndDir()
        {
            setIsLocal();
            if (m_isLocal)
            {
                SetLocalDriveAndDir();
            }
            else
            {
                SetRemoteDriveAndDir();
            }
        }
        /// <summary>
        /// A TargetPath without a colon is placed under system32 on the ADMIN$ share. For example,
        /// null gives "system32" and "scripts" gives "system32\scripts". A path with a colon uses
        /// its first character plus "$" as the share, so "D:\tools\bin" gives "D$" and "tools\bin".
        /// </summary>
        private void SetRemoteDriveAndDir()
        {
            if (m_targetPath == null || m_targetPath.IndexOf(':') == -1)
            {
                m_remoteDrive = ADMIN;
                m_remoteWorkingDirectory = SYS32DIR + (m_targetPath == null ? "" : @"\" + m_targetPath);
            }
            else
            {
                m_remoteDrive = m_targetPath[0] + "$";
                // Everything up to and including the first colon is dropped, and one leading
                // backslash is then removed.
                m_remoteWorkingDirectory = m_targetPath.Remove(0, m_targetPath.IndexOf(':') + 1);

                if (m_remoteWorkingDirectory.Length > 0 && m_remoteWorkingDirectory[0] == '\\')
                {
                    m_remoteWorkingDirectory = m_remoteWorkingDirectory.Remove(0, 1);
                }

            }

        }
        /// <summary>
        /// The Windows system folder; where the runtime has none (Mono on Linux gives ""), the
        /// Windows default stands in for it.
        /// </summary>
        private static string SystemDirectory
        {
            get { return String.IsNullOrEmpty(Environment.SystemDirectory) ? @"C:\Windows\system32" : Environment.SystemDirectory; }
        }

        /// <summary>
        /// Without a drive letter, the work happens below the system folder. For example,
        /// "C:\Windows\system32" gives drive "C" and directory "Windows\system32", and TargetPath
        /// "scripts" gives "Windows\system32\scripts".
        /// </summary>
        private void SetLocalDriveAndDir()
        {
            if (m_targetPath == null)
            {
                m_localDrive = SystemDirectory.Substring(0, 1);
                m_localWorkingDirectory = SystemDirectory.Substring(3);
            }
            else
            {
                if (m_targetPath.IndexOf(':') == -1)
                {
                    m_localDrive = SystemDirectory.Substring(0, 1);
                    m_localWorkingDirectory = SystemDirectory.Substring(3) + @"\" + m_targetPath;
                }
                else
                {
                    m_localDrive = m_targetPath.Substring(0, 1);
                    // This expects "X:\rest"; a path of only "X:" gives the drive root, as on a
                    // remote target, and "X:rest" loses its first character.
                    m_localWorkingDirectory = m_targetPath.Substring(Math.Min(3, m_targetPath.Length));
                }
            }
        }
        /// <summary>
        /// Marks the target as local when its resolved IP is the local host. If that check throws,
        /// each address DNS returns for the cached IP text is tried instead, stopping at the first
        /// local one. Exceptions from that second lookup are not caught here.
        /// </summary>
        private void setIsLocal()
        {
            // See if we are targeting the local machine or remote
            bool isLocal = false;
            try
            {
                isLocal = Utility.IsLocalHost(IP);
            }
            catch //if DNS not setup correctly then GetHostAddresses will fail
            {
                IPAddress[] addressList = Dns.GetHostAddresses(m_targetIP.ToString());
                if (addressList != null && addressList.Length > 0)
                {
                    foreach (IPAddress tmpAddress in addressList)
                    {
                        isLocal = Utility.IsLocalHost(tmpAddress.ToString());
                        if (isLocal)
                        {
                            break;
                        }
                    }
                }
            }

            m_isLocal = isLocal;
        }
    }
}
