/*
 * Runs a remote-execution task request and returns its outcome as a DTOResponse. Execute and
 * CleanUp both call GetActionName, which reads RemoteExecutionType, and for remote control also
 * RemoteControlTask and RemoteControlType, from the task Hashtable. It then either creates a local
 * task object directly or returns a factory class name, which is prefixed with this namespace,
 * resolved by reflection and asked to Create the task. Execute runs that task and wraps its
 * result, and any exception becomes one failed result. For RSM install or upgrade items, a
 * successful first device message is replaced with the RSM version read from the target's registry
 * over WMI.
 */
using System;
using System.Collections;
using dradaria.agent.framework;
using dradaria.agent.framework.serverproxy;
using dradaria.agent.framework.util;
using dradaria.agent.framework.exception;
using dradaria.agent.framework.wmi.common;
using RemoteControl;
using dradaria.agent.framework.xmpp;
using dradaria.agent.module.RemoteExecutionModule.LocalRC;
using dradaria.agent.module.tunnel_common;
using System.Threading;
using System.Linq;
using System.IO;
using System.Web;
using System.Reflection;

namespace dradaria.agent.module.RemoteExecutionModule
{
    /// <summary>
    /// Remote execution can be used  to execute scripts and transfer files via the AMT support 
    /// as well as support for remote control via an intermediary software controller
    /// </summary>
    public class RemoteExecution : NBaseModule
    {

