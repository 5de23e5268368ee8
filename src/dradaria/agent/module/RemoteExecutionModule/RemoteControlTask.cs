/*
 * Runs a remote-control task against one or more target hosts. ParseParameter reads the task
 * hashtable and may send tunnel setup or shutdown events. Execute then calls
 * TestServerAvailability (skipped for Disconnect tasks), DoBeforeLaunch, Launch, DoAfterLaunch and
 * GenerateTaskResult, in that order. For each target, Launch or PsexecLaunch copies the stub, a
 * helper, the stub config, an optional private key and the listed files into a working folder,
 * starts the stub and waits for its result file. That file holds a numeric code, which
 * ProcessRCStatusReturn turns into a result recorded with CreateActivityResultData. The targets
 * share the local staging folder named by m_uniqueID and one stopwatch that bounds the waiting,
 * and each run ends with file cleanup.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using dradaria.agent.framework;
using dradaria.agent.framework.rpc;
using dradaria.agent.framework.exception;
using dradaria.agent.framework.serverproxy;
using dradaria.agent.framework.util;
using dradaria.agent.framework.wmi.common;
using dradaria.agent.framework.xmpp;
using dradaria.agent.module.tunnel_common.io;
using RemoteControl;

namespace dradaria.agent.module.RemoteExecutionModule
{
	/// <summary>
	/// Credentials (m_domain_and_user, m_password, m_userName), m_usePsexec, m_threadId, key names
	/// such as KEY_TIMEOUT, and the helpers CreateActivityResultData and GenerateTaskResult are
	/// inherited, because this class does not declare them.
	/// </summary>
	class RemoteControlTask : RemoteExecutionBase
	{

		#region public constants

		/// <summary>
		/// Values matched against m_strRCType. TestServerAvailability skips its port probe for VNC
		/// and Remote Support Manager, and for Web it reads a banner before closing the socket.
		/// </summary>
		public const string RC_TYPE_REMOTE_DESKTOP = "RemoteDesktop";
		public const string RC_TYPE_RSM = "Remote Support Manager";
		public const string RC_TYPE_VNC = "VNC";
		public const string RC_TYPE_WEB = "Web";

		/// <summary>
		/// Results of ProcessRCStatusReturn, passed on as the status argument of
		/// CreateActivityResultData.
		/// </summary>
		public const uint ProcessRCStatusReturn_Success = 0;
		public const uint ProcessRCStatusReturn_Failed = 1;

		#endregion public constants

		#region Constants
		private const char IP_SEPARATOR = ';';
		/// <summary>
		/// Default share used when the working directory has no drive letter. A value such as
		/// "D:\x" instead yields "D$".
		/// </summary>
		private const string ADMIN = "ADMIN$";
		/// <summary>
		/// Exactly one of these two folder names is prefixed to the remote working path, chosen by
		/// m_64bit. The 64-bit psexec route swaps SysWOW64 back to system32 for the stub.
		/// </summary>
		private const string SYS32DIR = "system32";
		private const string SYS64DIR = "SysWOW64";

		private const string DOUBLE_QUOTE = "\"";
		private const string SPACE = " ";
		/// <summary>
		/// Used by QuoteStringIfNeeded to escape embedded quotes inside a quoted command-line
		/// argument.
		/// </summary>
		private const string DOUBLE_QUOTE_ESCAPE = "\\\"";
		/// <summary>
		/// Prefix for the folder-creation command that Launch starts through WMI on a remote
		/// target.
		/// </summary>
		private const string CMD_MAKEDIRECTORY = "cmd /c mkdir ";

		/// <summary>
		/// Parameter names read by ParseParameter. Missing keys fall back to the defaults given
		/// there, mostly empty strings.
		/// </summary>
		protected const string KEY_RCTCONNECT_SSHUSERNAME = "SshServerUsername";
		protected const string KEY_RCTCONNECT_PRIVATEKEY = "PrivateKey";
		protected const string KEY_RCTCONNECT_SSHSERVERIP = "SshServerIp4Address";
		protected const string KEY_RCTCONNECT_TARGETIP = "TargetIp4Address";
		protected const string KEY_RCTCONNECT_REMOTEPORT = "RemotePort";
		protected const string KEY_RCTCONNECT_REMOTEPORT2 = "RemotePort2";
		protected const string KEY_RCTCONNECT_HOSTPORT = "HostPort";
		protected const string KEY_RCTCONNECT_HOSTPORT2 = "HostPort2";
		protected const string KEY_RCTCONNECT_REMOTECONTROLTYPE = "RemoteControlType";
		protected const string KEY_RCTCONNECT_REMOTECONTROLTASK = "RemoteControlTask";
		protected const string KEY_RCTCONNECT_VNCPASSWORD = "VncEncryptedPassword";
		protected const string KEY_RCTCONNECT_VNCPASSWORDSETTING = "VncPasswordSetting";
		protected const string VALUE_RCTCONNECT_VNCTEMP = "SetTemporary";
		protected const string VALUE_RCTCONNECT_VNCPERMANENT = "SetPermanent";
		protected const string VALUE_RCTCONNECT_VNCNOSET = "DoNotSet";
		protected const string KEY_RCTCONNECT_VNCCLIENTTYPE = "VNC_AppType";
		protected const string KEY_RCTCONNECT_VNCREMOVEWALLPAPER = "VNC_RemoveWallPaper";
		protected const string KEY_RCTCONNECT_VNCDISABLETRAYICON = "VNC_DisableTrayIcon";
		protected const string KEY_RCTCONNECT_VNCBLANKMONITORENABLED = "VNC_EnableBlankMonitor";
		protected const string KEY_RCTCONNECT_VNCLOCKSETTING = "VNC_LastDisconnect";
		protected const string KEY_RCTCONNECT_VNCCONNECTPRIORITY = "VNC_MultiView";
		protected const string KEY_RCTCONNECT_CONNECT_REQUIRED = "ConnectRequired";//For ScreenConnect

		// constants for Remote Control stub conf file
		protected const string PRIVATEKEY_FILENAME = "PrivateKey";
		/// <summary>
		/// Name of the stub configuration file. It sits in the local staging folder, is copied
		/// beside the stub, and is removed both by RemoteDeviceCleanup and by DoAfterLaunch.
		/// </summary>
		protected const string REMOTECONTROL_STUBFILE = "RemoteControlStub.conf";
		protected const string CONFIG_RCVERSION = "RemoteControlVersion";
		protected const string CONFIG_RCVERVALUE = "1.0";
		protected const string CONFIG_SECTION = "RemoteControl";

		// constants for Remote Control stub registry keys
		private const string REGKEY_BRANOVIK32 = "Software\\N-able Technologies";
		/// <summary>
		/// Registry path under HKEY_LOCAL_MACHINE that the stub uses. The Wow6432Node variant is
		/// chosen when the target is 64-bit, and Launch reads PrivateKeyFullFilename there and
		/// deletes the error value.
		/// </summary>
		private const string REGKEY_BRANOVIK64 = "Software\\Wow6432Node\\N-able Technologies";
		private const string REGKEY_RCONTROL = "Remote Control";
		private const string REGVAL_STATUS = "RemoteControlStubError";
		/// <summary>
		/// The stub reports its result in a file named with this prefix plus m_uniqueID. For
		/// example, the ID "abc" gives "RemoteControl.abc", and the file holds a decimal integer.
		/// </summary>
		private const string REMOTE_RESULT_FILE_PREFIX = "RemoteControl.";

		// constants for Remote Control stub
		private const string STUB_FILENAME = "RemoteControlStub.exe";
		/// <summary>
		/// Both executables are taken from the agent cache folder that CopyFiles derives from the
		/// parent of the application base directory.
		/// </summary>
		private const string PLINK_FILENAME = "plink.exe";
		/// <summary>
		/// Compared case-insensitively with the appliance type parameter. Any other value,
		/// including none, makes the task run in probe mode.
		/// </summary>
		protected const string VALUE_AGENT = "Agent";
		protected const string VALUE_RCTAGENT = "RCTAgent";
		protected const string VALUE_PROBE = "WSP";

		#endregion Constants
		/// <summary>
		/// Targets in parameter order, kept as written (literal address or host name).
		/// RemoteDeviceCleanup uses the position of the current entry to tell when the last target
		/// has been handled.
		/// </summary>
		protected StringCollection m_targetIPList = new StringCollection();

		/// <summary>
		/// Architecture of the current target. It is set anew per target by Launch or PsexecLaunch
		/// and then read by CopyFiles and by the finally blocks.
		/// </summary>
		bool m_64bit;

		// From task parameter
		protected bool m_bOverwrite = true;

		protected bool m_bRemoteCleanup = true;
		protected string m_downloadURI;
		protected string m_uniqueID;
		/// <summary>
		/// Either a relative folder under the system folder (e.g. "RC") or a path with a drive
		/// letter (e.g. "C:\Temp\RC"). DoBeforeLaunch and both launch routes branch on the presence
		/// of ':'.
		/// </summary>
		protected string m_workingDir;
		protected string m_debugLog;
		protected string m_command;      // deprecated
		protected string m_commandLine;  // deprecated

		// File List
		protected int m_fileCount;

		// timeout for a single operation,
		// a whole command needs much more time since we are doing multiple file operations
		protected int m_timeout;

		// FindDir Task
		protected ArrayList m_FileList;

		// Remote Control Task
		protected string m_strSSHServerUserName;
		protected string m_strPrivateKey;
		protected string m_OpenSSHStylePrivateKey;
		protected string m_remoteDrive;
		protected string m_remoteWorkingDirectory;
		protected string m_strSSHServerIP;
		protected string m_strTargetIP;
		protected string m_strRemotePort;
		protected string m_strRemotePort2;
		protected string m_strHostPort;
		protected string m_strHostPort2;
		protected string m_strRCType;
		protected string m_strRCTask;
		protected string m_strVNCPassword;
		protected string m_strVNCPasswordSetting;
		protected WNetConnection m_wnetConnection;
		protected WMIConnection wmiConnection;
		/// <summary>
		/// Set by CopyFiles to a UNC folder ending in a backslash. The result file and the key file
		/// are later located by appending names to it.
		/// </summary>
		protected string m_targetUNCPath;
		/// <summary>
		/// Agent means the stub runs on this machine and files are copied with File.Copy to
		/// absolute paths. Probe means files go over a network share to the target.
		/// </summary>
		protected ApplianceType m_ApplianceType = ApplianceType.Invalid;

		protected string m_strWarnAfterConnect;
		protected string m_strTaskId;
		protected string m_strAskBeforeConnect;

		protected string m_remoteCommandLine;

		protected string m_VncClientType;
		protected string m_VncRemoveWallpaper;
		protected string m_VncDisableTrayIcon;
		protected string m_VncBlankMonitorEnabled;
		protected string m_VncLockSetting;
		protected string m_VncConnectPriority;

		/// <summary>
		/// Numeric task ID, 0 when absent. The same parameter is also read as a string into
		/// m_strTaskId for the tunnel properties.
		/// </summary>
		protected int remoteControlTaskID;

		/// <summary>
		/// Started once in Launch() and never reset. The m_timeout budget therefore covers the
		/// waiting for all targets together: a second target gets only what the first one left.
		/// </summary>
		private Stopwatch timeoutWatcher = new Stopwatch();

		/// <summary>
		/// Current entry of m_targetIPList. It is assigned before the stop check in Launch() and
		/// read by RemoteDeviceCleanup.
		/// </summary>
		protected string targetDevice;

		/// <summary>
		/// Passed to LaunchLocalProcess on the local Launch route. When true and the stub succeeds,
		/// an SSH tunnel is opened and the VNC port is probed.
		/// </summary>
		protected bool launchTunnelWithLibrary;
		/// <summary>
		/// Validates targets, timeout and file count, and throws InvalidParameterException on bad
		/// values. When the execution type is exactly "RemoteControl", it also builds
		/// TunnelProperties and fires a connect or shutdown event, and any failure there is only
		/// logged.
		/// </summary>
		protected override void ParseParameter(Hashtable taskParameter)
		{
			base.ParseParameter(taskParameter);

			ParseParameter(taskParameter, "RemoteControlTaskId", ref this.remoteControlTaskID, 0);
			bool useLocalTestHost = false;

			ParseParameter(taskParameter, KEY_SERVERPATH, ref m_downloadURI);

			string targetIP = null;
			ParseParameter(taskParameter, Keys.TargetIPs, ref targetIP);

			// An input of only separators yields an empty array, which the check below rejects.
			string[] ipArray = targetIP.Split(new char[] { IP_SEPARATOR },
										 StringSplitOptions.RemoveEmptyEntries);
			if (ipArray == null || ipArray.Length == 0)
				throw new InvalidParameterException(NLocalMsg.Get_Exception_String("AG_ERR_INV_016", 2) + ": " + targetIP);

			StringBuilder invalidIPs = new StringBuilder();

			foreach (string ip in ipArray)
			{
				try
				{
					// IPAddress.Parse throws FormatException for a host name, which sends the
					// entry to the catch block for a DNS lookup.
					IPAddress.Parse(ip);
					m_targetIPList.Add(ip);
					useLocalTestHost = Utility.IsLocalHost(ip);
				}
				catch
				{
					// An exception from the lookup itself is not caught here and leaves
					// ParseParameter.
					IPAddress[] addresses = Dns.GetHostAddresses(ip); // may still be an HostName, check and get real ip address here
					if (addresses != null && addresses.Length > 0)
					{
						// The name as written is stored, not the resolved address, so later WMI,
						// UNC and psexec paths use the host name.
						m_targetIPList.Add(ip); // over there we still need the host name
						foreach (IPAddress address in addresses)
						{
							useLocalTestHost = Utility.IsLocalHost(address.ToString());
							if (useLocalTestHost)
							{
								break;
							}
						}
					}
					else
					{
						// Names that resolve to no address are collected, e.g. "bad1 bad2 ", so
						// that all of them are reported together after the loop.
						invalidIPs.AppendFormat("{0} ", ip);
					}
				}
			}

			if (invalidIPs.Length != 0)
			{
				throw new InvalidParameterException(NLocalMsg.Get_Exception_String("AG_ERR_INV_019", 2) + ": " + invalidIPs.ToString());
			}

			string szAppliType = null;
			ParseParameter(taskParameter, KEY_APPLIANCETYPE, ref szAppliType, "");
			// A case-insensitive match of "Agent" selects Agent. Any other value, including the
			// default "", selects Probe.
			if (String.Compare(szAppliType, VALUE_AGENT, true) == 0)
				m_ApplianceType = ApplianceType.Agent;
			else
				m_ApplianceType = ApplianceType.Probe;
			// A target recognized as this machine forces Agent mode, so its files go to the local
			// file system rather than through a share.
			if (useLocalTestHost)
			{
				this.m_ApplianceType = ApplianceType.Agent;
			}

			m_timeout = 0;
			ParseParameter(taskParameter, KEY_TIMEOUT, ref m_timeout);
			// Zero, negative or too-large values are rejected before any work starts.
			if (m_timeout <= 0 || m_timeout > MAX_TIMEOUT)
				throw new InvalidParameterException(NLocalMsg.Get_Exception_String("AG_ERR_INV_017", 2) + ": " + m_timeout.ToString());

			// Basic Parameters
			ParseParameter(taskParameter, KEY_UNIQUEID, ref m_uniqueID);
			ParseParameter(taskParameter, KEY_WORKINGDIR, ref m_workingDir, "");
			ParseParameter(taskParameter, KEY_DEBUGLOG, ref m_debugLog, "");

			string szOverwrite = null;
			ParseParameter(taskParameter, KEY_OVERWRITE, ref szOverwrite, "True");
			string szCleanupOnFinish = null;
			ParseParameter(taskParameter, KEY_CLEANUP, ref szCleanupOnFinish, "True");
			// Both fields start as true and are only ever set to true here, so "False" leaves them
			// true.
			if (string.Compare(szOverwrite, "True", true) == 0)
				m_bOverwrite = true;
			if (string.Compare(szCleanupOnFinish, "True", true) == 0)
				m_bRemoteCleanup = true;

			// Task specific parameters
			if (taskParameter.ContainsKey(Keys.Files))
			{
				// The value must already be an ArrayList, or the cast throws. Its count must be
				// 1..MAX_FILECOUNT, so a present but empty list is an error.
				m_FileList = (ArrayList)taskParameter[Keys.Files];
				if (m_FileList.Count == 0 || m_FileList.Count > MAX_FILECOUNT) // 50 files at most
					throw new InvalidParameterException(NLocalMsg.Get_Exception_String("AG_ERR_INV_018", 2) + ": " + m_FileList.Count.ToString());
			}
			else
			{
				// With no Files key, the list is empty and the distribution and cleanup loops
				// simply run zero times.
				m_FileList = new ArrayList();
				m_FileList.Clear();
			}

			ParseParameter(taskParameter, KEY_RCTCONNECT_SSHUSERNAME, ref m_strSSHServerUserName, "");
			ParseParameter(taskParameter, KEY_RCTCONNECT_PRIVATEKEY, ref m_strPrivateKey, "");
			ParseParameter(taskParameter, "OpenSSHPrivateKey", ref m_OpenSSHStylePrivateKey, "");
			// The SSH server address comes from server configuration, not from the task
			// parameters.
			m_strSSHServerIP = ServerConfig.Instance.ServerIP;
			// Defaults to loopback when the task gives no target address for the tunnel.
			ParseParameter(taskParameter, KEY_RCTCONNECT_TARGETIP, ref m_strTargetIP, "127.0.0.1");
			ParseParameter(taskParameter, KEY_RCTCONNECT_REMOTEPORT, ref m_strRemotePort, "");
			ParseParameter(taskParameter, KEY_RCTCONNECT_REMOTEPORT2, ref m_strRemotePort2, "");
			ParseParameter(taskParameter, KEY_RCTCONNECT_HOSTPORT, ref m_strHostPort, "");
			ParseParameter(taskParameter, KEY_RCTCONNECT_HOSTPORT2, ref m_strHostPort2, "");
			ParseParameter(taskParameter, KEY_RCTCONNECT_REMOTECONTROLTYPE, ref m_strRCType, "");
			ParseParameter(taskParameter, KEY_RCTCONNECT_REMOTECONTROLTASK, ref m_strRCTask, "");
			ParseParameter(taskParameter, KEY_RCTCONNECT_VNCPASSWORD, ref m_strVNCPassword, "");
			ParseParameter(taskParameter, KEY_RCTCONNECT_VNCPASSWORDSETTING, ref m_strVNCPasswordSetting, "");
			ParseParameter(taskParameter, KEY_RCTCONNECT_VNCCLIENTTYPE, ref m_VncClientType, "");
			ParseParameter(taskParameter, KEY_RCTCONNECT_VNCREMOVEWALLPAPER, ref m_VncRemoveWallpaper, "False");
			ParseParameter(taskParameter, KEY_RCTCONNECT_VNCDISABLETRAYICON, ref m_VncDisableTrayIcon, "False");
			ParseParameter(taskParameter, KEY_RCTCONNECT_VNCBLANKMONITORENABLED, ref m_VncBlankMonitorEnabled, "False");
			ParseParameter(taskParameter, KEY_RCTCONNECT_VNCLOCKSETTING, ref m_VncLockSetting, "");
			ParseParameter(taskParameter, KEY_RCTCONNECT_VNCCONNECTPRIORITY, ref m_VncConnectPriority, "");
			ParseParameter(taskParameter, "WarnLoggedInUsersAfterConnecting", ref m_strWarnAfterConnect, "False");
			//For Tunnel
			ParseParameter(taskParameter, "RemoteControlTaskId", ref m_strTaskId, "");
			ParseParameter(taskParameter, "AskLoggedInUsersBeforeConnecting", ref m_strAskBeforeConnect, "False");


			//If this is a remote control plugin, buffer the tunnel parameters now.
			string executionType = null;
			ParseParameter(taskParameter, KEY_EXECTYPE, ref executionType, "");
			// The default "" keeps Equals from failing on null. The match is ordinal and
			// case-sensitive.
			if (executionType.Equals(CONFIG_SECTION))
			{
				if (Logger.IsInfoEnabled)
				{
					Logger.Info("Begin TunnelProperties set");
				}
				// Everything in this block is best-effort: an exception is logged and parameter
				// parsing still returns normally.
				try
				{
					// set tunnel properties
					TunnelProperties tp = new TunnelProperties();

					// TargetHost is provided in Target IPs parameter specified in the RC metadata under Target Device section
					tp.TargetHost = m_strTargetIP;
                    try
                    {
                        // Convert.ToInt32 throws FormatException for "" or non-digits. That
                        // failure is only logged, and TargetPort keeps whatever value the new
                        // object had.
                        tp.TargetPort = System.Convert.ToInt32(m_strHostPort);
                    }
                    catch (Exception exp)
                    {
                        if (Logger.IsErrorEnabled)
                        {
                            Logger.Error("TunnelProperties set:failed when setting port" + exp.Message);
                        }
                        if (Logger.IsErrorEnabled)
                        {
                            Logger.Error("TunnelProperties set:failed port value was:"+m_strHostPort);
                        }

                    }
					// User input
					tp.RemoteControlTaskId = m_strTaskId;
					tp.RemoteControlType = m_strRCType;

					// Retrieve params from ApplianceConfig

                    tp.StunEndpoint = ApplianceConfig.Instance.TunnelStunEndpoint;
                    tp.ServerURLSecure = ApplianceConfig.Instance.TunnelURL;
					
					// Set IsProbe based on Aplliance type ( agent or Probe)
					if (ApplianceConfig.Instance.DeployType == ApplianceConfig.AgentDeployType.Agent)
					{
						tp.IsProbe = false;
					}
					else
					{
						tp.IsProbe = true;
					}

					//Check if the application at the target device ( where target host is provided in RC metadata ) is accessible.
					//Pass in variable for error-obj
					if (m_strRCTask.Contains("Connect"))
					{
						String errorObj = null;
						// When the target port is not reachable, result 1 and the error text are
						// recorded and no tunnel event is sent.
						if (false == NetworkingUtil.checkIfApplicationIsAccesible(tp.TargetHost, tp.TargetPort, out errorObj))
						{
							//Connection Failed.  Report Failure to Appliance
							CreateActivityResultData(tp.TargetHost, 1, errorObj);
						}
						else
						{
                            // The delegate is invoked directly, so the submit handler runs on this
                            // thread before parsing continues.
                            dradaria.agent.framework.xmpp.DelegateFroTunnelParametersInfo sendTunnelPropertiesEventDelegate = 
								new dradaria.agent.framework.xmpp.DelegateFroTunnelParametersInfo(UIMessageExchange.tunnelPropertiesSubmit);
                            sendTunnelPropertiesEventDelegate(tp);
						}
						
					}
					else if (m_strRCTask.Contains("Disconnect"))
					{
						Logger.Info("Starting to send event to shut down UDP and HTTPS tunnels. ");
                        // Same shutdown event as StopAlternateTunnels, but carrying the full
                        // TunnelProperties built above.
                        dradaria.agent.framework.xmpp.ShutDownTunnels shutdownTunnelsEventDelegate = new dradaria.agent.framework.xmpp.ShutDownTunnels(UIMessageExchange.shutDownAllUDPAndHTTPTunnels);
                        shutdownTunnelsEventDelegate(tp);
                        Logger.Info("Finished sending event to shut down UDP and HTTPS tunnels. ");

					}


				}
				catch (Exception exp)
				{
					if (Logger.IsErrorEnabled)
					{
						Logger.Error("TunnelProperties set:" + exp.Message);
					}
				}
				if (Logger.IsInfoEnabled)
				{
					Logger.Info("End TunnelProperties set");
				}

			}

		}

		/// <summary>
		/// Prepares the local staging folder (BaseDirectory + m_uniqueID) and the share name used
		/// by the remote routes. The order matters: the key file and the stub config must exist
		/// before Launch runs CopyFiles.
		/// </summary>
		protected override void DoBeforeLaunch()
		{
			base.DoBeforeLaunch();

			// Write the private key file to a unique directory under the current base directory
			string remoteControlUniqueDir = AppDomain.CurrentDomain.BaseDirectory + m_uniqueID;
			String privateKeyFilename = PRIVATEKEY_FILENAME + "." + m_uniqueID;

			if (!string.IsNullOrEmpty(m_strPrivateKey)) // non-persistent private key is specified
			{
				if (!Directory.Exists(remoteControlUniqueDir))
				{
					Directory.CreateDirectory(remoteControlUniqueDir);
				}
				string fullPathToPrivateKeyFile = remoteControlUniqueDir + "\\" + privateKeyFilename;
				// File.CreateText overwrites an existing key file of the same task ID.
				StreamWriter writer = File.CreateText(fullPathToPrivateKeyFile);
				writer.Write(m_strPrivateKey);
				writer.Close();
			}

			// Parse drive letter and remote working directory for UNC use.
			if (m_workingDir.IndexOf(':') == -1)
				m_remoteDrive = ADMIN; // Default share
			else
			{
				// The first character is taken as the drive letter, whatever stands before the
				// colon.
				m_remoteDrive = m_workingDir[0] + "$";
				m_remoteWorkingDirectory = m_workingDir.Remove(0, m_workingDir.IndexOf(':') + 1); //(after disk signature)
				if (m_remoteWorkingDirectory.Length > 0 && m_remoteWorkingDirectory[0] == '\\')
					m_remoteWorkingDirectory = m_remoteWorkingDirectory.Remove(0, 1);
			}
            // The config is written last so that an override can read the fields parsed above.
            CreateStubConfig(RemoteControlTask.REMOTECONTROL_STUBFILE);
		}


		/// <summary>
		/// Handles one target without psexec. Remote targets (non-Agent) get their files through a
		/// share, a stub started through WMI and a polled result file. Agent mode copies locally
		/// and runs the stub with LaunchLocalProcess. Setup errors become
		/// InstallNotStartedException, and cleanup runs in the finally block either way.
		/// </summary>
		protected virtual void Launch(string targetIP)
		{
			if (Logger.IsDebugEnabled)
			{
				Logger.DebugFormat("Launch(\"{0}\")", targetIP);
			}
			string checkForPreviousOutputDir = "";

			// WNet connection
			WNetConnection wnetConnection = null; // connection for remote access
			WMIConnection wmiConnection = new WMIConnection();
			wmiConnection.HostName = targetIP;
			wmiConnection.UserName = m_domain_and_user;
			wmiConnection.Password = m_password;

			RegistryCommand remoteRegCmd = null;
			bool bCreatedDirectory = false;
			string szPath = "";
			try
			{
				try
				{
					// The architecture is queried through WMI with the task credentials. This is
					// also the first remote call, so access or reachability errors surface here.
					m_64bit = (WMIHelper.OSArchitecture.Is64Bit == WMIHelper.GetOSArchitecture(targetIP, m_domain_and_user, m_password));
					// For example, 64-bit with working dir "RC" gives "SysWOW64\RC", and an empty
					// working dir gives "SysWOW64".
					m_remoteWorkingDirectory = (m_64bit ? SYS64DIR : SYS32DIR) + (m_workingDir == "" ? "" : "\\" + m_workingDir);

					checkForPreviousOutputDir = m_remoteWorkingDirectory;
					if (m_ApplianceType != ApplianceType.Agent)
					{
						szPath = @"\\" + targetIP + @"\" + m_remoteDrive + @"\" + m_remoteWorkingDirectory;
						wnetConnection = new WNetConnection(m_domain_and_user, m_password, targetIP, m_remoteDrive);
						if (!FileIOHelper.DirectoryExists(wnetConnection, szPath))
						{
							if (!string.IsNullOrEmpty(m_workingDir))
							{
								ProcessCommand cmd = new ProcessCommand(wmiConnection);
								string workingDir = m_workingDir;
								// Inner quotes are stripped before the value is wrapped in quotes.
								// For example, My "Dir becomes "My Dir".
								workingDir = "\"" + workingDir.Replace("\"", "") + "\"";
								try
								{
									cmd.CreateProcess(CMD_MAKEDIRECTORY + workingDir);
									// The remote mkdir runs as a separate process, so a fixed 5 s
									// wait precedes the copy. bCreatedDirectory tells cleanup that
									// it may remove the folder.
									Thread.Sleep(5000);
									bCreatedDirectory = true;
								}
								catch (Exception ex)
								{
									if (Logger.IsErrorEnabled)
									{
										Logger.ErrorFormat("Launch: Exception caught when remotely create directory ." +
															"Commandline = {0}. Error = {1}", CMD_MAKEDIRECTORY + workingDir, ex.Message);
									}
									// After a failed mkdir, the copy falls back to the share root,
									// because CopyFiles treats an empty folder as "no subfolder".
									checkForPreviousOutputDir = "";
								}
							}
						}
					}
					else
					{
						// to local file system
						if (m_workingDir.IndexOf(':') == -1)
						{
							if (!m_64bit)
							{
								szPath = Environment.SystemDirectory + (m_workingDir == "" ? "" : "\\" + m_workingDir);
							}
							else
							{
								string systemDirectory = Environment.SystemDirectory;
								// For example, "C:\Windows\system32" with working dir "RC" gives
								// "C:\Windows\SysWOW64\RC".
								szPath = systemDirectory.Remove(systemDirectory.LastIndexOf('\\')) + @"\SysWOW64" + (m_workingDir == "" ? "" : @"\" + m_workingDir);
							}
						}
						else
						{
							// A drive-letter path is normalized with GetFullPath and used directly
							// on the local disk.
							szPath = Path.GetFullPath(m_workingDir);
						}

						if (!Directory.Exists(szPath))
						{
							Directory.CreateDirectory(szPath);
							Thread.Sleep(5000);
							bCreatedDirectory = true;
						}
					}

					// Remote copies take the share-relative folder, while local copies take the
					// absolute szPath.
					if (m_ApplianceType != ApplianceType.Agent)
					{
						CopyFiles(targetIP, checkForPreviousOutputDir, false /*usePsexec*/);
					}
					else
					{
						CopyFiles(null, szPath, false /*usePsexec*/);
					}

					// Remove private key file
					string remoteControlKeyPath = (m_64bit ? REGKEY_BRANOVIK64 : REGKEY_BRANOVIK32) + @"\" + REGKEY_RCONTROL;

					// Removing the key file and the stale error value is best-effort: any failure,
					// such as a missing key or value, is ignored.
					try
					{
						if (m_ApplianceType != ApplianceType.Agent)
						{
							remoteRegCmd = new RegistryCommand(wmiConnection);
							string privateKeyFullFilename =
								remoteRegCmd.GetStringValue("HKEY_LOCAL_MACHINE",
															remoteControlKeyPath, "PrivateKeyFullFilename");
							string privateKeyFilename = Path.GetFileName(privateKeyFullFilename);
							// Uses the m_targetUNCPath that CopyFiles just set, together with the
							// key file name recorded in the registry.
							FileIOHelper.Delete(wnetConnection, m_targetUNCPath + privateKeyFilename);
							if (Logger.IsDebugEnabled)
							{
								Logger.DebugFormat("Launch: Clear the RemoteControlStubError value in the remote machine.");
							}
							remoteRegCmd.DeleteValue("HKEY_LOCAL_MACHINE", remoteControlKeyPath, REGVAL_STATUS);
						}
						else
						{
							RegistryKey baseKey = Registry.LocalMachine;
							RegistryKey remoteControl = baseKey.OpenSubKey(remoteControlKeyPath, true);
							// If the key does not exist, OpenSubKey returns null and the resulting
							// exception is swallowed by the empty catch.
							string privateKeyFullFilename = (string)remoteControl.GetValue("PrivateKeyFullFilename");
							FileIOHelper.Delete(null, szPath + "\\" + Path.GetFileName(privateKeyFullFilename));
							remoteControl.DeleteValue(REGVAL_STATUS);
						}
					}
					catch
					{
					}

					try
					{
						if (m_ApplianceType != ApplianceType.Agent)
						{
							// Builds an absolute folder for the stub command from the target's
							// SystemRoot, e.g. "C:\Windows" gives "C:\Windows\SysWOW64\". On
							// failure the string is empty and the command is the bare stub file
							// name.
							checkForPreviousOutputDir = remoteRegCmd.GetStringValue("HKEY_LOCAL_MACHINE",
																   "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion",
																   "SystemRoot");
							checkForPreviousOutputDir = checkForPreviousOutputDir + @"\" + (m_64bit ? SYS64DIR : SYS32DIR) + @"\";
						}
					}
					catch
					{
						checkForPreviousOutputDir = "";
					}
				}
				catch (Exception exp)
				{
					if (Logger.IsErrorEnabled)
					{
						Logger.Error("[" + m_threadId + "] Launch: Exception caught. ", exp);
					}
					// Every setup failure is rewrapped, so that Launch() reports it with status
					// 210.
					throw new InstallNotStartedException(exp.Message);
				}

				if (m_ApplianceType != ApplianceType.Agent)
				{
					ProcessCommand cmd = new ProcessCommand(wmiConnection);
					if (Logger.IsDebugEnabled)
					{
						Logger.DebugFormat("[" + m_threadId + "] Launch: launch command : {0}. TargetIP = {1}",
						   checkForPreviousOutputDir + STUB_FILENAME, targetIP);
					}
					// The WMI call returns once the process is created, so completion is detected
					// only through the result file.
					cmd.CreateProcess(checkForPreviousOutputDir + STUB_FILENAME);
					int i = 0;

					// Checks for the result file every 100 ms until it appears, the shared
					// stopwatch passes m_timeout seconds, or the agent begins stopping. i becomes
					// 1 once a result is recorded.
					do
					{
						string outputFilePath = m_targetUNCPath + RemoteControlTask.REMOTE_RESULT_FILE_PREFIX + m_uniqueID;
						if (FileIOHelper.FileExists(wnetConnection, outputFilePath))
						{
							if (wnetConnection != null)
							{
								// The share connection is re-established before File.ReadAllText
								// reads the UNC path.
								wnetConnection.Connect();
							}
							string execstring = File.ReadAllText(outputFilePath);
							// The file must hold a decimal integer. Other text makes int.Parse
							// throw, and a negative value makes Convert.ToUInt32 throw
							// OverflowException. Both reach the outer catch and become status 201
							// in Launch().
							int returnValue = int.Parse(execstring);

							string strMessage = "";
							uint uiRetMsg;

							uiRetMsg = Convert.ToUInt32(returnValue);

							uint uiRetVal = ProcessRCStatusReturn(uiRetMsg, out strMessage);
							CreateActivityResultData(targetIP, uiRetVal, strMessage);
							i++;
							break;
						}
						Thread.Sleep(100);
					} while (timeoutWatcher.ElapsedMilliseconds < m_timeout * 1000 && StatusMachine.Instance.Status != AgentStatus.Stopping && i == 0);

					// One last check after a timeout, in case the file appeared during the final
					// sleep. While the agent is stopping, nothing is recorded.
					if (StatusMachine.Instance.Status != AgentStatus.Stopping && i == 0)
					{
						string outputFilePath = m_targetUNCPath + RemoteControlTask.REMOTE_RESULT_FILE_PREFIX + m_uniqueID;
						if (FileIOHelper.FileExists(wnetConnection, outputFilePath))
						{
							if (wnetConnection != null)
							{
								wnetConnection.Connect();
							}
							string execstring = File.ReadAllText(outputFilePath);
							int returnValue = int.Parse(execstring);

							string strMessage = "";
							uint uiRetMsg;//convert int to uint

							uiRetMsg = Convert.ToUInt32(returnValue);

							uint uiRetVal = ProcessRCStatusReturn(uiRetMsg, out strMessage);

							CreateActivityResultData(targetIP, uiRetVal, strMessage);
						}
						else
						{
							// No result file within the time budget gives status 204.
							CreateActivityResultData(targetIP, 204, NLocalMsg.Get_Exception_String("AG_ERR_REMO_031"));
						}
					}
				}
				else
				{
					// else we are on the appliance ..lets launch it
					LaunchLocalProcess(targetIP, szPath + "\\" + STUB_FILENAME, "", "", szPath, true, this.launchTunnelWithLibrary);
				}
			}
			catch (Exception exp)
			{
				if (Logger.IsErrorEnabled)
				{
					Logger.Error("[" + m_threadId + "] Launch: Exception caught. ", exp);
				}
				// Rethrown so that Launch() maps the exception type to a status code, after the
				// finally cleanup below has run.
				throw exp;
			}
			finally
			{
				// Cleanup runs on success and on failure alike. It deletes the copied files on the
				// target (after the last target also the local key and config copies), and it
				// removes the folder only if this call created it.
				RemoteDeviceCleanup(remoteRegCmd, wnetConnection, bCreatedDirectory, szPath);
				// The share connection is closed only after cleanup, because the deletes depend on
				// it.
				if (wnetConnection != null)
				{
					wnetConnection.Disconnect();
				}
				if (wmiConnection != null)
				{
					wmiConnection.Disconnect();
					wmiConnection = null;
				}
			}
		}

		/// <summary>
		/// Handles one target through the psexec executable named by ApplianceConfig. Files are
		/// copied first, then the stub is run with system rights. In Agent mode psexec runs locally
		/// without a target host. Otherwise it is given the target and the task credentials.
		/// </summary>
		protected virtual void PsexecLaunch(string targetIP)
		{
			if (Logger.IsDebugEnabled)
			{
				Logger.DebugFormat("PsexecLaunch(\"{0}\")", targetIP);
			}

			// When appliance is invoking this module using psexec 
			// then we should launch psexec on the appliance.
			bool launchRemoteExecutionOnAppliance = (m_ApplianceType == ApplianceType.Agent); 

			WNetConnection wnetConnection = null;

			string checkForPreviousOutputDir = "";
			bool previousOutputDirCreated = false;
			string targetPath = "";
			string psexecPath = "";
			string remotePsexecCommandLine = "";
			string remotePsexecCommandLineForSC = "";

			try
			{
				try
				{
					if (launchRemoteExecutionOnAppliance)
					{
						string systemDirectory = Environment.SystemDirectory;
						// On the local machine, 64-bit is inferred from the presence of a SysWOW64
						// folder beside the system directory.
						m_64bit = FileIOHelper.DirectoryExists(null, systemDirectory.Remove(systemDirectory.LastIndexOf('\\')) + @"\SysWOW64");
					}
					else
					{
						// 64-bit is detected by whether a syswow64 folder exists on the target's
						// ADMIN$ share.
						wnetConnection = new WNetConnection(m_domain_and_user, m_password, targetIP, m_remoteDrive);
						m_64bit = FileIOHelper.DirectoryExists(wnetConnection, @"\\" + targetIP + @"\ADMIN$\syswow64");
					}
					if (Logger.IsDebugEnabled)
					{
						if (m_64bit)
						{
							Logger.DebugFormat("Determined that the target device is a 64-bit O/S.");
						}
						else
						{
							Logger.DebugFormat("Determined that the target device is not a 64-bit O/S.");
						}
					}

					m_remoteWorkingDirectory = (m_64bit ? SYS64DIR : SYS32DIR) + (m_workingDir == "" ? "" : "\\" + m_workingDir);
					checkForPreviousOutputDir = m_remoteWorkingDirectory;

					if (!launchRemoteExecutionOnAppliance)
					{
						targetPath = @"\\" + targetIP + @"\" + m_remoteDrive + @"\" + m_remoteWorkingDirectory;
					}
					else
					{
						// to local file system
						if (m_workingDir.IndexOf(':') == -1)
						{
							if (!m_64bit)
							{
								targetPath = Environment.SystemDirectory + (m_workingDir == "" ? "" : "\\" + m_workingDir);
							}
							else
							{
								string systemDirectory = Environment.SystemDirectory;
								targetPath = systemDirectory.Remove(systemDirectory.LastIndexOf('\\')) + @"\SysWOW64" + (m_workingDir == "" ? "" : @"\" + m_workingDir);
							}
						}
						else
						{
							// Unlike Launch, a drive-letter path is used exactly as given, without
							// GetFullPath.
							targetPath = m_workingDir;
						}
					}

					if (!FileIOHelper.DirectoryExists(wnetConnection, targetPath))
					{
						if (!string.IsNullOrEmpty(m_workingDir))
						{
							try
							{
								// The folder is created directly through the file helper, followed
								// by the same 5 s wait. The flag lets cleanup remove it
								// afterwards.
								FileIOHelper.CreateDiretory(wnetConnection, targetPath);
								Thread.Sleep(5000);
								previousOutputDirCreated = true;
							}
							catch (Exception ex)
							{
								if (Logger.IsErrorEnabled)
								{
									Logger.ErrorFormat("PsexecLaunch: Exception caught when remotely create directory. " +
														"Error = {0}", ex.Message);
								}
								checkForPreviousOutputDir = "";
							}
						}
					}

					if (launchRemoteExecutionOnAppliance)
					{
						if (Logger.IsDebugEnabled)
						{
							Logger.DebugFormat("About to call copy files.  fullTargetDirectory=" + targetPath);
						}
						CopyFiles(null, targetPath, true /*usePsexec*/);
					}
					else
					{
						if (Logger.IsDebugEnabled)
						{
							Logger.DebugFormat("About to call copy files.  targetWorkDir=" + checkForPreviousOutputDir);
						}
						CopyFiles(targetIP, checkForPreviousOutputDir , true/*usePsexec*/);
					}

					if (Logger.IsDebugEnabled)
					{
						Logger.DebugFormat("[" + m_threadId + "] PsexecLaunch: launch command : {0}. TargetIP = {1}",
						   STUB_FILENAME, targetIP);
					}

					// Commandline for remote targets : -accepteula \\<targetIp> -s -u <userName> -p <password> RemoteControlStub.exe
					// Commandline for local machine  : -accepteula -s RemoteControlStub.exe
				
					psexecPath = Path.Combine(Utility.GetBinFolder(), ApplianceConfig.Instance.PsexecFileName);
						
					remotePsexecCommandLine = "-accepteula " + (launchRemoteExecutionOnAppliance ? "" : "\\\\" + targetIP)
											+ (launchRemoteExecutionOnAppliance ? " -s " : " -s -u " + QuoteStringIfNeeded(m_domain_and_user))
											+ (launchRemoteExecutionOnAppliance ? "" : " -p " + QuoteStringIfNeeded(m_password))
											+ " RemoteControlStub.exe";
					// Same command with the password replaced by a placeholder. It is passed as
					// argumentsForLog, so only this version reaches the log.
					remotePsexecCommandLineForSC = "-accepteula " + (launchRemoteExecutionOnAppliance ? "" : "\\\\" + targetIP)
											+ (launchRemoteExecutionOnAppliance ? " -s " : " -s -u " + QuoteStringIfNeeded(m_domain_and_user))
											+ (launchRemoteExecutionOnAppliance ? "" : " -p somePassword")
											+ " RemoteControlStub.exe";
				}
				catch (Exception exp)
				{
					if (Logger.IsErrorEnabled)
					{
						Logger.Error("[" + m_threadId + "] PsexecLaunch: Exception caught. ", exp);
					}
					throw new InstallNotStartedException(exp.Message);
				}
				// Called outside the inner try, so its failures are not rewrapped as
				// InstallNotStartedException. targetPath is passed so that Agent mode can find the
				// result file, even though no working directory is set.
				LaunchLocalProcess(targetIP, psexecPath, remotePsexecCommandLine, remotePsexecCommandLineForSC, targetPath, false, false);
			}
			catch (Exception exp)
			{
				if (Logger.IsErrorEnabled)
				{
					Logger.Error("[" + m_threadId + "] PsexecLaunch: Exception caught. ", exp);
				}
				throw exp;
			}
			finally
			{
				// No registry command exists on this route, so only file deletions and the
				// optional folder removal happen.
				RemoteDeviceCleanup(null, wnetConnection, previousOutputDirCreated, targetPath);
				// CopyFiles put the stub of a 64-bit remote target in the system32 folder instead.
				if (m_64bit && !launchRemoteExecutionOnAppliance && targetPath != "")
				{
					try
					{
						FileIOHelper.Delete(wnetConnection, targetPath.Replace(SYS64DIR, SYS32DIR) + @"\" + STUB_FILENAME);
					}
					catch
					{
					}
				}
				if (wnetConnection != null)
				{
					wnetConnection.Disconnect();
				}
			}
		}

		/// <summary>
		/// Null or empty input returns "". A value is quoted only if it holds a space or a double
		/// quote. For example, ab"c d becomes "ab\"c d", while admin is returned unchanged.
		/// </summary>
		private string QuoteStringIfNeeded(string str)
		{
			string ret = "";
			if (string.IsNullOrEmpty(str))
			{
				str = "";
			}
			int index = str.IndexOf(' '), indexDQ = str.IndexOf('\"');
			if (index >= 0 || indexDQ >= 0)
			{
				ret = DOUBLE_QUOTE + str.Replace(DOUBLE_QUOTE, DOUBLE_QUOTE_ESCAPE) + DOUBLE_QUOTE;
			}
			else
			{
				ret = str;
			}
			return ret;
		}

		/// <summary>
		/// Deletes each staged file in targetPath separately and ignores every per-file failure,
		/// then removes the folder if deleteDirectory is set. The local staging files are removed
		/// only while handling the last target. The regCmd argument is not read.
		/// </summary>
		private void RemoteDeviceCleanup(RegistryCommand regCmd, WNetConnection wnetConnection, bool deleteDirectory, string targetPath)
		{
			if (Logger.IsDebugEnabled)
			{
				Logger.DebugFormat("RemoteDeviceCleanup(...) called with targetPath={0}", targetPath);
			}
			string remoteControlDir = AppDomain.CurrentDomain.BaseDirectory + m_uniqueID;
			string privateKeyFilename = PRIVATEKEY_FILENAME + "." + m_uniqueID;

			string resultFilepath = targetPath + @"\" + RemoteControlTask.REMOTE_RESULT_FILE_PREFIX + m_uniqueID;
			string stubFilepath = targetPath + @"\" + STUB_FILENAME;
			string plinkFilepath = targetPath + @"\" + PLINK_FILENAME;
			string privateKeyFilepath = targetPath + @"\" + privateKeyFilename;
			string stubConfigFilepath = targetPath + @"\" + RemoteControlTask.REMOTECONTROL_STUBFILE;

			// The local key and config serve every target, so only the last target removes them.
			bool lastTarget = m_targetIPList.IndexOf(targetDevice) == m_targetIPList.Count - 1;
			if (lastTarget && File.Exists(remoteControlDir + @"\" + privateKeyFilename))
			{
				File.Delete(remoteControlDir + @"\" + privateKeyFilename);
			}
			if (lastTarget && File.Exists(remoteControlDir + @"\" + RemoteControlTask.REMOTECONTROL_STUBFILE))
			{
				File.Delete(remoteControlDir + @"\" + RemoteControlTask.REMOTECONTROL_STUBFILE);
			}
			if (lastTarget && Directory.Exists(remoteControlDir))
			{
				// A non-recursive delete, so the staging folder must already be empty of any other
				// files.
				Directory.Delete(remoteControlDir);
			}

			try
			{
				if (FileIOHelper.FileExists(wnetConnection, resultFilepath))
				{
					FileIOHelper.Delete(wnetConnection, resultFilepath);
				}
			}
			catch
			{
			}

			try
			{
				if (FileIOHelper.FileExists(wnetConnection, stubFilepath))
				{
					FileIOHelper.Delete(wnetConnection, stubFilepath);
				}
			}
			catch
			{
			}

			try
			{
				if (FileIOHelper.FileExists(wnetConnection, plinkFilepath))
				{
					FileIOHelper.Delete(wnetConnection, plinkFilepath);
				}
			}
			catch
			{
			}

			try
			{
				if (FileIOHelper.FileExists(wnetConnection, privateKeyFilepath))
				{
					FileIOHelper.Delete(wnetConnection, privateKeyFilepath);
				}
			}
			catch
			{
			}
			try
			{
				if (FileIOHelper.FileExists(wnetConnection, stubConfigFilepath))
				{
					FileIOHelper.Delete(wnetConnection, stubConfigFilepath);
				}
			}
			catch
			{
			}

			// Removes every distributed file, including one skipped by the version check in
			// CopyFiles that already existed on the target.
			foreach (ExeFile exe in m_FileList)
			{
				string filepath = targetPath + @"\" + exe.Name;
				try
				{
					if (FileIOHelper.FileExists(wnetConnection, filepath))
					{
						FileIOHelper.Delete(wnetConnection, filepath);
					}
				}
				catch
				{
				}
			}

			if (deleteDirectory)
			{
				try
				{
					// Reached only when this run created the folder. A failure, for example
					// because the folder is not empty, is only logged at debug level.
					FileIOHelper.DeleteDirectory(wnetConnection, targetPath);
				}
				catch (Exception e)
				{
					if (Logger.IsDebugEnabled)
					{
						Logger.Debug(e.Message);
					}
				}
			}
		}

		/// <summary>
		/// Turns the stub's code into a localized message and a status. Only 0x0001 yields Success,
		/// and every other code yields Failed. Codes are matched exactly, so a combination such as
		/// 0x0003 takes the default message.
		/// </summary>
		private uint ProcessRCStatusReturn(uint uiRetVal, out string strErrorMessage)
		{
			uint uiRetMsg = RemoteControlTask.ProcessRCStatusReturn_Failed;
			switch (uiRetVal)//Remote
			{
				case 0x0001:
					{
						strErrorMessage = NLocalMsg.Get_Exception_String("AG_ERR_RC_001", 2);
						uiRetMsg = RemoteControlTask.ProcessRCStatusReturn_Success;
						break;
					}
				case 0x0002:
					strErrorMessage = NLocalMsg.Get_Exception_String("AG_ERR_SOLE_002", 2);
					break;
				case 0x0004:
					strErrorMessage = NLocalMsg.Get_Exception_String("AG_ERR_SOLE_003", 2);
					break;
				case 0x0008:
					strErrorMessage = NLocalMsg.Get_Exception_String("AG_ERR_RC_002", 2);
					break;
				case 0x0010:
					strErrorMessage = NLocalMsg.Get_Exception_String("AG_ERR_RC_003", 2);
					break;
				case 0x0020:
					strErrorMessage = NLocalMsg.Get_Exception_String("AG_ERR_RC_004", 2);
					break;
				case 0x0040:
					strErrorMessage = NLocalMsg.Get_Exception_String("AG_ERR_RC_005", 2);
					break;
				case 0x0080:
					strErrorMessage = NLocalMsg.Get_Exception_String("AG_ERR_RC_006", 2);
					break;
				case 0x0100:
					strErrorMessage = NLocalMsg.Get_Exception_String("AG_ERR_RC_007", 2);
					break;
				case 0x0200:
					strErrorMessage = NLocalMsg.Get_Exception_String("AG_ERR_RC_008", 2);
					break;
				case 0x0400:
					strErrorMessage = NLocalMsg.Get_Exception_String("AG_ERR_RC_009", 2);
					break;
				case 0x0800:
					strErrorMessage = NLocalMsg.Get_Exception_String("AG_ERR_RC_010", 2);
					break;
				case 0x1000:
					strErrorMessage = NLocalMsg.Get_Exception_String("AG_ERR_RC_011", 2);
					break;
				case 0x2000:
					strErrorMessage = NLocalMsg.Get_Exception_String("AG_ERR_RC_012", 2);
					break;
				case 0x4000:
					strErrorMessage = NLocalMsg.Get_Exception_String("AG_ERR_RC_013", 2);
					break;
				case 0x8000:
					strErrorMessage = NLocalMsg.Get_Exception_String("AG_ERR_RC_014", 2);
					break;
				case 0x20000:
					strErrorMessage = NLocalMsg.Get_Exception_String("AG_ERR_RC_015", 2);
					break;
				case 0x40000:
					strErrorMessage = NLocalMsg.Get_Exception_String("AG_ERR_RC_016", 2);
					break;
				case 0x80000:
					strErrorMessage = NLocalMsg.Get_Exception_String("AG_ERR_RC_017", 2);
					break;
				case 0x100000:
					strErrorMessage = NLocalMsg.Get_Exception_String("AG_ERR_RC_018", 2);
					break;
				case 0x200000:
					strErrorMessage = NLocalMsg.Get_Exception_String("AG_ERR_RC_019", 2);
					break;
				case 0x400000:
					strErrorMessage = NLocalMsg.Get_Exception_String("AG_ERR_RC_020", 2);
					break;
				case 0x800000:
					strErrorMessage = NLocalMsg.Get_Exception_String("AG_ERR_RC_021", 2);
					break;
				case 0x1000000:
					strErrorMessage = NLocalMsg.Get_Exception_String("AG_ERR_RC_022", 2);
					break;
				case 0x2000000:
					strErrorMessage = NLocalMsg.Get_Exception_String("AG_ERR_RC_023", 2);
					break;
				case 0x4000000:
					strErrorMessage = NLocalMsg.Get_Exception_String("AG_ERR_RC_024", 2);
					break;
				// These two codes also come from LaunchLocalProcess itself, which reuses them to
				// report a tunnel connect failure and a failed VNC probe.
				case 0x8000000:// ssh tunnel launch failure
					strErrorMessage = "Agent failed to launch SSH tunnel.";
					break;
				case 0x10000000:  // local server not reachable
					strErrorMessage = "Could not connect to the local server.";
					break;
				default:
					strErrorMessage = NLocalMsg.Get_Exception_String("AG_ERR_RC_025", 2);
					break;
			}
			return uiRetMsg;
		}

		/// <summary>
		/// Runs every target in list order and turns each exception into a per-target result, so
		/// one failing target does not stop the others. Statuses: 210 for setup failures, 103 for
		/// access or reachability failures without credentials, 202 for the same with credentials,
		/// and 201 for anything else.
		/// </summary>
		protected override void Launch()
		{
			if (Logger.IsDebugEnabled)
			{
				Logger.Debug("RemoteControlTask.Launch() begin.");
			}
			base.Launch();

			if (Logger.IsDebugEnabled)
			{
				Logger.DebugFormat("m_usePsexec = {0}", m_usePsexec.ToString());
			}

			// Started once for the whole loop, so all targets share one m_timeout budget.
			timeoutWatcher.Start();
			foreach (string ip in m_targetIPList)
			{
				// Set before the stop check so that RemoteDeviceCleanup can compare it with the
				// list.
				targetDevice = ip;
				// To stop in mid-way the execution if a stopped status is received
				if (StatusMachine.Instance.Status == AgentStatus.Stopping)
					break;
				try
				{
					if (Utility.IsLocalHost(ip))
					{
						// A target recognized as this machine always takes the WMI/local Launch
						// route with loopback, even when psexec is requested.
						Launch("127.0.0.1");
					}
					else if (!m_usePsexec)
					{
						Launch(ip);
					}
					else
					{
						PsexecLaunch(ip);
					}
				}
				catch (InstallNotStartedException installNotStartedException)
				{
					if (Logger.IsErrorEnabled)
					{
						Logger.ErrorFormat("[" + m_threadId + "] Launch: exception caught when executing task in {0}. Error = {1}",
							ip, installNotStartedException.Message);
					}
					// The extra message is appended only on the WMI route of a remote target,
					// meaning no psexec and not Agent mode.
					CreateActivityResultData(ip, 210, installNotStartedException.Message + ((m_usePsexec || m_ApplianceType == ApplianceType.Agent) ?
						"" : NLocalMsg.Get_Exception_String("AG_ERR_REME_018")));
				}
				catch (WMIAccessDenyException accessDenyError)
				{
					// according to the section on 'Reteive a returned ... there is no return value associated with an access exception'
					if (String.IsNullOrEmpty(m_userName) || String.IsNullOrEmpty(m_password))
					{
						CreateActivityResultData(ip, 103, NLocalMsg.Get_Exception_String("AG_ERR_REMO_004") + ((m_usePsexec || m_ApplianceType == ApplianceType.Agent) ?
							"" : NLocalMsg.Get_Exception_String("AG_ERR_REME_018")));
					}
					else
					{
						CreateActivityResultData(ip, 202, accessDenyError.Message + ((m_usePsexec || m_ApplianceType == ApplianceType.Agent) ?
							"" : NLocalMsg.Get_Exception_String("AG_ERR_REME_018")));
					}
				}
				catch (WMIUnreachableException unreachableError)
				{
					// according to the section on 'Reteive a returned ... there is no return value associated with an access exception'
					if (String.IsNullOrEmpty(m_userName) || String.IsNullOrEmpty(m_password))
					{
						CreateActivityResultData(ip, 103, NLocalMsg.Get_Exception_String("AG_ERR_REMO_004") + ((m_usePsexec || m_ApplianceType == ApplianceType.Agent) ?
							"" : NLocalMsg.Get_Exception_String("AG_ERR_REME_018")));
					}
					else
					{
						CreateActivityResultData(ip, 202, unreachableError.Message + ((m_usePsexec || m_ApplianceType == ApplianceType.Agent) ?
							"" : NLocalMsg.Get_Exception_String("AG_ERR_REME_018")));
					}
				}
				catch (Exception exp)
				{
					if (Logger.IsErrorEnabled)
					{
						Logger.ErrorFormat("[" + m_threadId + "] Launch: exception caught when executing task in {0}. Error = {1}",
							ip, exp.Message);
					}
					CreateActivityResultData(ip, 201, exp.Message + ((m_usePsexec || m_ApplianceType == ApplianceType.Agent) ?
							"" : NLocalMsg.Get_Exception_String("AG_ERR_REME_018")));
				}
			}
		}

        /// <summary>
        /// Empty here. An override is expected to write the stub config into the staging folder,
        /// because CopyFiles copies that file without checking that it exists.
        /// </summary>
        protected virtual void CreateStubConfig(String strFile)
        {
        }

		/// <summary>
		/// Removes the local config, key file and staging folder again, ignoring errors. This
		/// covers runs where RemoteDeviceCleanup did not reach its last-target branch.
		/// </summary>
		protected override void DoAfterLaunch()
		{
			base.DoAfterLaunch();

			// Clean up private key file.
			string remoteControlDir = AppDomain.CurrentDomain.BaseDirectory + m_uniqueID;
			if (Directory.Exists(remoteControlDir))
			{
				String filePath = remoteControlDir + "\\" + RemoteControlTask.REMOTECONTROL_STUBFILE;
				try
				{
					File.Delete(filePath);
				}
				catch
				{
				}

				filePath = remoteControlDir + "\\" + PRIVATEKEY_FILENAME + "." + m_uniqueID;
				try
				{
					File.Delete(filePath);
				}
				catch
				{
				}

				try
				{
					Directory.Delete(remoteControlDir); // Local directory
				}
				catch
				{
				}
			}
		}

		public override T_RemoteExecutionTaskResult Execute(Hashtable taskParameter)
		{
			ParseParameter(taskParameter);

			bool bCanContinue = true;

            // Disconnect tasks skip the server test. m_strRCTask defaults to "", so Contains does
            // not fail on a missing parameter.
            if (!m_strRCTask.Contains("Disconnect") && !TestServerAvailability())
			{
				bCanContinue = false;
				if (Logger.IsErrorEnabled)
				{
					Logger.Error("The required server is not running: " + m_strRCType);
				}
				// When the test fails, one result with status 201 is recorded for the first target
				// only, and no launch or cleanup step runs.
				CreateActivityResultData(m_targetIPList[0], 201, NLocalMsg.Get_Exception_String("AG_ERR_REMO_045", 0) + m_strRCType);
			}
			if (bCanContinue)
			{
				DoBeforeLaunch();
				Launch();
				DoAfterLaunch();
			}
			return GenerateTaskResult();
		}

		// Sends the event that shuts down all UDP and HTTPS tunnels of this task
        private void StopAlternateTunnels()
        {
            try
			{
                if (Logger.IsInfoEnabled)
                    Logger.Info("Starting to send event to shut down UDP and HTTPS tunnels. ");

                dradaria.agent.framework.xmpp.ShutDownTunnels shutDownTunnelsEventDelegate =
                    new dradaria.agent.framework.xmpp.ShutDownTunnels(UIMessageExchange.shutDownAllUDPAndHTTPTunnels);
                TunnelProperties tp = new TunnelProperties();
                // Uses the numeric task ID (0 when absent) and leaves every other tunnel property
                // at its default.
                tp.RemoteControlTaskId = this.remoteControlTaskID.ToString();
                shutDownTunnelsEventDelegate(tp);

                if (Logger.IsInfoEnabled)
                    Logger.Info("Finished sending event to shut down UDP and HTTPS tunnels. ");

            }
			catch (Exception e)
			{
                Logger.Error(" **** ERROR: Failed to send event to shut down UDP and HTTPS tunnels because: ", e);
            }

        }
        /// <summary>
        /// Copies the stub, the helper, the key file, the stub config and the listed files to the
        /// target. Agent mode uses File.Copy into the absolute targetWorkDir, and the other mode
        /// uses FileIOHelper.Copy into m_targetUNCPath. Copies of the stub and helper, and of each
        /// listed file, are serialized by named mutexes.
        /// </summary>
        private void CopyFiles(string targetIP, string targetWorkDir, bool usePsexec)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat("CopyFiles(\"{0}\", \"{1}\", {2})", Utility.ReplaceNullStringWithEmptyString(targetIP),
                    Utility.ReplaceNullStringWithEmptyString(targetWorkDir), usePsexec.ToString());

                Logger.Debug("CopyFiles(...): m_remoteDrive=" + m_remoteDrive);
            }
			string remoteDrive = m_remoteDrive;
            if (string.IsNullOrEmpty(targetWorkDir))
            {
                m_targetUNCPath = @"\\" + targetIP + @"\" + remoteDrive + @"\";
            }
            else
            {
                m_targetUNCPath = @"\\" + targetIP + @"\" + remoteDrive + @"\" + targetWorkDir + @"\";
            }

            // The agent folder is the parent of the application base directory, and the cache lies
            // beneath it.
            DirectoryInfo directoryInfo = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            DirectoryInfo parentInfo = directoryInfo.Parent;
            string agentDirectory = parentInfo.FullName;

            bool createdNew = false;
            // This is a machine-wide named mutex keyed on the stub file name, so stub and plink
            // copies from concurrent tasks in any process are serialized. When createdNew is true the
            // mutex was created already owned by this thread. Otherwise this thread waits on it.
            // Either way it is owned here, and ReleaseMutex in the finally must run exactly once.
            Mutex mutexStub = new Mutex(true, STUB_FILENAME, out createdNew);
            if (!createdNew)
            { mutexStub.WaitOne(); }

            try
            {
                // Local copies overwrite existing files of the same name.
                if (m_ApplianceType == ApplianceType.Agent)
                {
                    //copy RemoteControlStub.exe from RCT folder to SysWOW64 folder
                    File.Copy(agentDirectory + @"\" + Keys.AgentCacheDirectory + @"\" + STUB_FILENAME, targetWorkDir + @"\" + STUB_FILENAME, true);

                    if (Logger.IsDebugEnabled)
                    {
                        Logger.DebugFormat("[" + m_threadId + "] CopyFiles(): Copy file. Source = {0}. Target = {1}.",
                           agentDirectory + @"\" + Keys.AgentCacheDirectory + @"\" + STUB_FILENAME, targetWorkDir + @"\" + STUB_FILENAME);
                    }

                    //copy plink.exe from RCT cache to SysWOW64 folder
                    File.Copy(agentDirectory + @"\" + Keys.AgentCacheDirectory + @"\" + PLINK_FILENAME, targetWorkDir + @"\" + PLINK_FILENAME, true);

                    if (Logger.IsDebugEnabled)
                    {
                        Logger.DebugFormat("[" + m_threadId + "] CopyFiles(): Copy file. Source = {0}. Target = {1}.",
                            agentDirectory + @"\" + Keys.AgentCacheDirectory + @"\" + PLINK_FILENAME, targetWorkDir + @"\" + PLINK_FILENAME);
                    }
                }
                else
                {
                    // For a 64 bit target launched through psexec the stub goes to the system32 folder
                    if (m_64bit == true && usePsexec == true)
                    {
                        string fullTargetDirectory;
                        if (string.IsNullOrEmpty(targetWorkDir))
                        {
                            fullTargetDirectory = @"\\" + targetIP + @"\" + remoteDrive + @"\";
                        }
                        else
                        {
                            fullTargetDirectory = @"\\" + targetIP + @"\" + remoteDrive + @"\" + targetWorkDir.Replace(SYS64DIR, SYS32DIR) + @"\";
                        }
                        if (Logger.IsDebugEnabled)
                        {
                            Logger.Debug("Copying RemoteControlStub.exe to " + fullTargetDirectory);
                        }
                        FileIOHelper.Copy(m_wnetConnection, agentDirectory + @"\" + Keys.AgentCacheDirectory + @"\" + STUB_FILENAME, fullTargetDirectory + STUB_FILENAME);
						if (Logger.IsDebugEnabled)
						{
							Logger.DebugFormat("[" + m_threadId + "] CopyFiles(): Copy file. Source = {0}. Target = {1}.",
								agentDirectory + @"\" + Keys.AgentCacheDirectory + @"\" + STUB_FILENAME, fullTargetDirectory + STUB_FILENAME);
						}
					}
					else
					{
						//copy RemoteControlStub.exe from RCT folder to the target working folder
						FileIOHelper.Copy(m_wnetConnection, agentDirectory + @"\" + Keys.AgentCacheDirectory + @"\" + STUB_FILENAME, m_targetUNCPath + STUB_FILENAME);
						if (Logger.IsDebugEnabled)
						{
							Logger.DebugFormat("[" + m_threadId + "] CopyFiles(): Copy file. Source = {0}. Target = {1}.",
								agentDirectory + @"\" + Keys.AgentCacheDirectory + @"\" + STUB_FILENAME, m_targetUNCPath + STUB_FILENAME);
						}
					}
                    //copy plink.exe from RCT cache to SysWOW64 folder
                    FileIOHelper.Copy(m_wnetConnection, agentDirectory + @"\" + Keys.AgentCacheDirectory + @"\" + PLINK_FILENAME, m_targetUNCPath + PLINK_FILENAME);

                    if (Logger.IsDebugEnabled)
                    {
                        Logger.DebugFormat("[" + m_threadId + "] CopyFiles(): Copy file. Source = {0}. Target = {1}.",
                            agentDirectory + @"\" + Keys.AgentCacheDirectory + @"\" + PLINK_FILENAME, m_targetUNCPath + PLINK_FILENAME);
                    }
                }
            }
            finally
            {
                mutexStub.ReleaseMutex();
                mutexStub.Close();
            }

            // copy private key file
            string remoteControlDir = AppDomain.CurrentDomain.BaseDirectory + m_uniqueID;
            String privateKeyFilename = PRIVATEKEY_FILENAME + "." + m_uniqueID;
            // The key is copied only when the task supplied one and DoBeforeLaunch wrote it to the
            // staging folder.
            if (!string.IsNullOrEmpty(m_strPrivateKey) && File.Exists(remoteControlDir + @"\" + privateKeyFilename))
            {
                if (m_ApplianceType == ApplianceType.Agent)
                {
                    //copy private key to %systemroot/syswow64/ (or system32 according os bit) folder
                    File.Copy(remoteControlDir + @"\" + privateKeyFilename, targetWorkDir + @"\" + privateKeyFilename, true);

                    if (Logger.IsDebugEnabled)
                    {
                        Logger.DebugFormat("[" + m_threadId + "] CopyFiles(): Copy file. Source = {0}. Target = {1}.",
                            remoteControlDir + @"\" + privateKeyFilename, targetWorkDir + @"\" + privateKeyFilename);
                    }
                }
                else
                {
                    //copy private key to backup folder
                    FileIOHelper.Copy(m_wnetConnection, remoteControlDir + @"\" + privateKeyFilename, m_targetUNCPath + privateKeyFilename);
                }
            }
            // The variable is reused for the config file name. This copy has no existence check,
            // so a missing config makes it throw.
            privateKeyFilename = RemoteControlTask.REMOTECONTROL_STUBFILE;
            if (m_ApplianceType == ApplianceType.Agent)
            {
                // copy config file to %systemroot/syswow64/ (or system32 according os bit) folder
                File.Copy(remoteControlDir + @"\" + privateKeyFilename, targetWorkDir + @"\" + privateKeyFilename, true);

                if (Logger.IsDebugEnabled)
                {
                    Logger.DebugFormat("[" + m_threadId + "] CopyFiles(): Copy file. Source = {0}. Target = {1}.",
                        remoteControlDir + @"\" + privateKeyFilename, targetWorkDir + @"\" + privateKeyFilename);
                }
            }
            else
            {
                //copy config file to %systemroot/syswow64/ or system32 folder
                FileIOHelper.Copy(m_wnetConnection, remoteControlDir + @"\" + privateKeyFilename, m_targetUNCPath + privateKeyFilename);
            }

            // Distribute to target

            for (int i = 0; i < m_FileList.Count; i++)
            {
                ExeFile file = (ExeFile)m_FileList[i];
                if (Logger.IsDebugEnabled)
                {
                    Logger.DebugFormat("Next distribution file = \"{0}\"", file.Name);
                }
                // A listed file that is absent from the cache is skipped without any result or log
                // at error level.
                if (File.Exists(agentDirectory + @"\" + Keys.AgentCacheDirectory + @"\" + file.Name))
                {
                    // Only a file with this name, compared case-insensitively, is checked for an
                    // existing copy before being copied.
                    if (file.Name.Equals("VNCSetup.EXE", 
                        StringComparison.OrdinalIgnoreCase))
                    {
                        String fullPathToFileInCache = 
                            System.IO.Path.Combine(System.IO.Path.Combine(agentDirectory, Keys.AgentCacheDirectory), file.Name);
                        String fullPathToFileInSystemDirectory = 
                            System.IO.Path.Combine(targetWorkDir, file.Name);
                        if (Logger.IsDebugEnabled)
                        {
                            Logger.DebugFormat("fullPathToFileInCache: {0}", fullPathToFileInCache);
                        }
                        if (Logger.IsDebugEnabled)
                        {
                            Logger.DebugFormat("fullPathToFileInSystemDirectory: {0}", fullPathToFileInSystemDirectory);
                        }

                        // An equal ProductVersion already in place skips the copy and the mutex
                        // for this file.
                        if (CheckIfFileExistsAndProductVersionMatches(fullPathToFileInCache, fullPathToFileInSystemDirectory))
                        {
                            if (Logger.IsInfoEnabled)
                            {
                                Logger.InfoFormat("Not copying file because the correct version already exists in the target location: {0}",
                                    fullPathToFileInSystemDirectory);
                            }
                            continue; //Skip copying this file, it already exists and is the right version.
                        }
                    }
                    bool creat = false;
                    // Named after the file, so concurrent tasks copying the same file name take
                    // turns. Ownership works as for the stub mutex above.
                    Mutex mutex = new Mutex(true, file.Name, out creat);
                    if (!creat)
                    { mutex.WaitOne(); }
                    try
                    {
                        if (m_ApplianceType == ApplianceType.Agent)
                        {
                            if (Logger.IsDebugEnabled)
                            {
                                Logger.DebugFormat("[" + m_threadId + "] CopyFiles(): Copy file. Source = {0}. Target = {1}.",
                                    agentDirectory + @"\" + Keys.AgentCacheDirectory + @"\" + file.Name, targetWorkDir + @"\" + file.Name);
                            }
                            File.Copy(agentDirectory + @"\" + Keys.AgentCacheDirectory + @"\" + file.Name,
                                targetWorkDir + @"\" + file.Name, true);
                        }
                        else
                        {
                            FileIOHelper.Copy(m_wnetConnection, agentDirectory + @"\" + Keys.AgentCacheDirectory + @"\" + file.Name,
                                m_targetUNCPath + file.Name);

                            if (Logger.IsDebugEnabled)
                            {
                                Logger.DebugFormat("[" + m_threadId + "] CopyFiles(): Copy file. Source = {0}. Target = {1}.",
                                    agentDirectory + @"\" + Keys.AgentCacheDirectory + @"\" + file.Name, m_targetUNCPath + file.Name);
                            }
                        }
                    }
                    finally
                    {
                        mutex.ReleaseMutex();
                        mutex.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when both files can be read and their ProductVersion strings match,
        /// ignoring case. A missing file, an unreadable file or a null version throws, and the
        /// catch turns that into false, which means copy again.
        /// </summary>
        private static bool CheckIfFileExistsAndProductVersionMatches(String fullPathToFileInCache, String fullPathToFileInSystemDirectory)
        {
            try
            {
                System.Diagnostics.FileVersionInfo cacheCopyOfFile = System.Diagnostics.FileVersionInfo.GetVersionInfo(fullPathToFileInCache);
                System.Diagnostics.FileVersionInfo systemDirVersionOfFile = System.Diagnostics.FileVersionInfo.GetVersionInfo(fullPathToFileInSystemDirectory);
                if (cacheCopyOfFile.ProductVersion.Equals(systemDirVersionOfFile.ProductVersion, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            catch
            {
                // If there is an error, we can't determine the version or the file doesn't exist.  Therefore, 
                // do the default, false, which will imply that we should recopy the file.
            }
            return false;
        }

        /// <summary>
        /// Starts command, waits for it to exit within the shared time budget, and reads the stub's
        /// result file. When useTunnelingLibrary is set and the stub succeeded, it also opens the
        /// SSH tunnel and probes the VNC server. Exactly one result is recorded, except when the
        /// agent is stopping.
        /// </summary>
        private void LaunchLocalProcess(string targetIP, string command, string arguments, string argumentsForLog,
                                        string workingDirectory, bool useWorkingDirectory, bool useTunnelingLibrary)
        {
            try
            {
                // Lines are gathered first so that they reach the log as one info entry.
                // argumentsForLog is logged instead of arguments.
                using (System.IO.StringWriter builder = new System.IO.StringWriter())
                {
                    if (Logger.IsInfoEnabled)
                    {
                        builder.WriteLine("LaunchLocalProcess - begin");

                    }
                    if (Logger.IsDebugEnabled)
                    {
                        builder.WriteLine("  targetIP = {0}", targetIP);
                        builder.WriteLine("  command = {0}", command);
                        builder.WriteLine("  argumentsForLog = {0}", argumentsForLog);
                        builder.WriteLine("  workingDirectory = {0}", workingDirectory);
                        builder.WriteLine("  useWorkingDirectory = {0}", useWorkingDirectory);
                        builder.WriteLine("  useTunnelingLibrary = {0}", useTunnelingLibrary);
                    }
                    builder.Flush();
                    if (Logger.IsInfoEnabled)
                    {
                        Logger.Info(builder.ToString());
                    }
                }

                Process p = null;

                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.UseShellExecute = false;
                startInfo.CreateNoWindow = true;

                startInfo.FileName = command;
                startInfo.Arguments = arguments;

                // Without the flag, workingDirectory is not applied to the process but still
                // locates the result file in Agent mode.
                if (useWorkingDirectory)
                {
                    startInfo.WorkingDirectory = workingDirectory;
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug("[" + m_threadId + "] LaunchLocalProcess - Working directory set to: " +
                            workingDirectory);
                    }
                }

                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug("[" + m_threadId + "] Local command: " + command);
                }
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug("[" + m_threadId + "] Local arguments: " + argumentsForLog);
                }
                try
                {
                    // A start failure is wrapped in GenericException, whose message names the
                    // command and carries the original error text.
                    p = Process.Start(startInfo);
                    Logger.Debug("[" + m_threadId + "] Process started");
                }
                catch (Exception e)
                {
                    // Process.Start can fail in a number of different ways
                    // including Win32Exception.
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.DebugFormat("[" + m_threadId + "] Failed to run {0}. Exception: {1}", STUB_FILENAME, e.Message);
                    }
                    throw new GenericException(
                        NLocalMsg.Get_Exception_String("AG_ERR_WMI_044", 2) + ": " +
                                   command + ". " + NLocalMsg.Get_Exception_String("AG_ERR_CIRC_022", 2) + e.Message);
                }
                if (p == null)
                {
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug("[" + m_threadId + "] Process returned null");
                    }
                    throw new GenericException(NLocalMsg.Get_Exception_String("AG_ERR_REMO_044", 2) + command);
                }

                int iDone = 0;
                // Checks every 100 ms for the process to exit, under the same stopwatch and stop
                // check as Launch. iDone becomes 1 once a result is recorded.
                do
                {
                    if (p.HasExited)
                    {
                        string outputFilePath = "";
                        // In probe mode, the result file is read from the UNC folder set by
                        // CopyFiles, after reconnecting the share.
                        if (m_ApplianceType != ApplianceType.Agent)
                        {
                            outputFilePath = m_targetUNCPath + RemoteControlTask.REMOTE_RESULT_FILE_PREFIX + m_uniqueID;
                            if (m_wnetConnection != null)
                            {
                                m_wnetConnection.Connect();
                            }
                        }
                        else
                        {
                            outputFilePath = workingDirectory + "\\" + RemoteControlTask.REMOTE_RESULT_FILE_PREFIX + m_uniqueID;
                        }

                        if (Logger.IsDebugEnabled)
                        {
                            Logger.Debug("About to try to read from file: " + outputFilePath);
                        }
                        string execstring = File.ReadAllText(outputFilePath);
                        // Parsed as in Launch: non-numeric text or a negative value throws and is
                        // not caught here.
                        int returnValue = int.Parse(execstring);
                        string strMessage = "";
                        uint remoteRCStatusUint = Convert.ToUInt32(returnValue);

                        uint retVal = ProcessRCStatusReturn(remoteRCStatusUint, out strMessage);
                        if (retVal == ProcessRCStatusReturn_Success && useTunnelingLibrary)
                        {
                            SSHTunnelInfo sshInfo = new SSHTunnelInfo();

                            sshInfo.TargetHost = targetIP;
                            // Both ports must be numeric strings, or int.Parse throws and no
                            // result is recorded by this method.
                            sshInfo.TargetPort = int.Parse(m_strHostPort);
                            sshInfo.OpenSSHStylePrivateKey = m_OpenSSHStylePrivateKey;
                            sshInfo.ServerPort = int.Parse(m_strRemotePort);
                            sshInfo.ServerHost = m_strSSHServerIP;
                            sshInfo.SSHUsername = m_strSSHServerUserName;
                            Thread.Sleep(100);
                            if (Logger.IsDebugEnabled)
                            {
                                Logger.Debug("Launching tunnel");
                            }

                            // The tunnel is always requested as VNC, whatever m_strRCType holds.
                            TunnelConnectionResult tcResult = SSHTunnelManager.Instance.Connect(remoteControlTaskID, RemoteControlType.VNC, sshInfo);
                            if (tcResult == TunnelConnectionResult.SUCCESS)
                            {
                                //This logic will test the VNC server connection.
                                bool vncServerIsAccesible = false;
                                int numRetries = 0;
                                // Probes up to 30 times, 2 s apart, for an "RFB" reply, which is
                                // about 60 s in the worst case before the failure code is
                                // substituted.
                                while (!vncServerIsAccesible && numRetries < 30)
                                {
                                    if (Logger.IsDebugEnabled)
                                    {
                                        Logger.Debug("Testing VNC server.");
                                    }
                                    vncServerIsAccesible = RCUtil.TestAvailablility(sshInfo.TargetPort, "RFB");
                                    if (vncServerIsAccesible)
                                    {
                                        if (Logger.IsDebugEnabled)
                                        {
                                            Logger.Debug("VNC server connectivity test was successful.");
                                        }
                                        break;
                                    }
                                    else
                                    {
                                        numRetries++;
                                        if (Logger.IsDebugEnabled)
                                        {
                                            Logger.Debug("Failed VNC server connectivity test.  Sleeping for 2 s.");
                                        }
                                        Thread.Sleep(2000);
                                    }
                                }
                                if (!vncServerIsAccesible)
                                {
                                    retVal = ProcessRCStatusReturn(0x10000000, out strMessage);
                                }
                                if (Logger.IsDebugEnabled)
                                {
                                    Logger.Debug("Submitting response.");
                                }

                            }
                            else
                            {
                                retVal = ProcessRCStatusReturn(0x8000000, out strMessage);
                            }
                            CreateActivityResultData(targetIP, retVal, strMessage);

                        }
                        else
                        {
                            CreateActivityResultData(targetIP, retVal, strMessage);
                        }
                        iDone++;
                        break;
                    }
                    Thread.Sleep(100);
                } while (timeoutWatcher.ElapsedMilliseconds < m_timeout * 1000 &&
                     StatusMachine.Instance.Status != AgentStatus.Stopping && iDone == 0);

                // If the loop ended without a result and the process is still running, it is
                // killed and status 204 is recorded. If the process has exited and the agent is
                // not stopping, the result file is read once more.
                if (iDone == 0)
                {
                    if (!p.HasExited)
                    {
                        p.Kill();
                        if (Logger.IsDebugEnabled)
                        {
                            Logger.Debug("[" + m_threadId + "] Process timed out");
                        }
                        CreateActivityResultData(targetIP, 204, "Timeout (Unknown Results).");
                    }
                    else if (StatusMachine.Instance.Status != AgentStatus.Stopping)
                    {
                        string outputFilePath = "";
                        if (m_ApplianceType != ApplianceType.Agent)
                        {
                            outputFilePath = m_targetUNCPath + RemoteControlTask.REMOTE_RESULT_FILE_PREFIX + m_uniqueID;
                            if (m_wnetConnection != null)
                            {
                                m_wnetConnection.Connect();
                            }
                        }
                        else
                        {
                            outputFilePath = workingDirectory + "\\" + RemoteControlTask.REMOTE_RESULT_FILE_PREFIX + m_uniqueID;
                        }

                        string execstring = File.ReadAllText(outputFilePath);
                        int returnValue = int.Parse(execstring);
                        string strMessage = "";
                        uint remoteRCStatusUint = Convert.ToUInt32(returnValue);

                        uint retVal = ProcessRCStatusReturn(remoteRCStatusUint, out strMessage);
                        CreateActivityResultData(targetIP, retVal, strMessage);
                    }
                }
            }
            finally
            {
                if (Logger.IsInfoEnabled)
                {
                    Logger.Info("LaunchLocalProcess - end");
                }
            }
        }

        /// <summary>
        /// timeout is in minutes, because it is used as the minutes field of the TimeSpan. Checks
        /// every 200 ms and returns true on exit, or false on timeout or when the agent begins
        /// stopping.
        /// </summary>
        public bool WaitProcessToComplete(Process process, int timeout)
        {
            // returns false - timeout
            DateTime now = DateTime.Now;
            DateTime endTime = now.Add(new TimeSpan(0, timeout, 0));
            int SLEEPINTERVAL = 200;
            while (DateTime.Now.CompareTo(endTime) < 0 && StatusMachine.Instance.Status != AgentStatus.Stopping)
            {
                if (process.HasExited)
                    return true;
                Thread.Sleep(SLEEPINTERVAL);
            }
            return false;
        }

        /// <summary>
        /// Force-ends the stub by image name. In Agent mode no /S, /U or /P is given, so taskkill
        /// acts on this machine. timeout is handed on in minutes, and only the argument line with
        /// the placeholder password is logged.
        /// </summary>
        private void KillRemoteControlStub(string targetIP, string userName, string password, int timeout, string filename)
        {
            // Commandline : taskkill /S <targetIp> /U <userName> /P <password> /F /IM RemoteControlStub.exe
            bool usePsexec = (m_ApplianceType == ApplianceType.Agent);

            Process p = null;

            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;

            startInfo.FileName = "taskkill.exe";
            startInfo.Arguments = (usePsexec ? "" : "/S " + targetIP) +
                                  (usePsexec ? "" : " /U " + QuoteStringIfNeeded(userName)) +
                                  (usePsexec ? "" : " /P " + QuoteStringIfNeeded(password)) +
                                  " /F /IM RemoteControlStub.exe";
            // Create same command line but containing somePassword instead of userpassword
            string fakeArguments = (usePsexec ? "" : "/S " + targetIP) +
                                  (usePsexec ? "" : " /U " + QuoteStringIfNeeded(userName)) +
                                  (usePsexec ? "" : " /P somePassword") +
                                  " /F /IM RemoteControlStub.exe";
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("KillRemoteControlStub: Arguments: " + fakeArguments);
            }
            try
            {
                p = Process.Start(startInfo);
                if (p != null)
                {
                    if (WaitProcessToComplete(p, timeout) == false)
                    {
                        if (!p.HasExited)
                            p.Kill();
                    }
                }
            }
            catch (Exception exp)
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.Error("KillRemoteControlStub", exp);
                }
            }
        }

		/// <summary>
		/// Returns true without any check for VNC, Remote Support Manager, null or "". For other
		/// types it connects to the first target on HostPort with 10 s timeouts. For GenericVNC,
		/// SSH and Web it reads one block (up to 4096 bytes), so a server that sends nothing within
		/// 10 s fails. Any exception yields false.
		/// </summary>
		protected bool TestServerAvailability()
		{
			bool bRetVal = true; //Should Continue
			string socketCheck = "";

			if (m_strRCType != null)
				m_strRCType.Trim();
			if ((m_strRCType != RemoteControlTask.RC_TYPE_VNC) && (m_strRCType != RemoteControlTask.RC_TYPE_RSM) && (m_strRCType != null) && (m_strRCType != ""))
			{
				TcpClient socket = null;
				TcpClient socket2 = null;
				try
				{
					socket = new TcpClient();

					socket.ReceiveTimeout = 10000;
					socket.SendTimeout = 10000;
					// m_targetIPList has at least one entry here, because ParseParameter throws
					// otherwise. A non-numeric HostPort throws FormatException, which yields
					// false.
					socket.Connect(m_targetIPList[0], Int32.Parse(m_strHostPort));

					if (Logger.IsDebugEnabled)
					{
						Logger.Debug("Doing connectivity test for RC type: " + m_strRCType + " port: " + m_strHostPort + " IP: " + m_targetIPList[0].ToString());
					}
					//Now get a response from this host to ensure a "sane" connection.
					if (m_strRCType == "GenericVNC" || m_strRCType == "SSH" || m_strRCType == RemoteControlTask.RC_TYPE_WEB)
					{
						NetworkStream networkStream = socket.GetStream();
						//Defining the buffer size as Byte[4096]
						Byte[] bytesReceived = new Byte[4096];

						// Reading data from socket
						int numOfBytes = networkStream.Read(bytesReceived, 0, bytesReceived.Length);

						//Store the received string from bytes read as "socketCheck"
						socketCheck = Encoding.ASCII.GetString(bytesReceived, 0, numOfBytes);
						networkStream.Close();
					}

					// Every type except GenericVNC also needs HostPort2 to accept a connection
					// when HostPort2 is set.
					if (m_strRCType != "GenericVNC")
					{
						if (m_strHostPort2 != null)
							m_strHostPort2.Trim();
						if (!string.IsNullOrEmpty(m_strHostPort2))
						{
							socket2 = new TcpClient();

							socket2.ReceiveTimeout = 10000;
							socket2.SendTimeout = 10000;
							socket2.Connect(m_targetIPList[0], Int32.Parse(m_strHostPort2));
						}
					}
				}
				catch (Exception e)
				{
					if (Logger.IsErrorEnabled)
					{
						Logger.Error("TestServerAvailability() got exception: ", e);
					}
					bRetVal = false;
				}
				finally
				{
					if (socket2 != null)
						socket2.Close();
					if (socket != null)
						socket.Close();
				}
				if (bRetVal)
				{
					// The banner must start with "RFB" for GenericVNC or "SSH-" for SSH. A Web
					// banner is read but its content is not checked.
					if (m_strRCType == "GenericVNC" && (false == socketCheck.StartsWith("RFB")))
					{
						bRetVal = false;
					}
					if (m_strRCType == "SSH" && (false == socketCheck.StartsWith("SSH-")))
					{
						bRetVal = false;
					}
				}
			}
			return bRetVal;
		}
	}
}
