using System;
using System.Threading;
using System.Collections;
using dradaria.agent.framework;
using dradaria.agent.framework.serverproxy;
using dradaria.agent.framework.util;
using dradaria.agent.framework.exception;
using RemoteControl;
using dradaria.agent.framework.xmpp;

namespace dradaria.agent.module.RemoteExecutionModule.LocalRC
{
    /// <summary>
    /// <para>Instance of this class is used to launch the local RSM RC module on solution agent. Once launched, this embedded RSM
    /// can facilitate all active RC requests. The RSM module will be initiated once any task requests hit the lock.
    /// It is responsible for launch RSM with basic configuration. Once completed, it also detech whether user has accepted the RC or has rejected it.
    /// This class also has capabilities to detect more set of request from command queue, and executes or rejects it accordingly.
    /// </para>
    /// </summary>
    class LocalRSMConnectionTask : LocalRCConnectionTask
    {
        /// <summary>
        /// Connects to RSM and starts a remote control session.
        /// </summary>
        /// <returns>Remote control session results.</returns>
        public override T_RemoteExecutionTaskResult Execute(Hashtable taskParameter)
        {
            // Waits up to 110000 ms (1 min 50 s) so a running maintenance pass can finish before
            // the session starts.
            if (Logger.IsWarnEnabled) Logger.Warn("About to wait up to 1 min 50 s for possible RemoteControlMaintenance RSM work to complete.");
            // The lock is shared with maintenance, so a session and maintenance never touch the
            // remote support component at the same time.
            bool success = Monitor.TryEnter(RemoteControlMainentance.Instance.RSMLock, 110000);
            if (!success)
            {
                if (Logger.IsWarnEnabled) Logger.Warn("RemoteControlMaintenace RSM is busy; could not connect.");
                // On timeout a single device result with status 1 is returned instead of throwing.
                CreateActivityResultData(parameters.TargetHost, (uint)RC_TASK_FAILURE, "Could not connect because RSM remote control maintanance is in progress.");
                return GenerateTaskResult();
            }

            try
            {
                if (Logger.IsWarnEnabled) Logger.Warn("RemoteControlMaintenance work is complete... proceeding with connection.");
                // Exit is only reached through this try, so the lock is released exactly when it
                // was acquired.
                return base.Execute(taskParameter);
            }
            finally
            {
                Monitor.Exit(RemoteControlMainentance.Instance.RSMLock);
            }
        }

        /// <summary>
        /// <para>Check the RSM service is up and  all the connection are ready to proceed
        /// </para>
        /// </summary>
        /// <param name="errorMessage">Write the proper RSM related message in the output param.</param>
        /// <returns>true/false  (True if the appropriate conection of RSM are ready, otherwise false)</returns>
        protected override bool CheckConnectivity(out string errorMessage)
        {
            if (Logger.IsInfoEnabled) Logger.Info("CheckConnectivity - begin");

            try
            {
                errorMessage = null;

                bool result = RSMInterface.InstanceUsingCacheDirectory.CheckConnectivity(parameters.TargetPort);
                if (!result)
                {
                    errorMessage = RSM_APPLICATION_CONNECT_ERROR;  //Failed 
                }
                return result;
            }
            finally
            {
                if (Logger.IsInfoEnabled) Logger.Info("CheckConnectivity - end");
            }
        }

        protected override bool CheckRCMaintenanceReady()
        {
            if (Logger.IsInfoEnabled) Logger.Info("CheckRCMaintenanceReady - begin");

            try
            {
                // Connection is refused while the maintenance watchdog is running.
                if (RemoteControlMainentance.Instance.WatchdogInProgress) return false;
                return true;
            }
            finally
            {
                if (Logger.IsInfoEnabled) Logger.Info("CheckRCMaintenanceReady - end");
            }
        }

        protected override void DoBeforeLaunch()
        {
            try
            {

                if (Logger.IsInfoEnabled) Logger.Info("DoBeforeLaunch - begin");

                base.DoBeforeLaunch();
                var nrmInitialVersion = new Version(10, 0, 0, 1);
                var rsmVersion  = RSMInterface.InstanceUsingCacheDirectory.GetVersion();
                if (Logger.IsInfoEnabled) Logger.InfoFormat("nrmInitialVersion: {0}, rsmVersion: {1} ", nrmInitialVersion, rsmVersion);

                if (rsmVersion >= nrmInitialVersion)
                {
                    if (tunnel_common.TunnelManager.Instance.NumberOfTunnelsInprogress() > 0)
                    {
                        NRMInterface.TurnOnTheLights();
                    }
                    else
                    {
                        NRMInterface.NRMFirstTunnelWarmup();
                    }
                }
                else
                {
                    if (!RSMInterface.InstanceUsingCacheDirectory.IsLicensed())
                    {
                        if (Logger.IsInfoEnabled) Logger.Info("RSM not licensed - applying license config.");
                        RSMInterface.InstanceUsingCacheDirectory.SetConfiguration(RSMConfigOptions.Empty, "");
                        if (Logger.IsInfoEnabled) Logger.Info("Restarting the RSM service.");
                        RSMInterface.InstanceUsingCacheDirectory.ReStartService(RemoteControl.RSMInterface.RSMService.RSM);
                    }
                }
                Logger.Info("Calling delegate to start UDP and HTTPS tunnels");

                // The tunnel properties are submitted synchronously through the delegate on this
                // thread.
                var tunnelProperty = new DelegateFroTunnelParametersInfo(UIMessageExchange.tunnelPropertiesSubmit);
                tunnelProperty(tunnelProperties);

                Logger.Info("Finished creating properties for UDP and HTTPS tunnels");

            }

            catch (Exception e)
            {
                // Failures before launch are only logged, so the launch proceeds even if licensing
                // or tunnel setup failed.
                if (Logger.IsWarnEnabled) Logger.Warn("Exception caught in DoBeforeLaunch:", e);
            }
            finally
            {
                if (Logger.IsInfoEnabled) Logger.Info("DoBeforeLaunch - end");
            }

        }
    }
}
