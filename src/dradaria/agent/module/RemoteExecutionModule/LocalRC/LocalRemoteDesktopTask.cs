/*
 * Before a local remote-desktop connection is started, this task checks that the target host and
 * port answer. If they don't, it records a failure result and stops. If they do, it passes the
 * tunnel properties on through a delegate that wraps UIMessageExchange.tunnelPropertiesSubmit.
 */
using System;
using dradaria.agent.framework;
using dradaria.agent.framework.xmpp;
using dradaria.agent.framework.util;

namespace dradaria.agent.module.RemoteExecutionModule.LocalRC
{
    class LocalRemoteDesktopTask : LocalRCConnectionTask
    {
        protected override void DoBeforeLaunch()
        {
            String msg = String.Empty;

            bool canAccessLocalRcApp = NetworkingUtil.checkIfApplicationIsAccesible(parameters.TargetHost, parameters.TargetPort, out msg);
            if (canAccessLocalRcApp == false)
            {
                // The text from the reachability check is replaced with a fixed error message. The
                // error code depends on the deploy type: a WinAgent gets RC_TASK_FAILURE and every
                // other type gets CONNECTIVITY_FAILURE_ERROR_CODE. Both branches return before the
                // tunnel properties are submitted.
                msg = RDP_APPLICATION_CONNECT_ERROR;
                if (ApplianceConfig.Instance.DeployType != ApplianceConfig.AgentDeployType.WinAgent)
                {
                    CreateActivityResultData(parameters.TargetHost, (uint)CONNECTIVITY_FAILURE_ERROR_CODE, msg);
                    return;
                }
                else
                {
                    CreateActivityResultData(parameters.TargetHost, (uint)RC_TASK_FAILURE, msg);
                    return;
                }                
            }


            DelegateFroTunnelParametersInfo parameterInfo = new DelegateFroTunnelParametersInfo(UIMessageExchange.tunnelPropertiesSubmit);
            parameterInfo(tunnelProperties);
        }
    }
}
