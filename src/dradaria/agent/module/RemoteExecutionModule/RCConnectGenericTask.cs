/*
 * Carries out a remote-control connect task. Execute admits the task against a process-wide
 * counter, parses its parameters, checks that the required server is running, starts a plink.exe
 * reverse SSH tunnel through cmd.exe and, for SOLIDER tasks whose IDER type is "Remote", opens an
 * IDER session to the target. Each step runs only if the previous one succeeded. A failing step
 * records its own error result, and only a run in which every step succeeds records the success
 * result. The static counter is raised on admission and is lowered only through
 * DecreaseTaskNumber. SSH setup is serialized across instances by a static mutex, and the tunnel's
 * process ID is stored under a registry subkey named after the target host.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;
using dradaria.agent.framework.serverproxy;
using ExceptionHandler = dradaria.agent.framework.exception.ExceptionHandler;
using dradaria.agent.framework.rpc;
using System.IO;
using dradaria.agent.module.probeserver;
using System.Diagnostics;
using Microsoft.Win32;
using dradaria.agent.framework.util;
using ProtocolDatabase = dradaria.agent.framework.ProtocolDatabase;
using dradaria.agent.framework.logger;
using dradaria.agent.framework.exception;
using dradaria.agent.framework.configuration;
using dradaria.agent.framework;
using System.Security.Principal;
using System.Threading;

namespace dradaria.agent.module.RemoteExecutionModule
{
	class RCConnectGenericTask : RemoteControlTask
	{
		/// <summary>
		/// Count of admitted tasks in this process, guarded by lockTaskNumber.
		/// IsMaxTaskNumberReached raises it and DecreaseTaskNumber lowers it.
		/// </summary>
		private static int taskNumber = 0;
		/// <summary>
		/// Read once when the class is initialized, so this process does not see later changes to
		/// the configured limit.
		/// </summary>
		private static int maxTaskNumberAllowed = GetMaxRemoteControlTaskNumber();
		private static object lockTaskNumber = new object();
		/// <summary>
		/// Serializes InstallSsh so that concurrent tasks cannot download and run the installer at
		/// the same time.
		/// </summary>
		private static object lockIsOpenSshInstalled = new object();

		private const string SSHRegKey = @"SOFTWARE\N-able Technologies\OpenSshPack";
		private const string SSHWorkingDirKey = "WorkingDir";
		/// <summary>
		/// Base key under which SetupSshTunnel stores SshProcessId, in a subkey named after the
		/// target host.
		/// </summary>
		internal const string SSHProcessKey = @"SOFTWARE\N-able Technologies\Windows Software Probe\Remote Control\";

		/// <summary>
		/// Matches whitespace and cmd.exe metacharacters. Any match makes IsSafeArgument reject the
		/// value, because the tunnel arguments are parsed by a cmd.exe /C command line.
		/// </summary>
		private static Regex unsafeArgumentChars = new Regex( @"[\s&|<>^""%()!;,`]" );

		private string m_RemoteControlTaskId = "";
		/// <summary>
		/// Process-wide mutex that serializes SetupSshTunnel, so only one task at a time copies
		/// plink.exe, writes its key file and starts a tunnel.
		/// </summary>
		private static System.Threading.Mutex fileMutex = new System.Threading.Mutex();
		private string m_targetHostname = "";  // For AMT use only. By default m_targetHostname = m_targetIPList[0].
												 //New parms for VNC 2nd tunnel
		private string m_RemotePort2 = "";
		private string m_HostPort2 = "";

		//New parms for SOLIDER
		private string m_IDERType = "";
		private string m_IDERImageType = "";
		private string m_IDERFloppyDrive = "";
		private string m_IDERFloppyImage = "";
		private string m_IDERCDROMDrive = "";
		private string m_IDERCDROMImage = "";

		const string KEY_REMOTECONTROL_TASKID = "RemoteControlTaskId";

		//New parms for VNC 2nd tunnel
		const string KEY_REMOTE_PORT2 = "RemotePort2";
		const string KEY_HOST_PORT2 = "HostPort2";

		//New parms for SOLIDER
		const string KEY_IDER_TYPE = "IDERType";
		const string KEY_IDER_IMAGETYPE = "IDERImageType";
		const string KEY_IDER_FLOPPY_DRIVE = "IDERFloppyDrive";
		const string KEY_IDER_FLOPPY_IMAGE = "IDERFloppyImage";
		const string KEY_IDER_CDROM_DRIVE = "IDERCDROMDrive";
		const string KEY_IDER_CDROM_IMAGE = "IDERCDROMImage";

		/// <summary>
		/// Passed unchanged to every IDERConnect call in SetupIDER.
		/// </summary>
		const Int32 timeout = 65535;

		#region Public methods

		/// <summary>
		/// Execute the remote command that was received from potential smart host probe
		/// </summary>
		/// <param name="taskParameter">parameters for the Remote Execution task that was received from the server (smart host probe)</param>
		/// <returns>activity results to send back to the server</returns>
		public override T_RemoteExecutionTaskResult Execute( Hashtable taskParameter )
		{
			// Admission also reserves a slot: below the limit the counter is incremented, so the
			// task later owes one DecreaseTaskNumber. At the limit, for example 3 of 3, this
			// throws before any parsing and the counter stays unchanged.
			if( this.IsMaxTaskNumberReached() )
			{
				throw new GenericException( NLocalMsg.Get_Exception_String( "AG_ERR_SOLE_001", 0 ) );
			}
			
			if( this.Logger.IsDebugEnabled )
			{
				this.Logger.Debug("ParseParameter() begin");
			}
			// Must run before every step, since all of them read the fields it fills, including
			// m_targetHostname and m_targetIPList[0].
			ParseParameter( taskParameter );
			if( this.Logger.IsDebugEnabled )
			{
				this.Logger.Debug("ParseParameter() end");
			}

			//
			// 1. Test the availability of server...
			//
			if( this.Logger.IsDebugEnabled )
			{
				this.Logger.Debug("TestServerAvailability() begin");
			}
			bool success = TestServerAvailability();
			if( ! success )
			{
				if( Logger.IsErrorEnabled )
				{
					Logger.Error( "The required server is not running: " + m_strRCType );
				}
				// Status 999 marks a server that is not running. success stays false, so steps 2
				// to 4 are skipped and the result holds only this error.
				CreateActivityResultData( m_targetIPList[0], 999, NLocalMsg.Get_Exception_String( "AG_ERR_REMO_045", 0 ) + m_strRCType );
			}
			if( this.Logger.IsDebugEnabled )
			{
				this.Logger.Debug("TestServerAvailability() end");
			}

			//
			// 2. Setup SSH Tunnel...
			//
			if( success )
			{
				if( this.Logger.IsDebugEnabled )
				{
					this.Logger.Debug("SetupSshTunnel() begin");
				}
				success = SetupSshTunnel();
				if( this.Logger.IsDebugEnabled )
				{
					this.Logger.Debug("SetupSshTunnel() end");
				}
			}

			//
			// 3. Setup IDER...
			//
			if ( success && ( m_IDERType == "Remote" ) )
			{
				if( this.Logger.IsDebugEnabled )
				{
					this.Logger.Debug("SetupIDER() start");
				}
				// Only a task whose IDERType is "Remote" gets an IDER session. m_IDERType is
				// parsed only for SOLIDER, so every other type skips this step and success is
				// unchanged.
				success = SetupIDER();
				if( this.Logger.IsDebugEnabled )
				{
					this.Logger.Debug("SetupIDER() end");
				}
			}

			//
			// 4. Create activity record...
			//
			if( success )
			{
				if( this.Logger.IsDebugEnabled )
				{
					this.Logger.Debug("CreateActivityResultData() start");
				}
				// Status 0 is recorded only when every step that ran succeeded.
				CreateActivityResultData( m_targetIPList[0], 0, NLocalMsg.Get_Exception_String( "AG_STA_CMN_001", 0 ) );
				if( this.Logger.IsDebugEnabled )
				{
					this.Logger.Debug("CreateActivityResultData() end");
				}
			}

			// Returns whatever results the steps recorded. The task slot is not released here.
			return GenerateTaskResult();
		}

		#endregion // public methods

		private static int GetMaxRemoteControlTaskNumber()
		{
			return ApplianceConfig.Instance.SOLIDERMaxThreads;
		}

		private bool IsMaxTaskNumberReached()
		{
			// Check and increment happen under one lock, so two tasks cannot both take the last
			// free slot.
			lock( lockTaskNumber )
			{
				bool taskNumberReached = false;
				if( taskNumber >= maxTaskNumberAllowed )
				{
					taskNumberReached = true;
				}
				else
				{
					taskNumber++;
				}
				return taskNumberReached;
			}
		}

		public static void DecreaseTaskNumber()
		{
			// Releases a slot taken by IsMaxTaskNumberReached. There is no lower-bound check, so
			// it must be called exactly once per admitted task.
			lock( lockTaskNumber )
			{
				taskNumber--;
			}
		}

		/// <summary>
		/// Parse the task parameters
		/// </summary>
		/// <param name="taskParameter">parameters for the Remote Execution task</param>
		protected override void ParseParameter( Hashtable taskParameter )
		{
			// Base parsing runs first because it fills shared fields such as m_strRCType and
			// m_targetIPList, which the branches below read.
			base.ParseParameter( taskParameter );
			// No default is given. The value becomes part of the key file name and must pass
			// IsSafeArgument in SetupSshTunnel.
			ParseParameter( taskParameter, KEY_REMOTECONTROL_TASKID, ref m_RemoteControlTaskId );

			// For GenericVNC both second ports are optional. SetupSshTunnel adds the second
			// forwarding only when both are non-empty.
			if( m_strRCType == "GenericVNC" )
			{
				ParseParameter( taskParameter, KEY_REMOTE_PORT2, ref m_RemotePort2, "" );	// optional
				ParseParameter( taskParameter, KEY_HOST_PORT2, ref m_HostPort2, "" );		// optional
			}

			// SOLIDER requires IDERType and RemotePort2, and HostPort2 defaults to 16994, so a
			// SOLIDER task normally gets the second forwarding.
			if( m_strRCType == "SOLIDER" )
			{
				ParseParameter( taskParameter, KEY_IDER_TYPE, ref m_IDERType );					// mandatory
				ParseParameter( taskParameter, KEY_IDER_IMAGETYPE, ref m_IDERImageType, "" );	// optional
				ParseParameter( taskParameter, KEY_IDER_FLOPPY_DRIVE, ref m_IDERFloppyDrive, "" );	// optional
				ParseParameter( taskParameter, KEY_IDER_FLOPPY_IMAGE, ref m_IDERFloppyImage, "" );	// optional
				ParseParameter( taskParameter, KEY_IDER_CDROM_DRIVE, ref m_IDERCDROMDrive, "" );	// optional
				ParseParameter( taskParameter, KEY_IDER_CDROM_IMAGE, ref m_IDERCDROMImage, "" );	// optional
				ParseParameter( taskParameter, KEY_REMOTE_PORT2, ref m_RemotePort2 );				// mandatory
				ParseParameter( taskParameter, KEY_HOST_PORT2, ref m_HostPort2, "16994" );			// optional
			}
			// The first target address also serves as the host used by the tunnel, the registry
			// subkey and IDER. This line needs m_targetIPList to be non-empty.
			m_targetHostname = m_targetIPList[0];
		}

		/// <summary>
		/// Installs the SSH package only when its registry key is missing. It downloads every file
		/// in m_FileList, runs the file whose name contains "ssh" with /S, then polls for the key.
		/// On any exception it records status 201 and returns false.
		/// </summary>
		private bool InstallSsh()
		{
			lock( lockIsOpenSshInstalled )
			{
				bool success = false;
				string installFileName = "";

         		try
				{
					RegistryKey rk = Registry.LocalMachine;
					if( rk.OpenSubKey(SSHRegKey) == null )
					{
						if ( Logger.IsDebugEnabled )
						{
							Logger.Debug( @"HKEY_LOCAL_MACHINE\SOFTWARE\N-able Technologies\OpenSshPack does not exist, will download ssh and install it");
						}
						if( Logger.IsDebugEnabled )
						{
							Logger.Debug( "Starting to download SSH installer" );
						}
						// Every listed file is downloaded, but only the last one whose lowercased
						// name contains "ssh" becomes the installer.
						for ( int i = 0; i < m_FileList.Count; i++ )
						{
							ExeFile sshExe = (ExeFile)m_FileList[i];
							if ( sshExe.Name.ToLower().Contains( "ssh" ) )
							{
								installFileName = sshExe.Name;
							}
							DownloadFile( m_downloadURI, sshExe.Name, sshExe.Digest);
						}
						if( Logger.IsDebugEnabled )
						{
							Logger.Debug( "SSH installer Downloading is completed" );
						}

						if( Logger.IsDebugEnabled )
						{
							Logger.Debug( "Starting to run SSH installer" );
						}
						DirectoryInfo di1 = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
						DirectoryInfo di2 = di1.Parent;
						// The installer path is the cache directory under the parent of the
						// application base directory. For example, base C:\App\bin gives
						// C:\App\<AgentCacheDirectory>\<installer>.
						string startupFile = di2.FullName + "\\" + Keys.AgentCacheDirectory;
						startupFile = startupFile + "\\" + installFileName;
						ProcessStartInfo psi = new ProcessStartInfo();
						psi.UseShellExecute = true;
						psi.CreateNoWindow = true;
						psi.FileName = startupFile;
						psi.Arguments = "/S";
						// Process.Start does not wait for the installer, so the loop below detects
						// completion by polling the registry key.
						Process.Start(psi);
						if (Logger.IsDebugEnabled)
						{
							Logger.DebugFormat("SSH installer: {0} has been run.", psi.FileName);
						}

						if (Logger.IsDebugEnabled)
						{
							Logger.Debug("Checking if SSH installation is finished");
						}
						int i2;
						// Checks the key up to 20 times with a one-second sleep between checks but
						// none after the last, about 19 seconds at most. The loop also stops early
						// when the agent status becomes CLOSING.
						for ( i2 = 0; (i2 < 20) && (StatusMachine.Instance.Status != AgentStatus.CLOSING); i2++ )
						{
							if ( rk.OpenSubKey(SSHRegKey) != null )
							{
								break;
							}
							else
							{
								if (i2 != 19)
								{
									Thread.Sleep(1000);
								}
							}
						}
						// i2 reaches 20 only when all 20 checks fail. The bare exception lands in
						// the catch below and produces status 201.
						if( i2 == 20 )
						{
							throw new Exception();
						}
						if( Logger.IsDebugEnabled )
						{
							Logger.Debug( "SSH installation is finished." );
						}
					}

					// Also reached when the key already existed, so an installed package counts as
					// success without any download.
					success = true;
					if( Logger.IsDebugEnabled )
					{
						Logger.Debug( "SSH installation is completed successfully.");
					}
				}
				catch( Exception e )
				{
					if( Logger.IsErrorEnabled )
					{
						Logger.Error( "InstallSsh() failed with exception: " + e.Message );
					}
					CreateActivityResultData( m_targetIPList[0], 201, NLocalMsg.Get_Exception_String( "AG_ERR_SOLE_002", 0 ) );
				}
				return success;
			}
		}

		private static bool IsSafeArgument( string value )
		{
			// Null or empty values pass. Any whitespace or metacharacter fails, so "5900" passes
			// and "22;x" is rejected.
			return String.IsNullOrEmpty( value ) || !unsafeArgumentChars.IsMatch( value );
		}

		/// <summary>
		/// While holding the file mutex, copies plink.exe into a per-user working directory, writes
		/// the task's private key there, starts plink through cmd.exe with one or two reverse
		/// forwardings and stores the process ID in the registry. On any failure it records status
		/// 201 and returns false.
		/// </summary>
		private bool SetupSshTunnel()
		{
			bool success = false;
			String fPath = "";
			Process p;
			try
			{
				if (Logger.IsDebugEnabled)
				{
					Logger.Debug("SetupSshTunnel: Waiting for mutex");
				}
				fileMutex.WaitOne();
				if (Logger.IsDebugEnabled)
				{
					Logger.Debug("SetupSshTunnel: Enter the mutex");
				}

				DirectoryInfo di1 = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
				DirectoryInfo di2 = di1.Parent;
				string installDir = di2.FullName;
				// The working directory is %USERPROFILE%\CONFIG_SECTION. Both plink.exe and the
				// key file live here, and psi.WorkingDirectory points here so their relative names
				// resolve.
				string workingDir = Path.Combine(Environment.GetEnvironmentVariable("USERPROFILE"), CONFIG_SECTION);

				if (!Directory.Exists(workingDir))
				{
					Directory.CreateDirectory(workingDir);
				}

				// plink.exe needs write permission under C:\Windows\System32
				// but some applications (VNC/RDP) need to launch a copy of plink.exe from c:\windows\system32, 
				// which have already run as System on Windows 7 
				// In this case if plink want to update file "host key" in %USERPROFILE%, 
				// it will raise exception "Cannot write host key cache" 
				// Thus always copy plink.exe to %USERPROFILE%, and run it
				try
				{
					// Copied only when missing, so an existing copy is kept. A failed copy is only
					// logged, and the tunnel start still goes ahead.
					if (!File.Exists(workingDir + @"\plink.exe"))
					{
						File.Copy(installDir + @"\" + Keys.AgentCacheDirectory + @"\plink.exe", workingDir + @"\plink.exe", true);
					}
				}
				catch(Exception e2)
				{
					if (Logger.IsErrorEnabled)
					{
						Logger.Error("Failed to copy plink file. " + e2.Message);
					}
				}

				// Checks every value that is placed on the cmd.exe command line. The private key
				// is not checked because it is written to a file.
				if( !IsSafeArgument(m_RemoteControlTaskId) || !IsSafeArgument(m_strRemotePort) || !IsSafeArgument(m_targetHostname)
					|| !IsSafeArgument(m_strHostPort) || !IsSafeArgument(m_RemotePort2) || !IsSafeArgument(m_HostPort2)
					|| !IsSafeArgument(m_strSSHServerUserName) || !IsSafeArgument(m_strSSHServerIP) )
				{
					throw new GenericException( "SSH tunnel parameters contain invalid characters" );
				}

				// The key file name carries the task ID, for example PrivateKey.42, so each task
				// writes its own file.
				fPath = workingDir + @"\PrivateKey." + m_RemoteControlTaskId;
				StreamWriter sw = File.CreateText(fPath);
				// Key text with no CR is converted from LF to CRLF line endings and gets a
				// trailing CRLF if it lacks a final line break. Text that already contains any CR
				// is written unchanged.
				if( m_strPrivateKey.IndexOf('\r') < 0 )
				{
					m_strPrivateKey = m_strPrivateKey.Replace("\n", "\r\n");
					if(!m_strPrivateKey.EndsWith("\r") && !m_strPrivateKey.EndsWith("\n"))
					{
						m_strPrivateKey += "\r\n";
					}
				}
				sw.Write(m_strPrivateKey);
				sw.Close();

				// config ssh process info
				ProcessStartInfo psi = new ProcessStartInfo();
				psi.WorkingDirectory = workingDir;
 			    psi.UseShellExecute = false;
				psi.CreateNoWindow = true;
				// cmd.exe is used so that the ECHO y pipe can feed "y" to plink's standard input,
				// which answers a yes/no prompt if plink shows one.
				psi.FileName = "cmd.exe";
				// -C : compression
				// -N : do not execute remote command
				// -i : private key file
				// -R : remote port forwarding
				/// @ the end host as remote_destination (g.g. b@10.1.1.12)

				if(!String.IsNullOrEmpty(m_RemotePort2) && !String.IsNullOrEmpty(m_HostPort2))	// 2nd tunnel is for VNC 
				{
					psi.Arguments = String.Format("{0} -C -N -i {1} -R {2}:{3}:{4} -R {5}:{3}:{6} {7}@{8}", 
										"/C ECHO y | plink.exe", 
										"PrivateKey." + m_RemoteControlTaskId, 
										m_strRemotePort, 
										m_targetHostname, 
										m_strHostPort, 
										m_RemotePort2, 
										m_HostPort2, 
										m_strSSHServerUserName, 
										m_strSSHServerIP);
				}
				else
				{
					// Single-forwarding form, used whenever either second port is empty.
					psi.Arguments = String.Format("{0} -C -N -i {1} -R {2}:{3}:{4} {5}@{6}", 
										"/C ECHO y | plink.exe", 
										"PrivateKey." + m_RemoteControlTaskId, 
										m_strRemotePort, 
										m_targetHostname, 
										m_strHostPort, 
										m_strSSHServerUserName, 
										m_strSSHServerIP);
				}

				// start ssh tunnel
				if ( Logger.IsDebugEnabled )
				{
					Logger.Debug("Starting ssh tunnel...");
					Logger.Debug( "psi.FileName: " + psi.FileName );
					Logger.Debug( "psi.Arguments: " + psi.Arguments );
				}
				// p is the cmd.exe process, which waits for the piped command to finish, so it
				// stays alive as long as plink runs.
				p = Process.Start(psi);
				if( p == null )
				{
					throw new GenericException( "Process.Start() " + NLocalMsg.Get_Exception_String( "AG_ERR_CMN_014", 3 ) );
				}

				Thread.Sleep( 1000 ); // give it a second to start properly
				// Exiting within the first second is treated as a failed tunnel.
				if( p.HasExited )
				{
					throw new GenericException( NLocalMsg.Get_Exception_String( "AG_ERR_REMO_038", 0 ) );
				}
				// One subkey per target host, so a later tunnel to the same host overwrites the
				// stored SshProcessId.
				using (RegistryKey rk = Registry.LocalMachine.CreateSubKey(SSHProcessKey + @"\" + m_targetHostname))
				{
					rk.SetValue("SshProcessId", p.Id);
				}

				// flag ssh tunnel process created successfully
				success = true;
				if( Logger.IsDebugEnabled )
				{
					Logger.Debug( "SSH tunnel is established successfully.");
				}
			}
			catch( Exception e )
			{
				if( Logger.IsErrorEnabled )
				{
					Logger.Error("SetupSshTunnel() failed with exception: " + e.Message );
				}
				CreateActivityResultData( m_targetIPList[0], 201, NLocalMsg.Get_Exception_String( "AG_ERR_SOLE_003", 0 ) );
			}
			finally
			{
				// Runs after success and after every caught failure, including the
				// invalid-parameter check, so the mutex is released before the method returns.
				fileMutex.ReleaseMutex();
				if (Logger.IsDebugEnabled)
				{
					Logger.Debug("SetupSshTunnel: Release the mutex");
				}
			}
			return success;
		}

		/// <summary>
		/// Opens an IDER session to the target through IDERWrapper. It adds the client, picks the
		/// two device sources, makes up to four IDERConnect calls and then enables the device
		/// state. On any failure it records status 201 with the last result's error text and
		/// returns false.
		/// </summary>
		private bool SetupIDER()
		{
			bool success = false;
			// Zero is taken as the success code. If an exception occurs before the first connect,
			// the error text below is looked up for this value.
			IDERWrapper.IMRResult imr_result = 0; //assume IMR_RESULT_SUCCESS
			
			try
			{
				//Add Client
				uint ptrClientInfo = IDERWrapper.AddClient( m_targetHostname );
				// UInt32.MaxValue is treated as AddClient's failure value and is checked before
				// the credentials are read.
				if( ptrClientInfo == UInt32.MaxValue )
				{
					throw new GenericException("AddClient() failed" );
				}

				string username = CredentialsConfig.Instance.AMTUserName;
				string password = CredentialsConfig.Instance.AMTPassword;
				// These defaults remain only if creating the placeholder fails. Otherwise both
				// drives first point at the empty file named "unspecified" in the cache directory.
				string drive0 = "A:";
				string drive1 = "D:";

				try
				{
					// Make a dummy file to connect to if they don't specify one.

					DirectoryInfo di1 = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
					DirectoryInfo di2 = di1.Parent;
					string tempFile = di2.FullName + @"\" + Keys.AgentCacheDirectory + @"\unspecified";
					if (!File.Exists(tempFile))
					{
						File.Create(tempFile).Close();
					}
					drive0 = tempFile;
					drive1 = tempFile;
				}
				catch(Exception e3)
				{
					if (Logger.IsErrorEnabled)
					{
						Logger.Error("SetupIDER failed to create dummy file." + e3.Message );
					}
				}

				// The image type replaces only one source: floppy types set drive0, CD-ROM types
				// set drive1, and an unknown or empty type keeps both placeholders.
				switch (m_IDERImageType)
				{
					case "FloppyDrive":
						drive0 = m_IDERFloppyDrive;
						break;
					case "FloppyImage":
						drive0 = m_IDERFloppyImage;
						break;
					case "CDROMDrive":
						drive1 = m_IDERCDROMDrive;
						break;
					case "CDROMImage":
						drive1 = m_IDERCDROMImage;
						break;
				}

				if (Logger.IsDebugEnabled)
				{
					Logger.DebugFormat("Setup IDER Connection, drive0 = {0}, drive1 = {1}.", drive0, drive1);
				}

				imr_result = IDERWrapper.IDERConnect( ptrClientInfo, username, password, drive0, drive1, timeout );
				// An already-registered device gets one immediate disconnect and reconnect before
				// the delayed retries.
				if (imr_result == IDERWrapper.IMRResult.IMR_RESULT_DEVICE_ALREADY_REGISTERED)
				{
					// disconnect existing IDER connection and retry once
					IDERWrapper.IDERDisconnect( ptrClientInfo );
					imr_result = IDERWrapper.IDERConnect( ptrClientInfo, username, password, drive0, drive1, timeout );
				}

				if( imr_result != IDERWrapper.IMRResult.IMR_RESULT_SUCCESS )
				{
					// Two more attempts, each after 5 seconds, with a disconnect first when the
					// last result was already-registered. Failure on the second attempt throws, so
					// at most four connects run.
					for (int retry = 1 ; retry <= 2 ; ++retry)
					{
						Thread.Sleep( 5000 );
						// disconnect existing IDER connection and retry
						if (imr_result == IDERWrapper.IMRResult.IMR_RESULT_DEVICE_ALREADY_REGISTERED)
						{
							IDERWrapper.IDERDisconnect( ptrClientInfo );
						}

						if (Logger.IsDebugEnabled)
						{
							Logger.Debug("Retrying IDERConnect() ...");
						}
						imr_result = IDERWrapper.IDERConnect( ptrClientInfo, username, password, drive0, drive1, timeout );
						if (imr_result == IDERWrapper.IMRResult.IMR_RESULT_SUCCESS)
						{
							break;
						}
						else if (retry >= 2)
						{
							throw new GenericException( NLocalMsg.Get_Exception_String( "AG_ERR_REMO_039", 0 ) );
						}
					}
				}

				
				//SetDeviceState
				IDERWrapper.SetDeviceStateToEnabled( ptrClientInfo );

				// flag IDER connection established successfully
				success = true;
				if( Logger.IsDebugEnabled )
				{
					Logger.Debug( "IDER Connection is established successfully.");
				}
			}
			catch( Exception e )
			{
				if( Logger.IsErrorEnabled )
				{
                    Logger.Error("SetupIDER failed with exception: " + e.Message );
				}
				// Turns the last connect result into text for the status 201 record. A null string
				// becomes empty.
				string imr_error = IDERWrapper.GetErrorString(imr_result);
				if (imr_error == null) imr_error = "";
				CreateActivityResultData( m_targetIPList[0], 201, NLocalMsg.Get_Exception_String( "AG_ERR_SOLE_004", 2 ) + imr_error );
			}
			return success;
		}
	}
}
