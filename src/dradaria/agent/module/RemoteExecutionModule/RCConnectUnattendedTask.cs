/*
 * Prepares an unattended remote-control connection. DoBeforeLaunch accepts only the VNC, Remote
 * Desktop or RSM types and downloads the required files before the base launch steps run.
 * CreateStubConfig writes an INI file in a folder named after the unique ID, holding the
 * connection settings and the downloaded file names. For a VNC connection to the local host it
 * marks the connection as not required and sets launchTunnelWithLibrary.
 */
using System;

using dradaria.agent.framework;
using dradaria.agent.framework.util;
using dradaria.agent.framework.exception;

namespace dradaria.agent.module.RemoteExecutionModule
{
	class RCConnectUnattendedTask:RemoteControlTask
	{
		protected override void DoBeforeLaunch()
		{
			// Comparisons ignore case; any other type throws before anything is downloaded.
			if(string.Compare(m_strRCType, RC_TYPE_VNC, true) != 0 
				&& string.Compare(m_strRCType, RC_TYPE_REMOTE_DESKTOP, true) != 0
				&& string.Compare(m_strRCType, RC_TYPE_RSM, true) != 0)
			{
				throw new InvalidParameterException (NLocalMsg.Get_Exception_String("AG_ERR_INV_015", 2) + m_strRCType);
			}

			for(int i=0; i<m_FileList.Count; i++)
			{
				ExeFile file = (ExeFile)m_FileList[i];
				// For Remote Desktop every file is downloaded; for the other types, files whose
				// name contains "OpenSsh" are skipped.
				if (string.Compare(m_strRCType, RC_TYPE_REMOTE_DESKTOP, true) == 0 || !(file.Name.Contains("OpenSsh")))
				   DownloadFile(m_downloadURI, file.Name, file.Digest);
			}

			base.DoBeforeLaunch();
		}

		protected override void CreateStubConfig(string strFile)
		{			
			if(Logger.IsInfoEnabled)
			{
				Logger.Info("CreateStubConfig - begin");
			}
		
			// The base config is written first; the file is then replaced by one in the unique
			// folder.
			base.CreateStubConfig(strFile);

			//the configuration file path need to be changed
			//also assume it's currently in the main process folder.
			string strUniqueFolder = AppDomain.CurrentDomain.BaseDirectory + m_uniqueID;			
			// The folder sits under the application base directory and is named after m_uniqueID,
			// so concurrent connections keep separate files.
			if(!System.IO.Directory.Exists(strUniqueFolder))
			{
				System.IO.Directory.CreateDirectory(strUniqueFolder);
			}
			string strConfigFilePath = strUniqueFolder + "\\" + strFile;

			// The file is deleted so that no keys from an earlier file remain.
			System.IO.File.Delete(strConfigFilePath);

			INIFileHelper helper = new INIFileHelper(strConfigFilePath);

			helper.WriteValue(CONFIG_SECTION, CONFIG_RCVERSION, CONFIG_RCVERVALUE);

			helper.WriteValue(CONFIG_SECTION, KEY_RCTCONNECT_REMOTECONTROLTASK, "ConnectUnattended");
			helper.WriteValue(CONFIG_SECTION, KEY_RCTCONNECT_SSHUSERNAME, m_strSSHServerUserName);
			//fix the private key folder issue
			string keyFileShortName = "PrivateKey." + m_uniqueID;
			// Only a file name tagged with the unique ID is written, not a path, so each
			// connection refers to its own key file.
			helper.WriteValue(CONFIG_SECTION, "PrivateKeyFileName", keyFileShortName);
			helper.WriteValue(CONFIG_SECTION, KEY_RCTCONNECT_SSHSERVERIP, m_strSSHServerIP);
			helper.WriteValue(CONFIG_SECTION, KEY_RCTCONNECT_TARGETIP, m_strTargetIP);
			helper.WriteValue(CONFIG_SECTION, KEY_RCTCONNECT_REMOTEPORT, m_strRemotePort);
			helper.WriteValue(CONFIG_SECTION, KEY_RCTCONNECT_REMOTEPORT2, m_strRemotePort2);
			helper.WriteValue(CONFIG_SECTION, KEY_RCTCONNECT_HOSTPORT, m_strHostPort);
			helper.WriteValue(CONFIG_SECTION, KEY_RCTCONNECT_HOSTPORT2, m_strHostPort2);
			helper.WriteValue(CONFIG_SECTION, KEY_RCTCONNECT_REMOTECONTROLTYPE, m_strRCType);
			helper.WriteValue(CONFIG_SECTION, "AskLoggedInUsersBeforeConnecting", m_strAskBeforeConnect);
			helper.WriteValue(CONFIG_SECTION, "WarnLoggedInUsersAfterConnecting", m_strWarnAfterConnect);
			helper.WriteValue(CONFIG_SECTION, "TargetAuthorizationDialogTimeoutSeconds", "10"); //effect only when asking before connecting is set true
			helper.WriteValue(CONFIG_SECTION, KEY_RCTCONNECT_VNCPASSWORD, m_strVNCPassword);
			helper.WriteValue(CONFIG_SECTION, "VNCPasswordSetting", m_strVNCPasswordSetting);
			helper.WriteValue(CONFIG_SECTION, "RemoteControlTaskId", m_strTaskId);
			helper.WriteValue(CONFIG_SECTION, KEY_UNIQUEID, m_uniqueID);
			helper.WriteValue(CONFIG_SECTION, KEY_RCTCONNECT_VNCCLIENTTYPE, m_VncClientType);
			helper.WriteValue(CONFIG_SECTION, KEY_RCTCONNECT_VNCREMOVEWALLPAPER, m_VncRemoveWallpaper);
			helper.WriteValue(CONFIG_SECTION, KEY_RCTCONNECT_VNCDISABLETRAYICON, m_VncDisableTrayIcon);
			helper.WriteValue(CONFIG_SECTION, KEY_RCTCONNECT_VNCBLANKMONITORENABLED, m_VncBlankMonitorEnabled);
			helper.WriteValue(CONFIG_SECTION, KEY_RCTCONNECT_VNCLOCKSETTING, m_VncLockSetting);
			helper.WriteValue(CONFIG_SECTION, KEY_RCTCONNECT_VNCCONNECTPRIORITY, m_VncConnectPriority);

			//write the downloaded file name to the configuration
			for(int i=0; i<m_FileList.Count; i++)
			{
				ExeFile file = (ExeFile)m_FileList[i];
				
				// Keys are numbered from 1, so the first file is written as FileName1.
				string key = "FileName" + Convert.ToString(i+1);
				helper.WriteValue(CONFIG_SECTION, key, file.Name);
			}
			bool bIsLocalHost;
			// Only the first target address decides the local-host handling.
			bIsLocalHost = Utility.IsLocalHost(m_targetIPList[0]);
			if(m_strRCType.Equals(RC_TYPE_VNC, StringComparison.OrdinalIgnoreCase))
			{
				if(bIsLocalHost)
				{
					helper.WriteValue(CONFIG_SECTION, KEY_RCTCONNECT_CONNECT_REQUIRED, false.ToString());
					// We can't rely on ZTNA to do local host traffic, it's always direct now,
					// so let's bypass the ZTNA tunnel-agent executable altogether to connect to local VNC server directly.
					launchTunnelWithLibrary = true;
				}
			}
			
			
			if(Logger.IsInfoEnabled)
			{
				Logger.Info("CreateStubConfig - end");
			}
		}		
	}
}
