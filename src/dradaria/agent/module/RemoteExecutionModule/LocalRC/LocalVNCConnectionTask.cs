/*
 * Specializes the local RC task for VNC. Execute holds RemoteControlMainentance's VNCLock for the
 * whole run and waits up to 110000 ms for it, so a task does not overlap VNC maintenance. While
 * the lock is held, DoBeforeLaunch turns on the kick-RDP setting, applies any password sent with
 * the task, restarts or starts the VNC service when needed, and submits the tunnel properties.
 * Connectivity is then tested through VNCInterface on the target port instead of a raw TCP
 * connect.
 */
using System;
using System.Collections;

using System.Net.Sockets;
using NetworkStream = System.Net.Sockets.NetworkStream;

using System.Threading;

using RSACryptoServiceProvider = System.Security.Cryptography.RSACryptoServiceProvider;

using dradaria.agent.framework;
using dradaria.agent.framework.serverproxy;
using dradaria.agent.framework.util;
using dradaria.agent.framework.rpc;
using dradaria.agent.framework.tunnel;
using dradaria.agent.framework.execution;
using dradaria.agent.framework.xmpp;

using SshKey = dradaria.agent.framework.serverproxy.SshKey;

using T_RemoteExecutionTaskResult = dradaria.agent.framework.serverproxy.T_RemoteExecutionTaskResult;
using dradaria.agent.module.tunnel_common.io;

using dradaria.agent.framework.win32_util;

namespace dradaria.agent.module.RemoteExecutionModule.LocalRC
{
    class LocalVNCConnectionTask : LocalRCConnectionTask 
    {
		/// <summary>
		/// Base64 UTF-8 text of the desired VNC password; an empty value means the configured
		/// password is left alone.
		/// </summary>
		private string vncPasswordEncoded = null;

		#region LocalRCConnectionTask Members

		public override T_RemoteExecutionTaskResult Execute(Hashtable taskParameter)
		{
			if (Logger.IsWarnEnabled)
			{
				Logger.Warn("About to wait up to 1 min 50 s for possible RemoteControlMaintenance VNC work to complete.");
			}

			// Waits at most 110000 ms, which is the 1 min 50 s in the log text above.
			bool tryEnterWorked = Monitor.TryEnter(RemoteControl.RemoteControlMainentance.Instance.VNCLock, 110000);

			if (!tryEnterWorked)
			{
				if (Logger.IsWarnEnabled)
				{
					Logger.Warn("RemoteControlMaintenace VNC is busy; could not connect.");
				}
				// On timeout the task fails without parsing its parameters, so no tunnel work
				// happens.
				base.CreateActivityResultData(base.parameters.TargetHost, (uint)RC_TASK_FAILURE, "Could not connect because VNC remote control maintanance is in progress.");
				return base.GenerateTaskResult();
			}
			else
			{
				try
				{
					if (Logger.IsWarnEnabled)
					{
						Logger.Warn("RemoteControlMaintenance work is complete... proceeding with connection.");
					}

					// The lock is held through parsing, DoBeforeLaunch and Launch, and released in
					// the finally block even if they throw.
					return base.Execute(taskParameter);
				}
				finally
				{
					Monitor.Exit(RemoteControl.RemoteControlMainentance.Instance.VNCLock);
				}
			}
		}

