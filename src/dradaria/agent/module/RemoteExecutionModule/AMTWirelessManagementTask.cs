/*
 * Configures wireless settings on a remote AMT device through SOAP services on port 16992.
 * ParseParameter reads the credentials, target, timeout, link-policy state and an optional list of
 * encoded profiles. Execute then runs ExecuteCommand, which makes up to three attempts. Each
 * attempt checks the firmware version, the power state and whether the target is reached over its
 * wireless interface, then either replaces all profiles or only sets the link policy. Service
 * proxies are built lazily from targetUri and the credentials and cached in fields until
 * DoAfterLaunch clears them, so parsing must come before any service access. Results are reported
 * through CreateDeviceResult, which queues one response per call.
 */
using System;
using System.Net;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using dradaria.agent.framework;
using dradaria.agent.framework.exception;
using dradaria.agent.framework.util;
using dradaria.agent.framework.rpc;
using dradaria.agent.framework.serverproxy;
using dradaria.agent.framework.amt;
using dradaria.agent.share;
using System.Web.Services.Protocols;
using System.Threading;
using INTEL_PT_STATUS = dradaria.agent.framework.amt.AMTConstants.INTEL_PT_STATUS;


namespace dradaria.agent.module.RemoteExecutionModule
{
    /// <summary>
    /// Per-run state lives in fields: the target, credentials, parsed profiles and cached service
    /// proxies. A later run on the same instance reuses those fields and relies on ParseParameter
    /// and DoAfterLaunch to refresh them.
    /// </summary>
    public class AMTWirelessManagementTask : RemoteExecutionBase
    {
        public AMTWirelessManagementTask() { }





        #region properties

        /// <summary>
        /// Position of the power package whose GUID GetS0SxAcGUID returns. With the value 2, the
        /// device must report at least three packages, or the array lookup throws
        /// IndexOutOfRangeException.
        /// </summary>
        int powerPolicyGUIDIndex = 2;

        /// <summary>
        /// Service timeout in minutes. ServiceSetup multiplies it by 60 * 1000, so the default 2
        /// becomes 120000 ms. ParseParameter overwrites it from the task parameters.
        /// </summary>
        int timeOut = 2;
        /// <summary>
        /// Number of attempts ExecuteCommand makes when a WebException escapes an attempt.
        /// </summary>
        const uint maxRetry = 3;

        /// <summary>
        /// Chosen by ParseParameter and dispatched on in ExecuteCommand. None falls into the
        /// default branch there and throws.
        /// </summary>
        WirelessManagementCommandType command = WirelessManagementCommandType.None;
        string targetUri = null;
        string amtUser = null, amtPass = null;
        /// <summary>
        /// Set at the start of each attempt in ExecuteCommand, before any command runs.
        /// SetWirelessManagementState compares against it, so that method depends on ExecuteCommand
        /// having fetched the version first.
        /// </summary>
        System.Version fwVersion;
        /// <summary>
        /// Name handed to GetProfile by the GetProfile branch of ExecuteCommand.
        /// </summary>
        string profileName = null;
        /// <summary>
        /// Link policy applied at the end of a run. ParseParameter starts it from 17, which is 0x11
        /// (ON).
        /// </summary>
        AMTWirelessManagementStateType WMState;
        /// <summary>
        /// Profiles decoded by ParseParameter. It is non-null only when the profile count parameter
        /// is positive.
        /// </summary>
        ProfileType[] profiles = null;
        /// <summary>
        /// Each encoded profile is read from this prefix plus a zero-based index, so a count of 2
        /// reads AMTWirelessProfile_0 and AMTWirelessProfile_1.
        /// </summary>
        const string profilePrefix = "AMTWirelessProfile_";

        #region Services

        NAWirelessManagementService wmService = null;
        /// <summary>
        /// Created on first access against targetUri and set up with the timeout and credentials,
        /// then cached until DoAfterLaunch clears it. ParseParameter must therefore run before the
        /// first access.
        /// </summary>
        NAWirelessManagementService WMService
        {
            get
            {
                if (wmService == null)
                {
                    wmService = new NAWirelessManagementService(targetUri);
                    if (wmService == null)
                    {
                        throw new Exception(String.Format(NLocalMsg.Get_Exception_String("AG_REMO_AMTWIRELESS_SRV"), "Wireless Management"));
                    }
                    ServiceSetup(wmService);
                }
                return wmService;
            }
        }
        NASecurityAdministrationService securAdminSrv = null;
        /// <summary>
        /// Same lazy pattern as WMService. It is used to commit interface changes and to enumerate
        /// power packages.
        /// </summary>
        private NASecurityAdministrationService SecurAdminSrv
        {
            get
            {
                if (securAdminSrv == null)
                {
                    securAdminSrv = new NASecurityAdministrationService(targetUri);
                    if (securAdminSrv == null)
                    {
                        throw new Exception(String.Format(NLocalMsg.Get_Exception_String("AG_REMO_AMTWIRELESS_SRV"), "Security Administrator"));
                    }
                    ServiceSetup(securAdminSrv);
                }
                return securAdminSrv;
            }
        }
        NANetworkAdministrationService netAdminSrv = null;
        /// <summary>
        /// Same lazy pattern. It is used to enumerate interfaces, read their settings and write the
        /// link policy.
        /// </summary>
        private NANetworkAdministrationService NetAdminSrv
        {
            get
            {
                if (netAdminSrv == null)
                {
                    netAdminSrv = new NANetworkAdministrationService(targetUri);
                    if (netAdminSrv == null)
                    {
                        throw new Exception(String.Format(NLocalMsg.Get_Exception_String("AG_REMO_AMTWIRELESS_SRV"), "Network Administrator"));
                    }
                    ServiceSetup(netAdminSrv);
                }
                return netAdminSrv;
            }
        }
        #endregion

