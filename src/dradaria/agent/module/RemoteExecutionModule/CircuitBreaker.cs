/*
 * Runs a circuit breaker job against a semicolon-separated list of hosts. Execute first sets
 * m_taskID, which every later result carries. It then checks for AMT credentials and parses the
 * task Hashtable into a CircuitBreakerTaskParameters and a CircuitBreakerServiceParameters, using
 * ParseStringParameter and ParseIntParameter for the mandatory, default and range rules. For each
 * non-blank host it creates a service through CircuitBreakerManager, runs the manager against it
 * and queues that host's result at once through DataSender. Any parameter or setup exception stops
 * the job before the host loop, and GenerateTaskResult turns it into a failed task result with a
 * numeric prefix.
 */
using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Collections.Generic;

using dradaria.agent.framework.customWmi;
using AgentOperation = dradaria.agent.framework.AgentOperation;
using dradaria.agent.framework.exception;
using dradaria.agent.framework.execution;
using AgentPackID = dradaria.agent.framework.AgentPackID;
using CredentialsConfig = dradaria.agent.framework.CredentialsConfig;
using ApplianceConfig = dradaria.agent.framework.ApplianceConfig;
using dradaria.agent.framework.util;
using dradaria.agent.framework.serverproxy;
using dradaria.agent.framework.rpc;
using dradaria.agent.framework.rpc.udt;
using dradaria.agent.framework;

namespace dradaria.agent.module.RemoteExecutionModule
{
    /// <summary>
    /// Circuit breaker job.
    /// </summary>
    public class CircuitBreaker : RemoteExecutionBase
    {  
        #region Internal Class
        /// <summary>
        /// Task-level settings handed to the CircuitBreakerManager constructor. The arrays start
        /// empty rather than null, so they stay non-null when probing or filtering is not
        /// requested.
        /// </summary>
        public class CircuitBreakerTaskParameters
        {
            public CircuitBreakerActions Action;
            public uint PolicyPrecedence = 1;
            public bool AllowAddress = false;
            public IPAddress[] AddressFilter = new IPAddress[0];
            public bool AllowProbe = false;
            public IPAddress[] ProbeAddress = new IPAddress[0];
        }

        /// <summary>
        /// Connection settings handed to CircuitBreakerManager.CreateService for every host. The
        /// defaults here are the same defaults Execute passes to ParseIntParameter, so an
        /// unparsable port or timeout ends up with the same values as a fresh instance.
        /// </summary>
        public class CircuitBreakerServiceParameters
        {
            public NetworkCredential AMTCredentials = null;
            public int Port = 16992;
            public int Timeout = 10000;
        }

        /// <summary>
        /// Chosen in Execute by a case-insensitive match against CBTypes.PARAM_ACTION_ENABLE or
        /// PARAM_ACTION_DISABLE; any other text fails the task with 102.
        /// </summary>
        public enum CircuitBreakerActions
        {
            Enable = 0,
            Disable = 1
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Returns the trimmed text of a parameter, or null when the key is absent and not
        /// mandatory. Non-string values are converted with ToString. Absent and mandatory throws
        /// MissingParameterException. Present, mandatory and empty after trimming throws
        /// InvalidParameterException only when allowEmpty is false. With allowEmpty true an empty
        /// string is returned as is, so callers must handle both null and "".
        /// </summary>
        private string ParseStringParameter(Hashtable parameters, string parameter, bool mandatory, bool allowEmpty)
        {
            string val = null;

            if(parameters.ContainsKey(parameter)) {
				if (parameters[parameter] is string)
				{
					val = (string)parameters[parameter];
				}
				else
				{
					val = parameters[parameter].ToString();
				}
                // ToString may return null, so the trim is guarded.
                if(val != null) {
                    val = val.Trim();
                }
                if(!allowEmpty) {
                    if(mandatory && (string.IsNullOrEmpty(val)))
                        throw new InvalidParameterException(NLocalMsg.Get_Exception_String("AG_ERR_DEF_001", 3)+":"+parameter);
                }
            }
            else if(mandatory)
                throw new MissingParameterException(NLocalMsg.Get_Exception_String("AG_ERR_DEF_002", 3)+":"+parameter);

            return val;
        }