        /// <summary>
        /// Remote excution can execute programs, batch and custom scripts on remote device using the MPS and AMT Gateway.
        /// for a number of devices(as long as they have a valid certificate)
        /// The scripts are stored on the Management server and then are fowarded to would be agents.
        /// The scripts are then executed. Remote execution can also be used to run KVMcontrol on the device and controll it
        /// </summary>
        /// <param name="dTo"> Parameters for this task
        /// TargetIPs -> This is a string which contains the list of IP address for devices separated by a ";"
        /// TaskID ->This is the task identifier which is sent by the server . It is used to send the response of the task back with.
        /// RemoteExecutionType ->This is a string and can have values "PowerControl","Script","KVMControl",CollectSystemDefence,SystemDefence and FileTransfer
        /// ScriptText-> If remote excution type is script,then this contains the script that is to be run.
        /// Files -> string ->A list of comma separted file which is to be transferred to the target machines
        /// RemoteExecutionUsername ->This is the username that needs to when a script need to run
        /// RemoteExecutionPassword ->This is the password that is used for the above username
        /// RemoteExecutionTimeout1 ->The time that a script needs to run the user login
        /// RemoteExecutionPowerControlType ->string This string can have values "PowerOn","PowerOff","Reset","SoftOff"
        /// RemoteExecutionKVMControlType ->This is a string and can have values "EnableKVM","DisableKVM","ReleaseKVM","AcquireKVM"
        /// </param>
        /// <returns>DTORepsone - returns information about individual remote execution tasks via the serverproxy obj</returns>
        public override DTOResponse Execute(DTORequest dTo)
        {
            T_RemoteExecutionTaskResult response = null;
            ArrayList al = new ArrayList();
            // This runs before the try block, so a missing or non-numeric TASK_ID throws to the
            // caller instead of becoming a failed task result.
            int taskId = int.Parse(dTo.getTaskParameter()[Keys.TASK_ID].ToString());
            int thid = System.Threading.Thread.CurrentThread.ManagedThreadId;

            if (Logger.IsInfoEnabled) Logger.Info("[" + thid + "] RemoteExecution::Execute Module started taskid=" + taskId);

            DTOResponse dtoResponse = null;

            try
            {
                string className;
                RemoteExecutionBase remoteExecutionBaseInstance;
                // GetActionName throws on a missing, blank or unknown type, and the outer catch
                // turns that into a failed response. When it hands back an instance it returns "",
                // so className is just the namespace plus a dot and is not used.
                className = typeof(RemoteExecution).Namespace + "." + this.GetActionName(dTo, out remoteExecutionBaseInstance);

                RemoteExecutionBase remoteExecutionBase = null;
                if (remoteExecutionBaseInstance == null)
                {
                    if (Logger.IsInfoEnabled) Logger.Info("[" + thid + "] RemoteExecution::Execute get class factory name=" + className);
                    // A name without an assembly qualifier is looked up only in the calling
                    // assembly and mscorlib. For example, "Script" resolves to
                    // dradaria.agent.module.RemoteExecutionModule.RemoteExcutionTaskFactory. If
                    // the type is not found, type is null and CreateInstance throws inside the try
                    // below.
                    Type type = Type.GetType(className);

                    try
                    {
                        // A type that is missing, has no public parameterless constructor or is
                        // not a RemoteFactory fails here, and the error is rethrown as
                        // InvalidParameterException carrying the class name.
                        RemoteFactory remoteFactory = (RemoteFactory)Activator.CreateInstance(type);
                        remoteExecutionBase = remoteFactory.Create();
                    }
                    catch (Exception e)
                    {
                        throw new InvalidParameterException(NLocalMsg.Get_Exception_String("AG_ERR_REMO_002", 2) + className + " " + e.Message);
                    }
                }
                else
                    remoteExecutionBase = remoteExecutionBaseInstance;
                if (Logger.IsInfoEnabled)
                    Logger.InfoFormat("Using class: " + remoteExecutionBase.GetType().FullName);

                // The task receives the same Hashtable that was used to choose it. A null response
                // leaves al empty, which leads to the exception at the else branch below.
                response = remoteExecutionBase.Execute(dTo.getTaskParameter());

                if (response != null)
                {
                    string taskItemName = null;

                    // The item name is optional, so ParseParameter is called only when the key
                    // exists with a non-null value, because ParseParameter throws on a missing
                    // key.
                    if (dTo.getTaskParameter().ContainsKey(Keys.RemoteExecutionItemName) == true
                        && dTo.getTaskParameter()[Keys.RemoteExecutionItemName] != null)
                    {
                        ParseParameter(dTo.getTaskParameter(), Keys.RemoteExecutionItemName, ref taskItemName);
                    }

                    if (!string.IsNullOrEmpty(taskItemName))
                    {
                        // Only install and upgrade items are touched. Status "0" on the first
                        // device result is treated as success, and any other device results are
                        // left unchanged.
                        if (taskItemName == "InstScriptLogic" || taskItemName == "UpgradeScriptLogic")
                        {
                            T_ActivityResult[] tr = response.DeviceResults;
                            if (tr.Length > 0)
                            {
                                if (tr[0].Status == "0")
                                {
                                    tr[0].Message = GetRSMVersionInfo(dTo.getTaskParameter()[Keys.TargetIPs].ToString());
                                    response.DeviceResults = tr;
                                }
                            }
                        }
                    }

                    al.Add(response);
                }

                if (al.Count > 0)
                {
                    // On success the response carries the task object's TaskID, while the catch
                    // paths use the TASK_ID parsed above.
                    dtoResponse = new DTOResponse((T_RemoteExecutionTaskResult[])al.ToArray(typeof(T_RemoteExecutionTaskResult)), remoteExecutionBase.TaskID);
                }
                else
                {
                    throw new Exception(NLocalMsg.Get_Exception_String("AG_ERR_INV_019"));
                }
            }
            catch (RemoteControl.SSHConnectException e)
            {
                // This clause must come before the general catch. An SSH connection failure is
                // reported as COMPLETED with an empty message and no device results, not as
                // FAILED.
                if (this.Logger.IsErrorEnabled) this.Logger.Error(string.Format("[{0}] RemoteExecution.Execute Caught Exception:", thid), e);

                response = new T_RemoteExecutionTaskResult();
                response.RemoteExecutionTaskID = taskId;
                response.Status = RemoteExecutionTaskKeys.REMOTE_EXECUTION_TASK_COMPLETED;
                response.StatusMessage = "";
                response.DeviceResults = null;

                // Clearing al ensures that exactly one result is returned, even if one was added
                // before the exception.
                al.Clear();
                al.Add(response);

                dtoResponse = new DTOResponse((T_RemoteExecutionTaskResult[])al.ToArray(typeof(T_RemoteExecutionTaskResult)), taskId);
            }
            catch (Exception e)
            {
                // Every other failure is caught here, including missing parameters, an unknown
                // type, factory errors, a null task response or a task exception. Each becomes one
                // FAILED result whose message is the exception text.
                if (this.Logger.IsErrorEnabled) this.Logger.Error(string.Format("[{0}] RemoteExecution.Execute Caught Exception:", thid), e);

                response = new T_RemoteExecutionTaskResult();
                response.RemoteExecutionTaskID = taskId;
                response.Status = RemoteExecutionTaskKeys.REMOTE_EXECUTION_TASK_FAILED;
                response.StatusMessage = e.Message;
                response.DeviceResults = null; // no device result

                al.Clear();  // remove previous results
                al.Add(response);

                dtoResponse = new DTOResponse((T_RemoteExecutionTaskResult[])al.ToArray(typeof(T_RemoteExecutionTaskResult)), taskId);
            }

            // Each path that reaches this line has assigned dtoResponse.
            return dtoResponse;
        }