        #endregion
        /// <summary>
        /// ParseParameter only ever selects UpdateWirelessSettings or SetWirelessManagementState.
        /// </summary>
        enum WirelessManagementCommandType
        {
            None = 0,
            GetProfileNames = 1,
            GetProfile = 2,
            UpdateWirelessSettings = 3,
            SetWirelessManagementState = 4
        }

        /// <summary>
        /// SetWirelessManagementState writes these byte values straight into
        /// InterfaceDescriptorSetType.LinkPolicy. S0SxAC additionally needs firmware 4.0.0 or
        /// later.
        /// </summary>
        enum AMTWirelessManagementStateType : byte
        {
            OFF = 0x0,
            ON = 0x11,
            S0SxAC = 0x1F
        }



        #region Overridden Methods

        /// <summary>
        /// Check parameter list and read out parameter value
        /// </summary>
        /// <param name="taskParameter"></param>
        /// <exception cref="InvalidParameterException"> throws if parameter is not contained </exception>
        protected override void ParseParameter(Hashtable taskParameter)
        {
            base.ParseParameter(taskParameter);

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("IntelAMTWirelessManagement start parsing parameters");
            }

            //get user name and password
            amtUser = CredentialsConfig.Instance.AMTUserName;
            amtPass = CredentialsConfig.Instance.AMTPassword;

            // Credentials come from CredentialsConfig, not from the task parameters. If either is
            // null, parsing stops before any service proxy is built.
            if (amtUser == null || amtPass == null)
            {
                throw new InvalidParameterException(NLocalMsg.Get_Exception_String("AG_ERR_AMT_001", 0));
            }

            //get the IP/URI
            ParseParameter(taskParameter, "TargetIP", ref targetUri);
            // An empty TargetIP is rejected. The value may be a literal IP or a hostname, because
            // IPAddressToLongBackwards falls back to DNS.
            if (targetUri.Length == 0)
            {
                throw new InvalidParameterException(NLocalMsg.Get_Exception_String("AG_ERR_INV_019", 0));
            }

            //get the timeout value
            ParseParameter(taskParameter, Keys.TIMEOUT_VAL, ref timeOut, 2);

            // The starting value 17 (0x11, ON) is what the cast below produces if the parameter
            // call leaves the variable unchanged.
            int state = 17;
            ParseParameter(taskParameter, Keys.WIRELESS_MGMT_STATE, ref state);
            // In an unchecked context the byte cast keeps only the low eight bits, so 273 becomes
            // 17. The enum cast accepts any byte, so a value such as 5 passes through as an
            // unnamed state and is later written as the link policy unchanged.
            WMState = (AMTWirelessManagementStateType)(byte)state;
            // Get the number of profiles to be added.
            int count = 0;
            // A positive count selects a full profile replacement. Zero or a negative count
            // selects a state-only update and leaves profiles null.
            ParseParameter(taskParameter, "AMTWirelessProfileCount", ref count);
            if (count > 0)
            {
                command = WirelessManagementCommandType.UpdateWirelessSettings;
                // Get all profiles
                profiles = new ProfileType[count];
                for (int i = 0; i < count; i++)
                {
                    // parameter name
                    string name = profilePrefix + i.ToString();

                    // parameter value
                    string value = null;

                    ParseParameter(taskParameter, name, ref value);
                    if (string.IsNullOrEmpty(value))
                    {
                        throw new InvalidParameterException(NLocalMsg.Get_Exception_String("AG_ERR_INV_007", 0));
                    }
                    // Each profile is one string of fields joined by the separator, and exactly
                    // eight fields (seven separators) are required. The fields are: 0 name, 1
                    // SSID, 2 priority, 3 security (WPA or RSN), 4 encryption (TKIP or CCMP), 5
                    // pass-phrase. Fields 6 and 7 must be present but are not read. Empty fields,
                    // including trailing ones, still count toward the eight.
                    string[] parts = SplitByString(value, "<@Dms2Agent@>");
                    if (parts.Length != 8)
                    {
                        throw new InvalidParameterException(NLocalMsg.Get_Exception_String("AG_ERR_INV_007", 0));
                    }

                    profiles[i] = new ProfileType();
                    profiles[i].ProfileName = parts[0];
                    if (string.IsNullOrEmpty(profiles[i].ProfileName))
                    {
                        throw new InvalidParameterException(NLocalMsg.Get_Exception_String("AG_ERR_REMO_009") + "profile name");
                    }

                    // An empty SSID field falls back to the profile name. Either way the SSID is
                    // stored as UTF-8 bytes.
                    if (!string.IsNullOrEmpty(parts[1]))
                    {
                        profiles[i].SSID = UTF8Encoding.UTF8.GetBytes(parts[1]);
                    }
                    else
                    {
                        profiles[i].SSID = UTF8Encoding.UTF8.GetBytes(parts[0]);
                    }

                    if (string.IsNullOrEmpty(parts[2]))
                    {
                        throw new InvalidParameterException(NLocalMsg.Get_Exception_String("AG_ERR_REMO_009") + "Priority");
                    }
                    // Convert.ToByte throws FormatException for non-numeric text and
                    // OverflowException for values outside 0–255. Neither is an
                    // InvalidParameterException.
                    profiles[i].Priority = Convert.ToByte(parts[2]);

                    // The pass-phrase is checked before the encryption and security fields. A
                    // profile missing several of them therefore reports the pass-phrase first.
                    if (string.IsNullOrEmpty(parts[5]))
                    {
                        throw new InvalidParameterException(NLocalMsg.Get_Exception_String("AG_ERR_REMO_009") + "pass-phrase");
                    }
                    object pass = parts[5];

                    object encrypt = null;
                    if (string.IsNullOrEmpty(parts[4]))
                    {
                        throw new InvalidParameterException(NLocalMsg.Get_Exception_String("AG_ERR_REMO_009") + "Data Encryption");
                    }
                    // The encryption object is built first because it becomes the Item of the
                    // security setting below. It carries the pass-phrase as its Item. Names are
                    // matched case-sensitively, so "tkip" is rejected.
                    switch (parts[4])
                    {
                        case "TKIP":
                            encrypt = new DataEncryptionTKIPType();
                            ((DataEncryptionTKIPType)encrypt).Item = pass;
                            break;
                        case "CCMP":
                            encrypt = new DataEncryptionCCMPType();
                            ((DataEncryptionCCMPType)encrypt).Item = pass;
                            break;
                        default:
                            throw new InvalidParameterException(string.Format("{0}: {1}", NLocalMsg.Get_Exception_String("AG_ERR_INV_008", 0), "Encryption"));
                    }

                    object securitySetting = null;
                    if (string.IsNullOrEmpty(parts[3]))
                    {
                        throw new InvalidParameterException(NLocalMsg.Get_Exception_String("AG_ERR_REMO_009") + "Data Security");
                    }
                    // Wrapping the encryption object here gives the nesting Security -> WPA/RSN
                    // setting -> TKIP/CCMP type -> pass-phrase. Only WPA and RSN are accepted,
                    // case-sensitively.
                    switch (parts[3])
                    {
                        case "WPA":
                            securitySetting = new ProfileSecuritySettingWPAType();
                            ((ProfileSecuritySettingWPAType)securitySetting).Item = encrypt;
                            break;
                        case "RSN":
                            securitySetting = new ProfileSecuritySettingRSNType();
                            ((ProfileSecuritySettingRSNType)securitySetting).Item = encrypt;
                            break;
                        default:
                            throw new InvalidParameterException(string.Format("{0}: {1}", NLocalMsg.Get_Exception_String("AG_ERR_INV_008", 0), "Security"));
                    }

                    profiles[i].Security = new ProfileSecuritySettingsType();
                    profiles[i].Security.Item = securitySetting;
                }
            }
            else
            {
                command = WirelessManagementCommandType.SetWirelessManagementState;
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat("IntelAMTWirelessManagement paramenter, command: {0}, user: {1}, target: {2}", command.ToString(), amtUser, targetUri);
            }
        }