        /// <summary>
        /// Parses with allowEmpty false. Any int.Parse failure, whether from a null, empty,
        /// non-numeric or overflowing value, falls back to defaultVal when the parameter is
        /// optional and throws when it is mandatory. For example, Timeout "abc" becomes 10000,
        /// while Port "70000" parses but is outside 1..65535 and throws.
        /// </summary>
        private int ParseIntParameter(Hashtable parameters, string parameter, bool mandatory, int defaultVal, int min, int max)
        {
            string strVal = ParseStringParameter(parameters, parameter, mandatory, false);
            int val;
            try {
                val = int.Parse(strVal);
            }
            catch {
                if(mandatory)
                    throw new InvalidParameterException(NLocalMsg.Get_Exception_String("AG_ERR_REMO_011", 3)+parameter);
                val = defaultVal;
            }

            // The default value is exempt from the range check, so a fallback never throws even if
            // the default lies outside min..max.
            if(((val < min) || (val > max)) && (val != defaultVal))
                throw new InvalidParameterException(NLocalMsg.Get_Exception_String("AG_ERR_REMO_012", 3)+parameter);

            return val;
        }

        private bool ValidIP(string address)
        {
            bool valid = true;

            string validCharacters = "1234567890.";
            for(int i=0;i<address.Length;i++) {
                if(validCharacters.IndexOf(address[i]) == -1) {
                    valid = false;
                    break;
                }
            }
            if(valid) {
                string[] addrParts = address.Split('.');
                if(addrParts.Length != 4) {
                    valid = false;
                }
                else {
                    int val;
                    for(int i=0;i<addrParts.Length;i++) {
                        if(!int.TryParse(addrParts[i], out val)) {
                            valid = false;
                            break;
                        }
                        else {
                            if((val < 0) || (val > 255)) {
                                valid = false;
                                break;
                            }
                        }
                    }
                }
            }

            return valid;
        }

        private IPAddress ConvertToIPAddress(string ipaddress)
        {
            IPAddress ip = null;
            string[] values = ipaddress.Split('.');
            if(values.Length == 4) {
                bool good = true;
                byte[] addr = new byte[4];
                for(int i=0;i<4;i++) {
                    short number;
                    bool tryParse = short.TryParse(values[i], out number);
                    if(tryParse && (number >=0) && (number <= 255)) {
                        addr[i] = (byte)number;
                    }
                    else {
                        good = false;
                    }
                }
                if(good)
                    ip = new IPAddress(addr);
            }

            return ip;

        }

