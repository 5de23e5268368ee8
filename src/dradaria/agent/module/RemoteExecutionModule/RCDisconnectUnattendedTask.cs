/*
 * Prepares a remote-control task that disconnects an unattended session: it reads and checks the
 * uninstall options, downloads the task's files, then writes those settings into an INI stub
 * config. ParseParameter must run first, because CreateStubConfig writes the fields it fills. The
 * config is written to a folder named by the task's unique ID under the application base
 * directory.
 */
using System;
using System.Collections;
using System.IO;
using System.Timers;

using dradaria.agent.framework.rpc;
using dradaria.agent.framework.framework;
using dradaria.agent.framework.util;
using dradaria.agent.framework.serverproxy;
using dradaria.agent.framework.exception;
using dradaria.agent.framework;

using log4net;

namespace dradaria.agent.module.RemoteExecutionModule
{
    class RCDisconnectUnattendedTask : RemoteControlTask
    {
        /// <summary>
        /// Set only by ParseParameter, which accepts just two values.
        /// </summary>
        private string m_strUninstallVNC;
        /// <summary>
        /// Defaults to "False", and the same default is passed again when the parameter is parsed.
        /// </summary>
        private string m_strUnInstallAgent = "False";
        protected override void ParseParameter(Hashtable taskParameter)
        {
            base.ParseParameter(taskParameter);
            ParseParameter(taskParameter, "UninstallVnc", ref m_strUninstallVNC);
            // The comparison ignores case, so "agentuninstall" passes; a null or any other value
            // fails both tests and throws with the value appended.
            if (string.Compare(m_strUninstallVNC, "AgentUninstall", true) != 0 &&
                string.Compare(m_strUninstallVNC, "DoNotUninstall", true) != 0)
            {
                throw new InvalidParameterException(
                    NLocalMsg.Get_Exception_String("AG_ERR_INV_014", 2) + m_strUninstallVNC);
            }

            ParseParameter(taskParameter, "UnInstallAgent", ref m_strUnInstallAgent, "False");
        }


        protected override void DoBeforeLaunch()
        {
            //Even though the current remote control tasks do not have files to download.
            //In the future we might have some.  We should download the files first before launching the ssh connection task
            //otherwise the downloaded files will be cleaned up in DoAfterLaunch method before the childprocess have a chance
            //to run.
            for (int i = 0; i < m_FileList.Count; i++)
            {
                ExeFile file = (ExeFile)m_FileList[i];
                // For remote desktop every file is downloaded; for other types, files whose name
                // contains "OpenSsh" (case-sensitive) are skipped, e.g. a file named
                // "OpenSshClient.exe".
                if (string.Compare(m_strRCType, RC_TYPE_REMOTE_DESKTOP, true) == 0
                    || (!file.Name.Contains("OpenSsh")))
                {
                    DownloadFile(m_downloadURI, file.Name, file.Digest);
                }
            }
            base.DoBeforeLaunch();
        }

        protected override void CreateStubConfig(string strFile)
        {
            base.CreateStubConfig(strFile);
            // The unique ID is appended straight onto the base directory path, with no separator
            // added.
            string strUniqueFolder = AppDomain.CurrentDomain.BaseDirectory + m_uniqueID;
            if (!Directory.Exists(strUniqueFolder))
            {
                Directory.CreateDirectory(strUniqueFolder);
            }

            string strConfigFilePath = strUniqueFolder + @"\" + strFile;    
            // The old file is removed first so no keys left from an earlier run remain in the INI;
            // deleting a missing file does not throw.
            File.Delete(strConfigFilePath);
            INIFileHelper ihConfig = new INIFileHelper(strConfigFilePath);

            ihConfig.WriteValue(CONFIG_SECTION,
                                CONFIG_RCVERSION,
                                CONFIG_RCVERVALUE);

            ihConfig.WriteValue(CONFIG_SECTION,
                                KEY_RCTCONNECT_REMOTECONTROLTASK,
                                "DisconnectUnattended");

            ihConfig.WriteValue(CONFIG_SECTION,
                                KEY_RCTCONNECT_REMOTECONTROLTYPE,
                                m_strRCType);

            ihConfig.WriteValue(CONFIG_SECTION, "UninstallVnc", m_strUninstallVNC);
            
            ihConfig.WriteValue(CONFIG_SECTION,
                                KEY_RCTCONNECT_SSHSERVERIP,
                                m_strSSHServerIP);
            
            ihConfig.WriteValue(CONFIG_SECTION,
                                "RemoteControlTaskId",
                                m_strTaskId);

            ihConfig.WriteValue(CONFIG_SECTION, 
                                "UnInstallAgent", 
                                m_strUnInstallAgent);
            

            ihConfig.WriteValue(CONFIG_SECTION,
                                KEY_UNIQUEID,
                                m_uniqueID);
            
            // Keys are numbered from 1 (FileName1, FileName2, ...) and include every listed file,
            // even those skipped during download.
            for (int i = 0; i < m_FileList.Count; i++)
            {
                ExeFile file = (ExeFile)m_FileList[i];
                string strKey = "FileName" + Convert.ToString(i + 1);
                ihConfig.WriteValue(CONFIG_SECTION,
                                    strKey, file.Name);

            }


        }
        
    }
}
