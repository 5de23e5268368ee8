/*
 * Base task for opening a local remote-control session through an SSH tunnel. ParseParameter reads
 * the task Hashtable into RCConnectionTaskParameters and TunnelProperties. For RemoteControl
 * execution of the Web or Generic type it also submits the tunnel properties to UIMessageExchange.
 * LocalRCTask.Execute then calls DoBeforeLaunch and Launch. Launch tests a TCP connection to the
 * target and, if that works, asks SSHTunnelManager to connect, recording an activity result on
 * both paths. Subclasses replace CheckConnectivity and DoBeforeLaunch, and GetRemoteControlType
 * picks the tunnel type from the concrete subclass.
 */
using System;
using System.Collections;

using System.Net.Sockets;
using NetworkStream = System.Net.Sockets.NetworkStream;

using RSACryptoServiceProvider = System.Security.Cryptography.RSACryptoServiceProvider;

using dradaria.agent.framework;
using dradaria.agent.framework.serverproxy;
using dradaria.agent.framework.util;
using dradaria.agent.framework.rpc;
using dradaria.agent.framework.tunnel;
using dradaria.agent.framework.execution;
using dradaria.agent.framework.xmpp;

using SshKey = dradaria.agent.framework.serverproxy.SshKey;
using dradaria.agent.framework.rpc.udt;
using RemoteControl;

using T_RemoteExecutionTaskResult = dradaria.agent.framework.serverproxy.T_RemoteExecutionTaskResult;
using TunnelProperties = dradaria.agent.module.tunnel_common.io.TunnelProperties;
using System.Threading;

namespace dradaria.agent.module.RemoteExecutionModule.LocalRC
{
    /// <summary>
    /// Used directly, this class gives the Generic remote-control type; the subclasses change the
    /// connectivity test and the pre-launch steps.
    /// </summary>
    class LocalRCConnectionTask : LocalRCTask
	{
		/// <summary>
		/// Key of the OpenSSH-format private key, which is copied to SSHTunnelInfo in Launch.
		/// </summary>
		public const string KEY_OPEN_SSH_PRIVATE_KEY = "OpenSSHPrivateKey";

		/// <summary>
		/// User-facing connectivity failure texts for each application;
		/// LocalVNCConnectionTask.CheckConnectivity reports the VNC one.
		/// </summary>
		public const string RSM_APPLICATION_CONNECT_ERROR = "Failed RSM connectivity test.  This could be because RSM has been removed or misconfigured.";
		public const string VNC_APPLICATION_CONNECT_ERROR = "Failed VNC connectivity test.  This could be because VNC has been removed or misconfigured.";
		public const string RDP_APPLICATION_CONNECT_ERROR = "Failed Remote Desktop connectivity test.  This could be because Remote Desktop has been disabled or misconfigured.";

		/// <summary>
		/// SSH login name passed to SSHTunnelInfo; it defaults to "" when absent.
		/// </summary>
		protected string sshServerUsername;
		protected string privateKey;

		/// <summary>
		/// Maps the runtime subclass to a tunnel type. Any class not listed, including this one,
		/// falls back to Generic.
		/// </summary>
		protected RemoteControl.RemoteControlType GetRemoteControlType()
		{
			if (this is LocalRemoteDesktopTask)
			{
				return RemoteControl.RemoteControlType.RemoteDesktop;
			}
			else if (this is LocalRSMConnectionTask)
			{
				return RemoteControl.RemoteControlType.RSM;
			}
			else if (this is LocalVNCConnectionTask)
			{
				return RemoteControl.RemoteControlType.VNC;
			}
			else //Generic
			{
				return RemoteControl.RemoteControlType.Generic;
			}
		}