        /// <summary>
        /// Resolves the task in the same way as Execute, so CleanUp works on a newly built task
        /// object rather than the one Execute ran. Errors after the TASK_ID parse are only logged,
        /// never rethrown.
        /// </summary>
        public override void CleanUp(DTORequest dTo)
        {
            int taskId = int.Parse(dTo.getTaskParameter()[Keys.TASK_ID].ToString());
            int thid = System.Threading.Thread.CurrentThread.ManagedThreadId;

            if (Logger.IsInfoEnabled) Logger.Info("[" + thid + "] RemoteExecution::CleanUp started taskid=" + taskId);

            try
            {
                string className;
                RemoteExecutionBase remoteExecutionBaseInstance;
                className = typeof(RemoteExecution).Namespace + "." + this.GetActionName(dTo, out remoteExecutionBaseInstance);

                RemoteExecutionBase remoteExecutionBase = null;
                if (remoteExecutionBaseInstance == null)
                {
                    if (Logger.IsInfoEnabled) Logger.Info("[" + thid + "] RemoteExecution::Cleanup get class factory name=" + className);
                    Type type = Type.GetType(className);

                    try
                    {
                        RemoteFactory remoteFactory = (RemoteFactory)Activator.CreateInstance(type);
                        remoteExecutionBase = remoteFactory.Create();
                    }
                    catch (Exception e)
                    {
                        // Uses a different error code from Execute so that logs show which phase
                        // failed to build the task.
                        throw new InvalidParameterException(NLocalMsg.Get_Exception_String("AG_ERR_REMO_003", 2) + className + " " + e.Message);
                    }
                }
                else
                    remoteExecutionBase = remoteExecutionBaseInstance;

                remoteExecutionBase.CleanUp(dTo.getTaskParameter());
            }
            catch (Exception e)
            {
                if (Logger.IsErrorEnabled) Logger.Error("[" + thid + "] RemoteExecution::CleanUp Caught Error=" + e.Message);
            }
        }