        /// <summary>
        /// Sends back a device result indicating the result a specific host transaction.
        /// </summary>
        private void SendDeviceResult(string host, string message, bool success)
        {
            // Submits one host's outcome immediately as a task result marked "Running" under the
            // current m_taskID. DataSender therefore receives a separate response for every host
            // processed, independently of the final result Execute returns.
            T_ActivityResult activityRes = new T_ActivityResult();
            activityRes.DeviceURI = host;
            activityRes.Message = message;
            if(success)
                activityRes.Status = "Success";
            else
                activityRes.Status = "Failed";

            T_RemoteExecutionTaskResult task = new T_RemoteExecutionTaskResult();
            task.RemoteExecutionTaskID = m_taskID;
            task.Status = "Running";
            task.StatusMessage = "";
            task.DeviceResults = new T_ActivityResult[] { activityRes };

            DTOResponse response = new DTOResponse(new T_RemoteExecutionTaskResult[]{task}, m_taskID);
            dradaria.agent.framework.rpc.DataSender.getInstance().EnqueueForSubmit(response, m_taskID);
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Execute the circuit breaker job.
        /// </summary>
        /// <param name="t">The task parameters as a hashtable.</param>
        /// <returns>The task result.  This will include a device result for
        /// each of the hosts that were evaluated.</returns>
        public override T_RemoteExecutionTaskResult Execute(Hashtable t)
        {
            // Overall success flag.
            bool overallSuccess = true;
            // Stays empty on success; GenerateTaskResult ignores the message unless the task
            // failed.
            string overallMessage = "";

            // Every parse and validation step sits inside this try, so any failure before the host
            // loop ends the job with a status code instead of propagating.
            try {
                // Common Error handling
                m_taskID = ParseIntParameter(t, Keys.TASK_ID, true, -1, int.MinValue, int.MaxValue);

                // Parse the circuit breaker service and task specific
                // parameters.
                CircuitBreakerTaskParameters p = new CircuitBreakerTaskParameters();
                // Starts from the defaults in CircuitBreakerServiceParameters; only Port, Timeout
                // and the credentials are overwritten below.
                CircuitBreakerServiceParameters sp = new CircuitBreakerServiceParameters();

                // Create the host list.
                string[] hosts = new string[0];

                // Mandatory parameters and checks.
                if((String.IsNullOrEmpty(CredentialsConfig.Instance.AMTUserName)) || (String.IsNullOrEmpty(CredentialsConfig.Instance.AMTPassword))) {
                    // The credentials come from agent configuration, not the task. They are
                    // checked before any task parameter, so missing credentials fail the task with
                    // code 201 even when the task parameters are valid.
                    throw new GenericException(NLocalMsg.Get_Exception_String("AG_ERR_CIRC_019", 3));
                }
                else {
                    sp.AMTCredentials = new NetworkCredential(CredentialsConfig.Instance.AMTUserName, CredentialsConfig.Instance.AMTPassword);
                }

                // Mandatory parameters.
                string value = ParseStringParameter(t, CBTypes.PARAM_HOSTS, false, true);
                // A trailing or doubled ';' produces empty entries; the loop skips them through
                // the blank check rather than here.
                hosts = value.Split(';');

                // Allow Probe parameters.
                value = ParseStringParameter(t, CBTypes.PARAM_ALLOW_PROBE, false, true);
                // A missing or empty AllowProbe parameter counts as "false". Only a
                // case-insensitive "true" enables probing.
                if(String.IsNullOrEmpty(value))
                    value = "false";
                if(String.Compare(value.Trim(), "true", true) == 0) {
                    p.AllowProbe = true;
                    // In this case, we also need to get the local host IP addresses.
                    try {
                        // Probe addresses are this machine's own IPv4 addresses; IPv6 entries from
                        // the DNS lookup are dropped.
                        string strHostName = Dns.GetHostName();
                        List<IPAddress> hostIPs = new List<IPAddress>(Dns.GetHostEntry(strHostName).AddressList);
                        List<IPAddress> hostIPsIPv4 = new List<IPAddress>();

                        foreach(IPAddress address in hostIPs) {
                            if(address.AddressFamily == AddressFamily.InterNetwork) {
                                hostIPsIPv4.Add(address);
                            }
                        }

                        if(hostIPsIPv4.Count > 0) {
                            p.ProbeAddress = hostIPsIPv4.ToArray();
                        }
                        else {
                            // This exception is thrown inside the surrounding try, so the catch
                            // below rewraps it. The caller sees the AG_ERR_CIRC_018 text followed
                            // by this message.
                            throw new GenericException(NLocalMsg.Get_Exception_String("AG_ERR_CIRC_017", 3));
                        }
                    }
                    catch(Exception ex) {
                        // Any resolution failure becomes a GenericException, which fails the task
                        // with code 201.
                        throw new GenericException(NLocalMsg.Get_Exception_String("AG_ERR_CIRC_018", 3) + ex.Message);
                    }
                }
                else
                    p.AllowProbe = false;

                // Optional parameters.
                sp.Port = ParseIntParameter(t, CBTypes.PARAM_PORT, false, 16992, 1, 65535);
                // The timeout is limited to 0..30000 and defaults to 10000 when absent or
                // unparsable.
                sp.Timeout = ParseIntParameter(t, CBTypes.PARAM_TIMEOUT, false, 10000, 0, 30000);
                // The range 0..100 and the default 1 are both non-negative, so the cast to uint
                // cannot wrap.
                p.PolicyPrecedence = (uint)ParseIntParameter(t, CBTypes.PARAM_POLICY_PRECEDENCE, false, 1, 0, 100);

                // The filter is a single IPv4 address, not a list. Text containing ';' or any
                // non-digit character fails ValidIP and throws AG_ERR_INV_019.
                string filter = ParseStringParameter(t, CBTypes.PARAM_ADDRESS_FILTERS, false, true);

                if(!String.IsNullOrEmpty(filter)) {
                    if(ValidIP(filter)) {
                        p.AddressFilter = new IPAddress[] { ConvertToIPAddress(filter) };
                    }
                    else {
                        throw new InvalidParameterException(NLocalMsg.Get_Exception_String("AG_ERR_INV_019", 3));
                    }
                }

                // AllowAddress follows whether a filter was given, and AddressFilter is non-empty
                // exactly when it is true.
                if(!String.IsNullOrEmpty(filter)) {
                    p.AllowAddress = true;
                }
                else {
                    p.AllowAddress = false;
                }
                
                // The action is the only mandatory task parameter here; absent gives 101 and blank
                // gives 102.
                value = ParseStringParameter(t, CBTypes.PARAM_ACTION, true, false);
                if(String.Compare(value, CBTypes.PARAM_ACTION_ENABLE, true) == 0) {
                    p.Action = CircuitBreakerActions.Enable;
                }
                else if(String.Compare(value, CBTypes.PARAM_ACTION_DISABLE, true) == 0) {
                    p.Action = CircuitBreakerActions.Disable;
                }
                else
                    throw new InvalidParameterException(NLocalMsg.Get_Exception_String("AG_ERR_CIRC_021", 3));

                // We got here, so we can proceed.
                CircuitBreakerManager mgr = new CircuitBreakerManager(p, Logger);

                // Before each host the loop checks whether the agent is exiting and stops early if
                // so. The remaining hosts are then skipped without a device result, and the task
                // can still be reported as Completed.
                foreach(string host in hosts) {
                    if(StatusMachine.Instance.Status == AgentStatus.EXIT)
                        break;

                    // Skips the empty entries produced by the split.
                    if(!String.IsNullOrEmpty(host.Trim())) {
                        try {
                            if(Logger.IsDebugEnabled) {
                                Logger.DebugFormat("Preparing to execute circuit breaker job for host {0}", host);
                            }
                            // The service is created once per host with the shared sp settings. It
                            // is disposed when the block exits, whether normally or by exception.
                            using(CircuitBreakerService ser = CircuitBreakerManager.CreateService(host, sp)) {
                                string tMessage;
                                // The manager returns success and fills tMessage; that message
                                // becomes the device result text.
                                bool success = mgr.Execute(ser, out tMessage);
                                // ser is disposed even if Execute or SendDeviceResult throws; a
                                // per-host exception is reported as that host's failure and the
                                // loop continues.
                                SendDeviceResult(host, tMessage, success);
                            }
                        }
                        catch(Exception ex) {
                            // Per-host failures, including failures to create the service, are
                            // caught here. The host gets a failed device result and the loop moves
                            // on without affecting overallSuccess.
                            if(Logger.IsDebugEnabled)
                                Logger.DebugFormat("Exception: {0}", ex.Message);
                            SendDeviceResult(host, ex.Message, false);
                        }
                    }
                }
            }
            catch(MissingParameterException mpe) {
                // Status prefixes: 101 for a missing parameter, 102 for an invalid parameter, and
                // 201 for any other failure.
                overallSuccess = false;
                overallMessage = "101: " + mpe.Message;
                if(Logger.IsErrorEnabled)
                    Logger.Error(overallMessage);
            }
            catch(InvalidParameterException ipe) {
                overallSuccess = false;
                overallMessage = "102: " + ipe.Message;
                if(Logger.IsErrorEnabled)
                    Logger.Error(overallMessage);
            }
            catch(GenericException aae) {
				overallSuccess = false;
				overallMessage = "201: " + aae.Message;
                if(Logger.IsErrorEnabled)
                    Logger.Error(overallMessage);
            }
            catch(Exception  e) {
                overallSuccess = false;
                overallMessage = "201: " + e.Message;
                if(Logger.IsErrorEnabled)
                    Logger.Error(overallMessage);
            }

            // Reached on every path; only exceptions thrown before or outside the host loop make
            // the task fail.
            return GenerateTaskResult(overallSuccess, overallMessage);
        }
        
        /// <summary>
        /// Fills the inherited remoteExecutionTaskResult with m_taskID and "Completed" or "Failed".
        /// The status message is carried only on failure.
        /// </summary>
        public T_RemoteExecutionTaskResult GenerateTaskResult(bool success, string message)
        {
            // Setup the task status
            remoteExecutionTaskResult.RemoteExecutionTaskID = m_taskID;

            if(success) {
                remoteExecutionTaskResult.Status = "Completed";
                remoteExecutionTaskResult.StatusMessage = "";
            }
            else
            {
                remoteExecutionTaskResult.Status = "Failed";
                remoteExecutionTaskResult.StatusMessage = message;
            }

            // Don't bother leaving this list null
            remoteExecutionTaskResult.DeviceResults = null;
            // DeviceResults is left null when the inherited activityResultList is empty; otherwise
            // it is copied from that list as an array.
            if(activityResultList.Count != 0) {
                remoteExecutionTaskResult.DeviceResults = (T_ActivityResult[])activityResultList.ToArray(typeof(T_ActivityResult));
            }

            return remoteExecutionTaskResult;
        }
        #endregion
    }
}