		protected override void ParseParameter(Hashtable taskParameter)
		{
			// The base call already reads uniqueID and remoteControlTaskID; the fields below add
			// the tunnel and endpoint data.
			base.ParseParameter(taskParameter);

			// grab the unique ID for the RC task, used to identify the tunnel
			this.ParseParameter(taskParameter, KEY_UNIQUEID, ref uniqueID);

			// Grab the SSH server username
			this.ParseParameter(taskParameter, "SshServerUsername", ref sshServerUsername, "");

			// Grab the agent private key
			this.ParseParameter(taskParameter, "PrivateKey", ref privateKey, "");
				
			// Grab the key
			//SshStylePrivateKey
			string openSSHPrivateKey = null;
			this.ParseParameter(taskParameter, KEY_OPEN_SSH_PRIVATE_KEY, ref openSSHPrivateKey, "");
			parameters.SSHStylePrivateKey = openSSHPrivateKey;

			//SSHPassword
			string sshPassword = null;
			this.ParseParameter(taskParameter, "SSHPassword", ref sshPassword, "");
			parameters.SSHPassword = sshPassword;
			
			//PlinkStylePrivateKey
			string plinkStylePrivateKey = null;
			// This reads the same "PrivateKey" entry as privateKey above, stored in its
			// plink-style slot.
			this.ParseParameter(taskParameter, "PrivateKey", ref plinkStylePrivateKey, "");
			parameters.PLinkStylePrivateKey = plinkStylePrivateKey;
			
			//taskid
			string remoteControlTaskId = null;
			this.ParseParameter(taskParameter, "RemoteControlTaskId", ref remoteControlTaskId, "");
			parameters.RemoteControlTaskID = remoteControlTaskId;

			//RC Type String
			string rcTypeAsString = null;
			this.ParseParameter(taskParameter, "RemoteControlType", ref rcTypeAsString, "");
			parameters.RemoteControlTypeAsString = rcTypeAsString;
			
			//Port to talk to on end device
			string targetPort = null;
 			this.ParseParameter(taskParameter, "HostPort", ref targetPort, "");
			// HostPort and RemotePort are required in practice. The empty default makes
			// Int32.Parse throw FormatException, which is not caught here and leaves Execute.
			parameters.TargetPort = Int32.Parse(targetPort);

			//Port to talk to on the server
			string serverPort = null;
			this.ParseParameter(taskParameter, "RemotePort", ref serverPort, "");
			parameters.ServerPort = Int32.Parse(serverPort);

            /* For the lite deployments the task carries "ServerHost":"127.0.0.1".
             * On an appliance that value points at the local machine instead of the tunnel server,
             * so the server host is taken from the runtime configuration.
             * */
            string serverHostFromRuntimeConfig = dradaria.agent.framework.ServerConfig.Instance.ServerIP;
			// Any server host in the task is ignored; the tunnel server always comes from the
			// agent's runtime ServerConfig.
			parameters.ServerHost = serverHostFromRuntimeConfig;

			//IP address to talk to on end device
			string targetHost = null;
			this.ParseParameter(taskParameter, "TargetIp4Address", ref targetHost, "127.0.0.1");
			if (ApplianceConfig.Instance.DeployType == ApplianceConfig.AgentDeployType.RMM_LITE && Utility.IsLocalHost(targetHost)) 
			{
				parameters.TargetHost = "127.0.0.1";
			}
			else
			{
				parameters.TargetHost = targetHost;
			}
			
			string executionType = null;
			this.ParseParameter(taskParameter, KEY_EXECTYPE, ref executionType, "");

			// Only RemoteControl execution fills tunnelProperties. For any other execution type
			// they keep their defaults, which matters to LocalVNCConnectionTask, since it submits
			// them unconditionally.
			if (executionType.Equals("RemoteControl"))
			{
				try
				{
					tunnelProperties.TargetHost = parameters.TargetHost;
					tunnelProperties.TargetPort = parameters.TargetPort;
					tunnelProperties.RemoteControlTaskId = parameters.RemoteControlTaskID;
					tunnelProperties.RemoteControlType = parameters.RemoteControlTypeAsString;
					tunnelProperties.StunEndpoint = dradaria.agent.framework.ApplianceConfig.Instance.TunnelStunEndpoint;
					tunnelProperties.ServerURLSecure = dradaria.agent.framework.ApplianceConfig.Instance.TunnelURL;
					Logger.Info("ServerURLSecure=" + tunnelProperties.ServerURLSecure);

					// The comparison is exact and case-sensitive, so only "Web" and "Generic" are
					// submitted here. VNC submits its properties later, in its own DoBeforeLaunch.
					if (rcTypeAsString != null) 
					{	
						if (rcTypeAsString.Equals("Web") || rcTypeAsString.Equals("Generic"))
						{
							if (Logger.IsInfoEnabled)
							{
								Logger.Info("Submitting to tunnel properties for Web/Generic based remotecontrol.");
							}
							DelegateFroTunnelParametersInfo tunnelProperty = new DelegateFroTunnelParametersInfo(UIMessageExchange.tunnelPropertiesSubmit);
							tunnelProperty(tunnelProperties);
						}
					}
				}
				catch (Exception err) 
				{ 
					// Failures while building or submitting tunnel properties are logged and
					// swallowed, so parameter parsing still completes.
					Logger.Error(" Failed to create tunnel properties: " + err.Message);
				}
			}
		}  
		/// <summary>
		/// Empty hook; LocalVNCConnectionTask uses it to prepare the VNC service.
		/// </summary>
		protected override void DoBeforeLaunch() 
		{
		}
        
