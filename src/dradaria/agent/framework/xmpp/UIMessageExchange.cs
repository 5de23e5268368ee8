using dradaria.agent.module.tunnel_common;
using dradaria.agent.module.tunnel_common.io;

namespace dradaria.agent.framework.xmpp
{
    public delegate void DelegateFroTunnelParametersInfo(TunnelProperties tp);

    public delegate void ShutDownTunnels(TunnelProperties tp);

    /// <summary>
    /// The agent's tunnel requests: opening and ending a remote-control task's alternative (UDP and
    /// HTTPS) tunnels, carried out by the TunnelManager.
    /// </summary>
    public static class UIMessageExchange
    {
        public static void tunnelPropertiesSubmit(TunnelProperties tp)
        {
            TunnelManager.Instance.Open(tp);
        }

        public static void shutDownAllUDPAndHTTPTunnels(TunnelProperties tp)
        {
            TunnelManager.Instance.ShutDown(tp.RemoteControlTaskId);
        }
    }
}
