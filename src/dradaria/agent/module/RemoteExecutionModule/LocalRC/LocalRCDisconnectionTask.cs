/*
 * Ends a local remote-control session. It first disconnects the SSH tunnel registered for this
 * task's ID, then records a success result for the target address, then raises an event that shuts
 * down the UDP and HTTPS tunnels tagged with the same ID.
 */
using System;
using System.Collections;
using dradaria.agent.framework.serverproxy;
using dradaria.agent.framework.xmpp;
using dradaria.agent.module.tunnel_common.io;
using ExceptionHandler = dradaria.agent.framework.exception.ExceptionHandler;

namespace dradaria.agent.module.RemoteExecutionModule.LocalRC
{
	class LocalRCDisconnectionTask : LocalRCTask		
	{
		protected string targetIP = null; 
		
		protected override void DoBeforeLaunch()
		{}
		
		protected override void Launch()
		{
			if (Logger.IsInfoEnabled)
			{
				Logger.Info("Launch - begin");		
			}
			try 
            {
				// stop ssh tunnel tool
                try
                {
                    RemoteControl.SSHTunnelManager.Instance.Disconnect(remoteControlTaskID);
                }
                catch (Exception e)
                {
                    // A failure here is only logged at info level, and the success result below is
                    // still recorded.
                    Logger.Info("Failed to disconnect SSH tunnel (maybe because SSH was not used for tunneling): " + e.Message);
                }
				CreateActivityResultData( this.targetIP , (uint)RC_TASK_SUCCESS, "Tunnel disconnected." ); 

				// shut down the UDP and HTTPS tunnels of this task
				try
				{
					Logger.Info("Starting to send event to shut down UDP and HTTPS tunnels. ");
					// One handler closes both kinds of tunnel by matching RemoteControlTaskId, so
					// the ID must be set before Invoke. A failure is logged and not rethrown.
					ShutDownTunnels shutDownTunnels = new ShutDownTunnels(UIMessageExchange.shutDownAllUDPAndHTTPTunnels);
					TunnelProperties tunnelProperties = new TunnelProperties();
					tunnelProperties.RemoteControlTaskId = remoteControlTaskID.ToString();
					shutDownTunnels.Invoke(tunnelProperties);
					Logger.Info("Finished sending event to shut down UDP and HTTPS tunnels. ");
				}
				catch (Exception ex)
				{
					Logger.Error(" **** ERROR: Failed to send event to shut down UDP and HTTPS tunnels because: ", ex);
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

		protected override void ParseParameter(Hashtable taskParameter)
		{
            
			base.ParseParameter( taskParameter );
            
			ParseParameter(taskParameter, "TargetIp4Address", ref this.targetIP, "127.0.0.1");
			
		}		
	}
}