		/// <summary>
		/// Checks a plain TCP connect to TargetHost:TargetPort and reports true if it succeeds.
		/// ReceiveTimeout and SendTimeout apply to reads and writes only, so Connect uses the
		/// system's own connect timeout. On failure errorMessage holds the exception text.
		/// </summary>
		protected virtual bool CheckConnectivity(out string errorMessage)
		{
			errorMessage = null;
			TcpClient service = null;

			try 
			{
				// Open a Tcp client
				service = new TcpClient();

				// Increase the socket timeout 
				service.ReceiveTimeout = 10000;
				service.SendTimeout = 10000;

				if (Logger.IsInfoEnabled)
				{
					Logger.Info("Check connectivity test with target host: " + parameters.TargetHost + " target port: " + parameters.TargetPort);
				}

				// Try to connect to the IP Address and Port of the executable. If
				// we are unable to do so, it is either not running or not
				// responding.
				service.Connect(parameters.TargetHost, parameters.TargetPort);

				//if we're still good...
				return true;
			}
			catch(Exception ex) 
			{
				if (Logger.IsErrorEnabled)
				{
					Logger.Error("Exception caught in CheckConnectivity(out string errorMessage): ", ex);
				}

				// Nothing is there or it is listening on a different host/port.
				errorMessage = ex.Message;
			} 
			finally
			{
				if (service != null)
				{
					// The client is closed on both success and failure, because only reachability
					// matters here.
					service.Close();
				}
			}
			
			return false;
		}

		/// <summary>
		/// Default readiness check; LocalVNCConnectionTask overrides it to return false while a
		/// watchdog run is in progress.
		/// </summary>
		protected virtual bool CheckRCMaintenanceReady()
		{
			return true;
		}

		/// <summary>
		/// Filled in ParseParameter and shared with subclasses, which may submit it again.
		/// </summary>
		protected dradaria.agent.module.tunnel_common.io.TunnelProperties tunnelProperties = new dradaria.agent.module.tunnel_common.io.TunnelProperties();
		/// <summary>
		/// constructor
		/// </summary>
		public LocalRCConnectionTask()
			: base()
		{
			try
			{
				// A thread's name can be set only once, so a second set throws; the empty catch
				// ignores that.
				System.Threading.Thread.CurrentThread.Name = "Local RC Task";
			}
			catch (Exception)
			{
			}
		}
        
        /// <summary>
        /// Holds everything ParseParameter extracts; Launch and subclasses read it.
        /// </summary>
        protected RCConnectionTaskParameters parameters = new RCConnectionTaskParameters(); 
        

		/// <summary>
		/// On failure no tunnel is attempted and only an activity result is recorded. The code is
		/// CONNECTIVITY_FAILURE_ERROR_CODE outside RMM_LITE and RC_TASK_FAILURE on RMM_LITE.
		/// </summary>
		protected override void Launch() 
		{
            if (Logger.IsInfoEnabled)
            {
                Logger.Info("Launch - begin");
            }

            try
            {
			    string errorMessage;

			    bool connectSuccess = CheckConnectivity(out errorMessage);

			    // CheckConnectivity failed.
			    if (!connectSuccess)
			    {
					if (ApplianceConfig.Instance.DeployType != ApplianceConfig.AgentDeployType.RMM_LITE) 
					{
						CreateActivityResultData(parameters.TargetHost, (uint)CONNECTIVITY_FAILURE_ERROR_CODE, errorMessage);
					}
					else 
					{
						CreateActivityResultData(parameters.TargetHost, (uint)RC_TASK_FAILURE, errorMessage);
					}
					return;
				}

                //This is what we want to create after we receive the message from the server
			    SSHTunnelInfo sshTunnelInfo = new SSHTunnelInfo(parameters.TargetHost, parameters.TargetPort,
			        parameters.ServerHost, parameters.ServerPort, sshServerUsername, RCTaskDirectory);
               
			    sshTunnelInfo.OpenSSHStylePrivateKey = parameters.SSHStylePrivateKey;
			    sshTunnelInfo.SSHPassword = parameters.SSHPassword;

				// remoteControlTaskID comes from LocalRCTask.ParseParameter and defaults to 0.
				TunnelConnectionResult result = SSHTunnelManager.Instance.Connect(remoteControlTaskID, GetRemoteControlType(), sshTunnelInfo);

				if (result == TunnelConnectionResult.SUCCESS)
					{
						if (Logger.IsInfoEnabled)
						{
							Logger.Info("The SSH tunnel has been set up.");
						}
						
						CreateActivityResultData(parameters.TargetHost, (uint)RC_TASK_SUCCESS, "The SSH tunnel is up");
					}
					else
					{
						if (Logger.IsInfoEnabled)
						{
							Logger.Info("The SSH tunnel is not available will use alternate tunnel.");
						}

						// A failed SSH connect is still reported as RC_TASK_SUCCESS, because the
						// session falls back to another tunnel.
						CreateActivityResultData(parameters.TargetHost, (uint)RC_TASK_SUCCESS, "The SSH tunnel is not available will use alternate tunnel.");
					}
            }
            catch (Exception e)
            {
                // Exceptions are only logged, so no activity result is added for this host on that
                // path.
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error("Exception caught in Launch(): ", e);
                }
            }
            finally
            {
                if (Logger.IsInfoEnabled)
                {
                    Logger.Info("Launch - end");
                }
            }
        }
    }
}