        /// <summary>
        /// Maps "enable", "disable" and "s0 sx/ac", in any letter case, to link-policy values. Any
        /// other text throws InvalidParameterException, and a null argument throws
        /// NullReferenceException from ToLower.
        /// </summary>
        private AMTWirelessManagementStateType GetStateIdFromString(string state)
        {
            switch (state.ToLower())
            {
                case "enable":
                    return AMTWirelessManagementStateType.ON;
                case "disable":
                    return AMTWirelessManagementStateType.OFF;
                case "s0 sx/ac":
                    return AMTWirelessManagementStateType.S0SxAC;
            }
            throw new InvalidParameterException(NLocalMsg.Get_Exception_String("AG_ERR_INV_008", 0));
        }

        /// <summary>
        /// The main part of IntelAMT WirelessManagement is execute command
        /// </summary>
        /// <exception cref="WebException, Exception"> AMT command process failed </exception>
        private void ExecuteCommand()
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("IntelAMTWirelessManagement ExecuteCommand started");
            }
            // Each attempt re-reads the firmware version and re-runs the three precondition
            // checks. A return from inside the loop ends the method at once, so refusals for old
            // firmware, power state or wireless link are not retried. Only a WebException reaching
            // the catch below leads to another attempt.
            bool retry = true;
            for (uint i = 0; retry && i < maxRetry; i++)
            {
                try
                {
                    // Version.CompareTo ranks a missing component below zero, so "2.5" is below
                    // "2.5.0" and is refused. "2.5.0" and "3.0" both pass.
                    System.Version WlManmtVerSupport = new System.Version("2.5.0");
                    fwVersion = GetFirmwareVersion(targetUri, amtUser, amtPass);

                    if (fwVersion.CompareTo(WlManmtVerSupport) < 0)
                    {
                        CreateDeviceResult(targetUri, "Failed", NLocalMsg.Get_Exception_String("AG_REMO_AMTWIRELESS_NOTSUPPORTED"));
                        return;
                    }

                    // The power-state check uses its own RemoteControlService proxy, built on each
                    // call, rather than one of the cached proxies.
                    if (this.IsDeviceInSZeroMode())
                    {
                        CreateDeviceResult(targetUri, "Failed", NLocalMsg.Get_Exception_String("AG_REMO_AMTWIRELESS_NOS0"));
                        return;
                    }

                    // The run is refused when the target address belongs to a wireless interface.
                    // It is also refused when interfaces can't be enumerated, because
                    // IsWirelesslyConnected returns true in that case after queuing its own Failed
                    // entries.
                    if (this.IsWirelesslyConnected())
                    {
                        CreateDeviceResult(targetUri, "Failed", NLocalMsg.Get_Exception_String("AG_REMO_AMTWIRELESS_NOWL"));
                        return;
                    }

                    switch (command)
                    {
                        case WirelessManagementCommandType.GetProfileNames:
                            if (Logger.IsDebugEnabled)
                            {
                                Logger.Debug("AMTWirelessManagement - GetProfileNames");
                            }
                            string[] profileNames;
                            this.GetProfileNames(out profileNames);
                            break;

                        case WirelessManagementCommandType.GetProfile:
                            if (Logger.IsDebugEnabled)
                            {
                                Logger.Debug("AMTWirelessManagement - GetProfile");
                            }
                            this.GetProfile(profileName);
                            break;

                        case WirelessManagementCommandType.SetWirelessManagementState:
                            if (Logger.IsDebugEnabled)
                            {
                                Logger.Debug("AMTWirelessManagement - SetWirelessManagementState");
                            }
                            this.SetWirelessManagementState(this.WMState);
                            break;

                        case WirelessManagementCommandType.UpdateWirelessSettings:
                            if (Logger.IsDebugEnabled)
                            {
                                Logger.Debug("AMTWirelessManagement - UpdateWirelessSettings");
                            }

                            this.UpdateWirelessSettings();
                            break;

                        default:
                            throw new InvalidParameterException(NLocalMsg.Get_Exception_String("AG_CPP_REMO_002", 2) + command);
                    }
                    // The Completed entry is queued whenever the switch returns without throwing.
                    // Helpers such as SetWirelessManagementState queue their own Failed entries
                    // and return false rather than throwing, so one run can queue both a Failed
                    // and a Completed entry.
                    retry = false;
                    CreateDeviceResult(targetUri, "Completed", NLocalMsg.Get_Exception_String("AG_ERR_AMT_428"));
                }//try
                catch (WebException ex)
                {
                    // After a WebException the loop pauses 100 ms before the next attempt. Only a
                    // failure on the last attempt (i == 2) queues a Failed result carrying the
                    // exception message; the method then reaches the closing debug log.
                    if (i < maxRetry)
                    {
                        Thread.Sleep(100);
                    }
                    if (i + 1 == maxRetry)
                    {
                        CreateDeviceResult(targetUri, "Failed", ex.Message);
                    }
                }
                catch (Exception)
                {
                    // Any other exception, including InvalidParameterException and the
                    // unsupported-power-option Exception, is rethrown at once without a retry and
                    // leaves Execute.
                    throw;
                }
            }//for			
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("IntelAMTWirelessManagement ExecuteCommand succeded");
            }
        }


        /// <summary>
        /// Create device result. This method will call when set up amt wireless action is failded.
        /// </summary>
        /// <param name="targetIP">IP of device</param>
        /// <param name="status">status</param>
        /// <param name="description">description</param>
        private void CreateDeviceResult(string targetIP, string status, string description)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat("AMTWirelessManagement - CreateDeviceResult => IP: {0}, status: {1}, description: {2}", targetIP, status, description);
            }
            // Each call builds a separate response: one device result inside one task result
            // marked Running, queued with DataSender under m_taskID. Several calls during one run
            // therefore send several separate submissions.
            T_ActivityResult deviceResult = new T_ActivityResult();
            deviceResult.DeviceURI = targetIP;
            deviceResult.Status = status;
            deviceResult.Message = description;

            ArrayList deviceResults = new ArrayList();
            deviceResults.Add(deviceResult);

            T_RemoteExecutionTaskResult resultItem = new T_RemoteExecutionTaskResult();
            resultItem.RemoteExecutionTaskID = m_taskID;
            resultItem.Status = "Running";
            resultItem.StatusMessage = "";
            resultItem.DeviceResults = (T_ActivityResult[])deviceResults.ToArray(typeof(T_ActivityResult));

            ArrayList taskResultList = new ArrayList();
            taskResultList.Add(resultItem);

            DTOResponse resp = new DTOResponse((T_RemoteExecutionTaskResult[])taskResultList.ToArray(typeof(T_RemoteExecutionTaskResult)), m_taskID);
            DataSender.getInstance().EnqueueForSubmit(resp, m_taskID);
        }

        /// <summary>
        /// The exectue method will call from Agent framework
        /// </summary>
        /// <param name="taskParameter"></param>
        /// <returns></returns>
        public override T_RemoteExecutionTaskResult Execute(Hashtable taskParameter)
        {
            // Clearing activityResultList first keeps results from an earlier run on this instance
            // out of GenerateTaskResult.
            this.activityResultList.Clear();
            // If parsing throws, ExecuteCommand and DoAfterLaunch do not run. Nothing is sent to
            // the device, and the cached proxies stay as they were.
            this.ParseParameter(taskParameter);
            this.ExecuteCommand();
            this.DoAfterLaunch();
            return this.GenerateTaskResult();
        }

        /// <summary>
        /// Do something to clean up or something. They will execute after 
        /// this.ExecuteCommand() was executed.
        /// </summary>
        protected override void DoAfterLaunch()
        {
            // The cached proxies are dropped so the next run rebuilds them. Each proxy captured
            // this run's targetUri and credentials when it was created.
            base.DoAfterLaunch();
            wmService = null;
            securAdminSrv = null;
            netAdminSrv = null;
        }
        #endregion

        #region Utility Methods

        /// <summary>
        /// Object configuration for establish connection with MPS Server.
        /// </summary>
        /// <param name="service"></param>
        private void ServiceSetup(SoapHttpClientProtocol service)
        {
            // Used for proxies whose constructor already set the URL. It converts minutes to
            // milliseconds (2 becomes 120000) and attaches the AMT credentials with an empty
            // domain.
            service.Timeout = this.timeOut * 60 * 1000;
            service.Credentials = new NetworkCredential(amtUser, amtPass, "");
        }

        /// <summary>
        /// Overload this method
        /// </summary>
        /// <param name="service"></param>
        /// <param name="serviceName"></param>
        private void ServiceSetup(SoapHttpClientProtocol service, string serviceName)
        {
            // Used for proxies created without a URL. It builds the URL from plain http,
            // targetUri, port 16992 and serviceName, then applies the same timeout and credentials
            // as the other overload.
            service.Url = "http://" + targetUri + ":16992/" + serviceName;
            service.Timeout = this.timeOut * 60 * 1000;
            service.Credentials = new NetworkCredential(amtUser, amtPass, "");
        }

        /// <summary>
        /// Check if AMT device is wirelessly connected.
        /// </summary>
        /// <returns></returns>
        private bool IsWirelesslyConnected()
        {
            // When enumeration fails, the method returns true so ExecuteCommand stops. By then
            // GetInterfaceHandles has queued a Failed entry, and this method queues another.
            uint[] interfaceHandles;
            if (!GetInterfaceHandles(NetAdminSrv, out interfaceHandles))
            {
                CreateDeviceResult(targetUri, "Failed", NLocalMsg.Get_Exception_String("AG_REMO_AMTWIRELESS_INT"));
                return true;
            }

            // The target is reduced to a uint with its first address byte highest. The equality
            // test below relies on LocalAddress using the same ordering.
            uint agenSystemIP = IPAddressToLongBackwards(targetUri);
            InterfaceDescriptorGetType interfaceDescriptor;


            // Only interfaces whose descriptor mentions "wireless" are compared. The first one
            // whose address matches returns true; no match, or no wireless interface at all,
            // returns false.
            foreach (uint interfaceHandle in interfaceHandles)
            {
                if (IsWirelessInterface(NetAdminSrv, interfaceHandle, out interfaceDescriptor))
                {
                    if (interfaceDescriptor.IPv4Parameters.LocalAddress == agenSystemIP)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Converts the IP address to a uint, first byte highest
        /// </summary>
        /// <param name="IPAddr">IP address</param>
        /// <returns></returns>
        private uint IPAddressToLongBackwards(string IPAddr)
        {
            System.Net.IPAddress ip;
            try
            {
                // Text that isn't a literal IP makes Parse throw, so the string is resolved
                // through DNS instead. If ResolveIP returns an empty string, the second Parse
                // throws FormatException out of this method.
                ip = IPAddress.Parse(IPAddr);
            }
            catch (Exception)
            {
                ip = IPAddress.Parse(ResolveIP(IPAddr));
            }
            byte[] bytes = ip.GetAddressBytes();

            // The bytes are packed big-endian: 192, 168, 1 and 10 give 0xC0A8010A, which is
            // 3232235786. Only the first four bytes are read, so for a 16-byte IPv6 address only
            // its leading bytes count.
            uint result = (uint)(bytes[0]) << 24;
            result += ((uint)(bytes[1]) << 16);
            result += ((uint)(bytes[2]) << 8);
            result += ((uint)bytes[3]);
            return result;
        }
        private String ResolveIP(string hostname)
        {
            if (hostname == null)
            {
                return "";
            }
            // The first address DNS returns is used, whatever its family. A null hostname or an
            // empty result yields an empty string.
            IPAddress[] addresses = Dns.GetHostAddresses(hostname);
            if (addresses.Length > 0)
            {
                return addresses[0].ToString();
            }
            return "";
        }

        private bool IsDeviceInSZeroMode()
        {
            // The two-argument ServiceSetup sets this proxy's URL, timeout and credentials. The
            // proxy is created on each call and is not among those DoAfterLaunch clears.
            NARemoteControlService rcSrv = new NARemoteControlService();
            this.ServiceSetup(rcSrv, "RemoteControlService");

            // The value 255 is only a starting value. It is read only when the call reports status
            // 0.
            uint powerState = 255;

            uint pStatus = rcSrv.GetSystemPowerState(out powerState);

            if (pStatus == 0)
            {
                // Only the low four bits are tested: 0x10 masks to 0 and returns true, while 0x05
                // masks to 5 and returns false. A non-zero call status also returns false.
                uint powerStateFromServer = powerState & (uint)(0x0f);
                if (powerStateFromServer == 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Replaces the device's whole profile set in four steps: link policy OFF, remove every
        /// existing profile, add each parsed profile, then apply WMState. The last step runs even
        /// when removing or adding stopped early.
        /// </summary>
        private void UpdateWirelessSettings()
        {
            // First set the AMTWirelessManagementState to disable.
            if (!this.SetWirelessManagementState(AMTWirelessManagementStateType.OFF))
            {
                // If either of the first two steps fails, the method returns without applying
                // WMState. The failing helper has already queued a Failed entry.
                return;
            }
            INTEL_PT_STATUS status = AMTConstants.INTEL_PT_STATUS.SUCCESS;
            // Then remove all the existing profiles.
            string[] profileNames;
            if (!this.GetProfileNames(out profileNames))
            {
                return;
            }
            foreach (string str in profileNames)
            {
                // Removal stops at the first non-SUCCESS status. INTERNAL_ERROR queues no Failed
                // entry in RemoveWirelessProfile but is still non-SUCCESS here, so it also stops
                // removal and skips adding.
                status = this.RemoveWirelessProfile(str);
                if (status != AMTConstants.INTEL_PT_STATUS.SUCCESS)
                {
                    break;
                }
            }
            // Then add the new profiles.
            if ((status == AMTConstants.INTEL_PT_STATUS.SUCCESS) && (profiles != null))
            {
                foreach (ProfileType profile in profiles)
                {
                    // Adding stops at the first profile the device rejects. Later profiles are not
                    // sent, and profiles added before the rejected one stay on the device.
                    status = this.AddWirelessProfile(profile);
                    if (status != AMTConstants.INTEL_PT_STATUS.SUCCESS)
                    {
                        break;
                    }
                }
            }
            // Then set the AMTWirelessManagementState to whatever was passed in.
            this.SetWirelessManagementState(this.WMState);
        }

        /// <summary>
        /// Writes the link policy to every wireless interface and commits after each one. At the
        /// first failed write or commit it queues a Failed entry and returns false. With no
        /// wireless interface it returns true without changing anything.
        /// </summary>
        private bool SetWirelessManagementState(AMTWirelessManagementStateType state)
        {

            uint[] interfaceHandles;


            if (!GetInterfaceHandles(NetAdminSrv, out interfaceHandles))
            {
                CreateDeviceResult(targetUri, "Failed", NLocalMsg.Get_Exception_String("AG_REMO_AMTWIRELESS_INT"));
                return false;
            }

            InterfaceDescriptorGetType interfaceDescriptor;
            foreach (uint interfaceHandle in interfaceHandles)
            {
                if (IsWirelessInterface(NetAdminSrv, interfaceHandle, out interfaceDescriptor))
                {
                    InterfaceDescriptorSetType inDesc = new InterfaceDescriptorSetType();
                    // The descriptor carries the interface's current InterfaceMode and no IPv4
                    // settings alongside the new link policy.
                    inDesc.IPv4Parameters = null;
                    inDesc.InterfaceMode = interfaceDescriptor.InterfaceMode;
                    uint status = 0;

                    // Check if FW support this policy.
                    System.Version S0SxACVerSupport = new System.Version("4.0.0");
                    // S0SxAC on firmware below 4.0.0 throws a plain Exception, which
                    // ExecuteCommand rethrows without retrying. The check needs fwVersion to be
                    // set, and it runs only once a wireless interface has been found.
                    if (fwVersion.CompareTo(S0SxACVerSupport) < 0 && state == AMTWirelessManagementStateType.S0SxAC)
                    {
                        throw new Exception(String.Format("{0}: {1}", NLocalMsg.Get_Exception_String("AG_ERR_INV_008"), "Unsupported power option."));
                    }

                    // Save unit with the new Link Policy.
                    inDesc.LinkPolicy = (byte)state;
                    // LinkPolicy takes the enum's byte value directly: OFF 0x00, ON 0x11, S0SxAC
                    // 0x1F.
                    status = NetAdminSrv.SetInterfaceSettings(interfaceHandle, inDesc);

                    if (status != 0)
                    {
                        CreateDeviceResult(targetUri, "Failed", String.Format(NLocalMsg.Get_Exception_String("AG_REMO_AMTWIRELESS_SAVEINT"), status.ToString()));
                        return false;
                    }

                    // Because the commit happens inside the loop, each interface's change is
                    // committed before the next interface is written.
                    if (!CommitInterfaceSetting())
                    {
                        CreateDeviceResult(targetUri, "Failed", NLocalMsg.Get_Exception_String("AG_REMO_AMTWIRELESS_COMMINT"));
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns true only when CommitChanges reports status 0.
        /// </summary>
        private bool CommitInterfaceSetting()
        {
            uint status = 0;
            if (SecurAdminSrv == null)
            {
                return false;
            }
            status = SecurAdminSrv.CommitChanges();
            if (status != 0)
            {
                return false;
            }
            return true;
        }
        #endregion

        #region Amt Call

        ///<summary> 
        /// Checks whether the interface is wireless.
        ///</summary>
        internal bool IsWirelessInterface(NANetworkAdministrationService netAdminSrv, uint handle, out InterfaceDescriptorGetType interfaceDescriptor)
        {
            // The result depends only on whether a descriptor came back and whether its
            // HardwareAddressDescription contains "wireless" in any letter case.
            uint status = netAdminSrv.GetInterfaceSettings(handle, out interfaceDescriptor);

            if (interfaceDescriptor != null)
            {
                if (interfaceDescriptor.HardwareAddressDescription.ToLower().Contains("wireless"))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        ///<summary> 
        /// Retrieves all the interface detected in the running AMT instance.
        ///</summary>
        internal bool GetInterfaceHandles(NANetworkAdministrationService service, out uint[] interfaceHandles)
        {
            // Every exception, WebException included, is caught here and turned into a Failed
            // entry and a false return. A network error during enumeration therefore never reaches
            // the retry loop in ExecuteCommand.
            try
            {
                INTEL_PT_STATUS status =
                   (INTEL_PT_STATUS)service.EnumerateInterfaces(out interfaceHandles);
                if (status != AMTConstants.INTEL_PT_STATUS.SUCCESS)
                {
                    CreateDeviceResult(targetUri, "Failed", NLocalMsg.Get_Exception_String("AG_REMO_AMTWIRELESS_INT"));
                    return false;
                }
            }
            catch (WebException ex) //Access denied or other exceptions.
            {
                CreateDeviceResult(targetUri, "Failed", ex.Message);
                interfaceHandles = null;
                return false;
            }
            catch (Exception ex)
            {
                CreateDeviceResult(targetUri, "Failed", ex.Message);
                interfaceHandles = null;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Gets the wireless profile with name.
        /// </summary>
        /// <param name="name">The Wireless Profile Name.</param>
        /// <returns>The Wireless Profile.</returns>
        private ProfileType GetProfile(string name)
        {
            ProfileType profile;

            // INVALID_PROFILE and other failure statuses queue different messages, each with the
            // name appended. In both cases the method returns null.
            INTEL_PT_STATUS status = (INTEL_PT_STATUS)WMService.GetWirelessProfile(name, out profile);
            if (status != AMTConstants.INTEL_PT_STATUS.SUCCESS)
            {
                if (AMTConstants.INTEL_PT_STATUS.INVALID_PROFILE == status)
                {
                    CreateDeviceResult(targetUri, "Failed", NLocalMsg.Get_Exception_String("AG_REMO_AMTWIRELESS_NAME") + name);
                }
                else
                {
                    CreateDeviceResult(targetUri, "Failed", NLocalMsg.Get_Exception_String("AG_REMO_AMTWIRELESS_PROFILE") + name);
                }
                return null;
            }
            return profile;
        }


        /// <summary>
        /// Gets a list of Wireless Profile Names
        /// </summary>
        /// <param name="profileNames">Input Wireless Profile List</param>
        /// <returns></returns>
        private bool GetProfileNames(out string[] profileNames)
        {
            // On failure the status is formatted into the queued message. profileNames then holds
            // whatever the service call assigned.
            INTEL_PT_STATUS status =
                (INTEL_PT_STATUS)WMService.EnumerateWirelessProfiles(out profileNames);
            if (status != AMTConstants.INTEL_PT_STATUS.SUCCESS)
            {
                CreateDeviceResult(targetUri, "Failed", String.Format(NLocalMsg.Get_Exception_String("AG_REMO_AMTWIRELESS_PROFILE"), status.ToString()));
                return false;
            }
            return true;
        }


        /// <summary>
        /// Queries if the AMT's wireless connectivity feature is turned On or turned Off
        /// </summary>
        /// <returns></returns>
        public bool IsRadioOn()
        {
            WirelessSettingsType profile;
            // A failed query returns false, the same as a radio that is off, so callers can't tell
            // the two apart.
            INTEL_PT_STATUS status = (INTEL_PT_STATUS)WMService.GetWirelessSettings(out profile);

            if (status != AMTConstants.INTEL_PT_STATUS.SUCCESS)
            {
                return false;
            }

            return profile.RadioOn;
        }

        /// <summary>
        /// Adds a new Wireless Profile
        /// </summary>
        /// <param name="profile">Wireless Profile</param>
        public INTEL_PT_STATUS AddWirelessProfile(ProfileType profile)
        {
            INTEL_PT_STATUS status;
            // MAX_PROFILE_REACHED and DUPLICATE_NAME get their own messages with the target
            // appended. Any other failure formats the status into the generic add message. The
            // status is returned in every case, so UpdateWirelessSettings can stop at the first
            // rejection.
            status = (INTEL_PT_STATUS)WMService.AddWirelessProfile(profile);
            if (status != AMTConstants.INTEL_PT_STATUS.SUCCESS)
            {
                switch (status)
                {
                    case AMTConstants.INTEL_PT_STATUS.MAX_PROFILE_REACHED:
                        CreateDeviceResult(targetUri, "Failed", NLocalMsg.Get_Exception_String("AG_REMO_AMTWIRELESS_FULL") + targetUri);
                        break;
                    case AMTConstants.INTEL_PT_STATUS.DUPLICATE_NAME:
                        CreateDeviceResult(targetUri, "Failed", NLocalMsg.Get_Exception_String("AG_REMO_AMTWIRELESS_WEARED") + targetUri);
                        break;
                    default:
                        CreateDeviceResult(targetUri, "Failed", String.Format(NLocalMsg.Get_Exception_String("AG_REMO_AMTWIRELESS_ADD"), status.ToString()));
                        break;
                }
                return status;
            }
            return status;
        }


        /// <summary>
        /// Removes a Wireless Profile
        /// </summary>
        /// <param name="name">Wireless Profile Name</param>
        public INTEL_PT_STATUS RemoveWirelessProfile(string name)
        {
            // PROFILE_ACTIVE gets its own message with the profile name, while INTERNAL_ERROR
            // queues nothing, as the inline note says. The status is returned unchanged in every
            // case.
            INTEL_PT_STATUS status =
                (INTEL_PT_STATUS)WMService.RemoveWirelessProfile(name);
            if (status != AMTConstants.INTEL_PT_STATUS.SUCCESS)
            {
                switch (status)
                {
                    case AMTConstants.INTEL_PT_STATUS.PROFILE_ACTIVE:
                        CreateDeviceResult(targetUri, "Failed", NLocalMsg.Get_Exception_String("AG_REMO_AMTWIRELESS_ACTIVE") + name);
                        break;
                    case AMTConstants.INTEL_PT_STATUS.INTERNAL_ERROR:
                        //this is because the profilename couldnt be found. Eventhough it can be found in the AMT list page.
                        //so - ignore this error
                        break;
                    default:
                        CreateDeviceResult(targetUri, "Failed", String.Format(NLocalMsg.Get_Exception_String("AG_REMO_AMTWIRELESS_RMV"), status.ToString()));
                        break;
                }
                return status;
            }
            return status;
        }


        /// <summary>
        /// Updates a Wireless Profile
        /// </summary>
        /// <param name="profile">Wireless Profile</param>
        public INTEL_PT_STATUS UpdateWirelessProfile(ProfileType profile)
        {
            // Uses the same status-to-message mapping as AddWirelessProfile, including its generic
            // add message for unlisted failures.
            INTEL_PT_STATUS status = (INTEL_PT_STATUS)WMService.UpdateWirelessProfile(profile);

            if (status != AMTConstants.INTEL_PT_STATUS.SUCCESS)
            {
                switch (status)
                {
                    case AMTConstants.INTEL_PT_STATUS.MAX_PROFILE_REACHED:
                        CreateDeviceResult(targetUri, "Failed", NLocalMsg.Get_Exception_String("AG_REMO_AMTWIRELESS_FULL") + targetUri);
                        break;
                    case AMTConstants.INTEL_PT_STATUS.DUPLICATE_NAME:
                        CreateDeviceResult(targetUri, "Failed", NLocalMsg.Get_Exception_String("AG_REMO_AMTWIRELESS_WEARED") + targetUri);
                        break;
                    default:
                        CreateDeviceResult(targetUri, "Failed", String.Format(NLocalMsg.Get_Exception_String("AG_REMO_AMTWIRELESS_ADD"), status.ToString()));
                        break;
                }
                return status;
            }
            return status;
        }

        /// <summary>
        /// Get firmware version on target.
        /// </summary>
        /// <param name="targetUri"></param>
        /// <param name="amtUser"></param>
        /// <param name="amtPass"></param>
        /// <returns></returns>
        private System.Version GetFirmwareVersion(string targetUri, string amtUser, string amtPass)
        {
            string fwVersionString = "";

            // The parameters hide the fields of the same names, but ServiceSetup reads the fields,
            // so the attached credentials are the fields' values.
            GeneralInfoService infoSrv = new GeneralInfoService(targetUri);
            this.ServiceSetup(infoSrv, "GeneralInfoService");

            infoSrv.GetCoreVersion(out fwVersionString);

            // System.Version needs two to four numeric components; a single component such as "7"
            // throws ArgumentException. None of its exceptions is a WebException, so
            // ExecuteCommand rethrows them instead of retrying.
            return new System.Version(fwVersionString);
        }

        /// <summary>
        /// Get SZeroGuid from Intel platform.
        /// </summary>
        /// <returns></returns>
        private Guid GetS0SxAcGUID()
        {
            // Get all power package(S-0/Sx/AC) from plaftform and find out id
            byte[][] packageIDs;
            // Each package ID becomes a Guid, which requires exactly 16 bytes, paired with the
            // name the device reports. The list keeps the device's enumeration order, and the
            // entry at powerPolicyGUIDIndex is returned.
            SecurAdminSrv.EnumeratePowerPackages(out packageIDs);

            AmtPowerPackage[] powerPackages = new AmtPowerPackage[packageIDs.Length];
            int i = 0;
            foreach (byte[] packageID in packageIDs)
            {
                string name;
                SecurAdminSrv.GetPowerPackage(packageID, out name);
                powerPackages[i] = new AmtPowerPackage(new Guid(packageID), name);
                i++;
            }

            return powerPackages[powerPolicyGUIDIndex].id;
        }
        #endregion

        /// <summary>
        /// Pairs a power package GUID with its reported name, as built by GetS0SxAcGUID.
        /// </summary>
        public class AmtPowerPackage
        {
            public Guid id;
            public string name;

            public AmtPowerPackage(Guid id, string name)
            {
                this.id = id;
                this.name = name;
            }
        }


        /// <summary>
        /// Splits on a multi-character separator and keeps empty fields, including leading and
        /// trailing ones. The first pass records where each separator starts in valueIndex, which
        /// is sized length + 1 so it can hold any count; the second pass cuts between those
        /// positions. With ";" as separator, "a;;b;" records 1, 2 and 4 and yields "a", "", "b",
        /// "". A string without the separator comes back as one element.
        /// </summary>
        private string[] SplitByString(string testString, string split)
        {
            int count = 0;
            int offset = 0;
            int index = 0;
            int[] valueIndex = new int[testString.Length + 1];
            while (offset < testString.Length)
            {
                index = testString.IndexOf(split, offset);
                if (index != -1)
                {
                    valueIndex[count++] = index;
                    offset = (index + split.Length);
                }
                else
                {
                    offset = testString.Length;
                }
            }

            string[] final = new string[count + 1];
            if (count == 0)
            {
                final[0] = testString;
            }
            else
            {
                // After the decrement, count indexes the last separator. The loop fills the fields
                // between consecutive separators, and the text after the last separator goes into
                // the final slot.
                count--;
                final[0] = testString.Substring(0, valueIndex[0]);
                for (int i = 0; i < count; i++)
                {
                    final[i + 1] = testString.Substring((valueIndex[i] + split.Length), (valueIndex[i + 1] - valueIndex[i] - split.Length));
                }
                final[count + 1] = testString.Substring(valueIndex[count] + split.Length);
            }
            return final;
        }

        /// <summary>
        /// This class to create NAWirelessManagementService
        /// </summary>
        public class NAWirelessManagementService : WirelessConfigurationService
        {
            /// <summary>
            /// Replaces the URL set by the base constructor with plain http, the host, port 16992
            /// and the service name, and takes the web proxy from ServerProxy.
            /// </summary>
            public NAWirelessManagementService(string hostname)
                : base(hostname)
            {
                this.Url = "http://" + hostname + ":16992/WirelessConfigurationService";
                this.Proxy = ServerProxy.GetWebProxy();
            }
            /// <summary>
            /// With KeepAlive false, each request asks for the connection to close after the
            /// response, so every SOAP call opens a new connection.
            /// </summary>
            protected override WebRequest GetWebRequest(Uri uri)
            {
                HttpWebRequest request = (HttpWebRequest)base.GetWebRequest(uri);
                request.KeepAlive = false;
                return request;
            }
        }

        /// <summary>
        /// This class to create NASecurityAdministrationService
        /// </summary>
        public class NASecurityAdministrationService : SecurityAdministrationService
        {
            /// <summary>
            /// Built the same way as NAWirelessManagementService, but for the security
            /// administration endpoint.
            /// </summary>
            public NASecurityAdministrationService(string hostname)
                : base(hostname)
            {
                this.Url = "http://" + hostname + ":16992/SecurityAdministrationService";
                this.Proxy = ServerProxy.GetWebProxy();
            }
            protected override WebRequest GetWebRequest(Uri uri)
            {
                HttpWebRequest request = (HttpWebRequest)base.GetWebRequest(uri);
                request.KeepAlive = false;
                return request;
            }
        }

        /// <summary>
        /// This class to create NANetworkAdministrationService
        /// </summary>
        public class NANetworkAdministrationService : NetworkAdministrationService
        {
            /// <summary>
            /// Built the same way as NAWirelessManagementService, but for the network
            /// administration endpoint.
            /// </summary>
            public NANetworkAdministrationService(string hostname)
                : base(hostname)
            {
                this.Url = "http://" + hostname + ":16992/NetworkAdministrationService";
                this.Proxy = ServerProxy.GetWebProxy();
            }
            protected override WebRequest GetWebRequest(Uri uri)
            {
                HttpWebRequest request = (HttpWebRequest)base.GetWebRequest(uri);
                request.KeepAlive = false;
                return request;
            }
        }
    }
}