		protected override void DoBeforeLaunch()
		{
			 try
			{
				if (Logger.IsInfoEnabled)
				{
					Logger.Info("DoBeforeLaunch - begin");
				}

				base.DoBeforeLaunch();

				bool stoppedVNCAlready = false;

				// Turning kick-RDP on requires a stopped service. stoppedVNCAlready records the
				// stop so the service is started again below, and so it is not stopped a second
				// time.
				if (!RemoteControl.VNCInterface.IsKickRDPEnabled())
				{
					if (Logger.IsDebugEnabled)
					{
						Logger.Debug("Stopping VNC service");
					}
					RemoteControl.VNCInterface.StopService();
					stoppedVNCAlready = true;

					RemoteControl.VNCInterface.SetKickRDP(true);
				}

				//ok, first let's see if we need to change the password in the UltraVNC.ini file?

				// if something goes wrong, create "WARN" then continue
				try
				{
					// The password is changed only when the decoded value differs from RCConfig.
					// Both the config and VNCInterface are updated while the service is stopped.
					if (!String.IsNullOrEmpty(vncPasswordEncoded))
					{
						//decode
						string vncPasswordFromServer = Utility.Base64DecodeUTF8(vncPasswordEncoded);

						//is the password we would like to set different then the one in the config?
						if (!vncPasswordFromServer.Equals(RemoteControl.RCConfig.Instance.VNCPassword))
						{
							if (!stoppedVNCAlready)
							{
								if (Logger.IsDebugEnabled)
								{
									Logger.Debug("Stopping VNC service");
								}
								RemoteControl.VNCInterface.StopService();
								stoppedVNCAlready = true;
							}

							if (Logger.IsWarnEnabled)
							{
								Logger.Warn("Password in config does not match the password in the task parameters... modifying the UltraVNC.ini file with the password from the task parameters.");
							}
							RemoteControl.RCConfig.Instance.VNCPassword = vncPasswordFromServer;
							RemoteControl.VNCInterface.SetPassword(vncPasswordFromServer);
						}
						else
						{
							if (Logger.IsDebugEnabled)
							{
								Logger.Debug("VNC password in the task parameters matches the password in the config.");
							}
						}
					}
				}
				catch (Exception e)
				{
					// A password failure only warns; the service start and the tunnel submission
					// still run.
					if (Logger.IsWarnEnabled)
					{
						Logger.Warn("DoBeforeLaunch - failed checking / setting the VNC password.", e);
					}
				}

				string errorMessage = null;
				// Short-circuit order: after a stop the service is started without a test;
				// otherwise it is started only if the connectivity test fails. errorMessage is not
				// used.
				if (stoppedVNCAlready || !CheckConnectivity(out errorMessage))
				{
					if (Logger.IsDebugEnabled)
					{
						Logger.Debug("Starting VNC service");
					}
					RemoteControl.VNCInterface.StartService();

					if (Logger.IsDebugEnabled)
					{
						Logger.Debug("Started VNC service");
					}
				}

				// Unlike the base class, tunnel properties are submitted here whatever the
				// remote-control type is.
				DelegateFroTunnelParametersInfo tunnelProperty = new DelegateFroTunnelParametersInfo(UIMessageExchange.tunnelPropertiesSubmit);
				tunnelProperty(tunnelProperties);

				return; //successful path
			}
			catch (Exception e)
			{
				// Any failure here is swallowed, so Launch still runs and does its own
				// connectivity test.
				if (Logger.IsWarnEnabled)
				{
					Logger.Warn("Exception caught in DoBeforeLaunch:", e);
				}
			}
			finally
			{
				if (Logger.IsInfoEnabled)
				{
					Logger.Info("DoBeforeLaunch - end");
				}
			}
		}

		protected override bool CheckConnectivity(out string errorMessage)
		{
			if (Logger.IsInfoEnabled)
			{
				Logger.Info("CheckConnectivity - begin");
			}

			try
			{
				errorMessage = null;

				//we've got a much easier time to check with the local VNC connection task

				if (Logger.IsDebugEnabled)
				{
					Logger.DebugFormat("About to do connectivity test on port {0}", parameters.TargetPort);
				}

				// Only the port is checked; parameters.TargetHost is not used here.
				bool connectivityCheck = RemoteControl.VNCInterface.CheckConnectivity(parameters.TargetPort);

				if (!connectivityCheck)
				{
					errorMessage = VNC_APPLICATION_CONNECT_ERROR;
				}

				return connectivityCheck;
			}
			finally
			{
				if (Logger.IsInfoEnabled)
				{
					Logger.Info("CheckConnectivity - end");
				}
			}
		}

		protected override bool CheckRCMaintenanceReady()
		{
			if (Logger.IsInfoEnabled)
			{
				Logger.Info("CheckRCMaintenanceReady - begin");
			}

			try
			{
				// Not ready while a maintenance watchdog run is in progress.
				if (RemoteControl.RemoteControlMainentance.Instance.WatchdogInProgress)
				{
					return false;
				}

				return true;
			}
			finally
			{
				if (Logger.IsInfoEnabled)
				{
					Logger.Info("CheckRCMaintenanceReady - end");
				}
			}
		}

		#endregion

		protected override void ParseParameter(Hashtable taskParameter)
		{
			base.ParseParameter(taskParameter);

			// Read after the base parameters; absent means "", which skips the password change.
			this.ParseParameter(taskParameter, "VncEncryptedPassword", ref vncPasswordEncoded, "");
		}
	}
}