        /// <summary>
        /// This is an internal method, which returns the name of the factory class for the type of remote execution,
        /// or creates the local remote control task directly.
        /// </summary>
        /// <param name="dTo"></param>
        /// <param name="remoteExecutionBaseInstance"></param>
        /// <returns></returns>
        private string GetActionName(DTORequest dTo, out RemoteExecutionBase remoteExecutionBaseInstance)
        {
            // Exactly one result is meaningful. Instance branches leave className as "", and
            // factory branches leave the instance null.
            remoteExecutionBaseInstance = null;
            Hashtable taskParameter = dTo.getTaskParameter();
            string value = "";
            // String.Compare here is case-sensitive, so a value such as "script" matches nothing
            // and reaches the InvalidParameterException at the end.
            ParseParameter(taskParameter, "RemoteExecutionType", ref value);
            string className = "";
            
            if (String.Compare(value, "Script") == 0 || String.Compare(value, "SoftwareDistribution") == 0)
            {
                className = "RemoteExcutionTaskFactory";
            }
            else if (String.Compare(value, "RemoteControl") == 0)
            {
                string rcTaskValue = "";
                string rcTypeValue = "";
                // RemoteControlType is read only when the task name contains "Unattended".
                // Otherwise rcTypeValue stays "", and only the two install branches or the final
                // "RC"+task+"Factory" fallback can match.
                ParseParameter(taskParameter, "RemoteControlTask", ref rcTaskValue);
                if (rcTaskValue.Contains("Unattended"))
                {
                    ParseParameter(taskParameter, "RemoteControlType", ref rcTypeValue);
                }
                // singleHost and targetIP are used only by the Web branches for a single non-local
                // host. Those branches come after the Solute ones, so Web on a Solute agent always
                // gets LocalWebPageRCConnectionTask.
                bool singleHost = LocalRCTask.ExtractSingleTargetIP(dTo.getTaskParameter(), out string targetIP);
                bool isSoluteAgent = ApplianceConfig.Instance.DeployType == ApplianceConfig.AgentDeployType.Solute;
                if (Logger.IsDebugEnabled)
                    Logger.DebugFormat("GetActionName: strRCType = {0}", rcTypeValue);
                if (Logger.IsDebugEnabled)
                    Logger.DebugFormat("GetActionName: strControlType = {0}", rcTaskValue);
                // execute control center specific task directly
                // connection to local device
                if ((rcTaskValue == "ConnectUnattended") &&
                    (rcTypeValue == "RemoteDesktop") && isSoluteAgent)
                {
                    remoteExecutionBaseInstance = new LocalRemoteDesktopTask();
                }
                else if ((rcTaskValue == "ConnectUnattended") &&
                    (rcTypeValue == "Remote Support Manager") && isSoluteAgent)
                {
                    remoteExecutionBaseInstance = new LocalRSMConnectionTask();
                }
                else if ((rcTaskValue == "ConnectUnattended") &&
                    (rcTypeValue == "VNC") && isSoluteAgent && ApplianceConfig.Instance.UseNewVNC)
                {
                    remoteExecutionBaseInstance = new LocalVNCConnectionTask();
                }
                else if ((rcTaskValue == "ConnectUnattended") &&
                    (rcTypeValue == "Web") && isSoluteAgent)
                {
                    remoteExecutionBaseInstance = new LocalWebPageRCConnectionTask();
                }
                else if ((rcTaskValue == "ConnectUnattended") &&
                    (rcTypeValue.Equals("Generic", StringComparison.OrdinalIgnoreCase)) && isSoluteAgent)
                {
                    remoteExecutionBaseInstance = new LocalGenericRCConnectionTask();
                }
                else if ((rcTaskValue == "ConnectUnattended") && (rcTypeValue == "Web") && singleHost && (!Utility.IsLocalHost(targetIP)))
                {
                    remoteExecutionBaseInstance = new RemoteWebPageRCConnectionTask();
                }
                else if (rcTaskValue == "InstScriptLogic" && isSoluteAgent)
                {
                    // Install and uninstall (next branch) create the same task class.
                    remoteExecutionBaseInstance = new LocalRSMInstallationTask();
                }
                else if (rcTaskValue == "UnInstScriptLogic" && isSoluteAgent)
                {
                    remoteExecutionBaseInstance = new LocalRSMInstallationTask();
                }
                else if (rcTaskValue == "DisconnectUnattended" && isSoluteAgent &&
                    (rcTypeValue == "Remote Support Manager" || rcTypeValue == "RemoteDesktop" || rcTypeValue == "VNC"))
                {
                    remoteExecutionBaseInstance = new LocalRCDisconnectionTask();
                }
                else if ((rcTaskValue == "DisconnectUnattended") && (rcTypeValue == "Web") && singleHost && (!Utility.IsLocalHost(targetIP)))
                {
                    // A Web disconnect to a single non-local host also uses
                    // LocalRCDisconnectionTask.
                    remoteExecutionBaseInstance = new LocalRCDisconnectionTask();
                }
                else if (rcTypeValue == "SOLIDER" || rcTypeValue == "Telnet" ||
                    rcTypeValue == "SSH" || rcTypeValue == "Web" ||
                    rcTypeValue == "Generic" || rcTypeValue == "GenericVNC")
                {
                    //Generic stuff
                    if (rcTaskValue.Contains("Disconnect"))
                    {
                        className = "RCDisconnectGenericFactory";
                    }
                    else
                    {
                        className = "RCConnectGenericFactory";
                    }
                }
                else
                    className = "RC" + rcTaskValue + "Factory";
            }
            else if (String.Compare(value, "PowerControl") == 0 ||
                String.Compare(value, "BulkPowerControl") == 0)
            {
                // Files must be an ArrayList of ExeFile, or the casts throw and Execute reports a
                // failure. Only a single file of type "IntelScript" selects the scriptable
                // factory.
                ArrayList fileRecords = (ArrayList)taskParameter[Keys.Files];
                if (fileRecords != null && fileRecords.Count == 1 && ((ExeFile)fileRecords[0]).FileType == "IntelScript")
                {
                    className = "ScriptableAMT" + "PowerControl" + "Factory";
                }
                else
                    className = "PowerControl" + "Factory";
            }
            else if (String.Compare(value, "SystemDefence") == 0)
            {
                className = "SystemDefenseFactory";
            }
            else if (String.Compare(value, "FileTransfer") == 0)
            {
                className = "FileTransfer" + "Factory";
            }
            else if (String.Compare(value, "CentrinoWirelessUpdate") == 0)
            {
                className = "AMTWirelessManagementFactory";
            }
            else
            {
                // The unrecognised type value is appended to the message.
                throw new InvalidParameterException(NLocalMsg.Get_Exception_String("AG_ERR_REMO_046") + value);
            }

            return className;
        }

        /// <summary>
        /// This method is internal and is used to parse the parameters that are sent by the server
        /// The method parses the hasttable that is sent for the appropriate values and then returns the appropraite values.
        /// </summary>
        /// <param name="taskParameter"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        private void ParseParameter(Hashtable taskParameter, string key, ref string value)
        {
            // A value that is not a string throws InvalidCastException. Null throws
            // MissingParameterException and a whitespace-only value throws
            // InvalidParameterException, so value is written only with a trimmed, non-empty
            // string.
            string tmp = (string)taskParameter[key];
            if (tmp == null)
            {
                throw new MissingParameterException(NLocalMsg.Get_Exception_String("AG_ERR_DEF_002") + ": " + key);
            }
            tmp = tmp.Trim();
            if (string.IsNullOrEmpty(tmp))
            {
                throw new InvalidParameterException(NLocalMsg.Get_Exception_String("AG_ERR_DEF_001") + ": " + key);
            }

            value = tmp;
        }

        /// <summary>
        /// Searches the target's uninstall registry entries for the display name "Remote Support
        /// Manager" and returns "VERSION:" plus its DisplayVersion. Any error is logged and the
        /// value found so far is returned, which is "" if nothing was found.
        /// </summary>
        private string GetRSMVersionInfo(string hostname)
        {
            string RSM_APPL_DISPLAY_NAME = "Remote Support Manager";
            string HKEY = @"HKEY_LOCAL_MACHINE";
            string UNINSTALL_KEY_X86 = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";
            string UNINSTALL_KEY_X64 = @"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall";
            string uninstallKeyPath = UNINSTALL_KEY_X86;
            string rsmVersion = "";

            string strAdminUid;
            string strAdminPwd;
            bool isOSX64 = false;

            WMIConnection wmic = null;
            try
            {
                strAdminUid = CredentialsConfig.Instance.AgentUserName;
                strAdminPwd = CredentialsConfig.Instance.AgentPassword;
                hostname = hostname.Replace(";", "");
                bool isLocalhost = Utility.IsLocalHost(hostname);

                if (Logger.IsDebugEnabled)
                    Logger.DebugFormat("GetRSMVersionInfo(): IsLocalHost: {0}", isLocalhost);

                // A remote target's architecture is asked over WMI with the agent credentials,
                // while the local machine is checked directly.
                if (!isLocalhost)
                {
                    var targetOsArch = WMIHelper.GetOSArchitecture(hostname, strAdminUid, strAdminPwd);
                    isOSX64 = (targetOsArch == WMIHelper.OSArchitecture.x64);
                }
                else
                    isOSX64 = Utility.Is64BitWindows();

                if (isOSX64)
                {
                    if (Logger.IsDebugEnabled)
                        Logger.Debug("GetRSMVersionInfo(): Target OS is x64 based ");
                    // On 64-bit Windows the Wow6432Node path is the 32-bit registry view, so only
                    // those uninstall entries are searched.
                    uninstallKeyPath = UNINSTALL_KEY_X64;
                }

                // Connect to remote machine
                wmic = new WMIConnection(hostname, @"root\default", strAdminUid, strAdminPwd);
                // wmic is assigned before Connect, so the finally block disconnects it even if
                // Connect throws. root\default is the WMI namespace that hosts the registry
                // provider.
                wmic.Connect();

                RegistryCommand rc = new RegistryCommand(wmic);
                ArrayList sk = rc.ListSubKeys(HKEY, uninstallKeyPath, true);
                // The added empty entry makes the loop also query the Uninstall key itself, whose
                // item path ends in a trailing backslash.
                sk.Add(string.Empty);

                if (Logger.IsDebugEnabled)
                    Logger.DebugFormat("GetRSMVersionInfo(): {0} sub keys found. ", sk.Count);

                for (int i = 0; i < sk.Count; i++)
                {
                    string itemKey = uninstallKeyPath + @"\" + sk[i];
                    if (Logger.IsDebugEnabled) Logger.DebugFormat("FetchData: Start query sub key {0}", itemKey);
                    var reg = rc.GetData(HKEY, itemKey, "DisplayName", "GetStringValue");

                    // The loop does not stop at a match, so if several subkeys carry this display
                    // name, the last one's version is kept.
                    if (reg.DataValue == RSM_APPL_DISPLAY_NAME)
                    {
                        reg = rc.GetData(HKEY, itemKey, "DisplayVersion", "GetStringValue");
                        rsmVersion = reg.DataValue.Trim();
                        rsmVersion = "VERSION:" + rsmVersion;
                    }
                }

                if (Logger.IsDebugEnabled)
                    Logger.DebugFormat("GetRSMVersionInfo() - RSM Version:{0}", rsmVersion);
            }
            catch (Exception e)
            {
                if (Logger.IsErrorEnabled)
                    Logger.ErrorFormat("GetRSMVersionInfo:{0}", e);
            }
            finally
            {
                // Runs on success and on failure, so the WMI connection is always released.
                if (wmic != null)
                {
                    wmic.Disconnect();
                }
            }

            return rsmVersion;
        }
        /// <summary>
        /// Builds a sample RemoteDesktop ConnectUnattended request, runs Execute on it and waits
        /// for Enter. On a Solute agent GetActionName maps this request to LocalRemoteDesktopTask.
        /// </summary>
        private class TestGetActionNameForNewLocalTerminalServices
        {

            static void Main(string[] args)
            {
                DTORequest dTO = new DTORequest();
                dTO.AddParameter("TargetIPs", "192.168.20.211");
                dTO.AddParameter(Keys.TASK_ID, "123");
                dTO.AddParameter("RemoteExecutionType", "RemoteControl");
                dTO.AddParameter("RemoteControlTask", "ConnectUnattended");
                dTO.AddParameter("RemoteControlType", "RemoteDesktop");

                RemoteExecution remoteExecution = new RemoteExecution();
                remoteExecution.Execute(dTO);
                Console.WriteLine("Done");
                Console.ReadLine();
            }
        }
    }
}
