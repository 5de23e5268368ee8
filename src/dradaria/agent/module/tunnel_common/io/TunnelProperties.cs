namespace dradaria.agent.module.tunnel_common.io
{
    /// <summary>
    /// What the alternative (UDP and HTTPS) tunnel of a remote-control task needs: the target
    /// behind it, the task, and the server's tunnel endpoints.
    /// </summary>
    public class TunnelProperties
    {
        public string TargetHost { get; set; }
        public int TargetPort { get; set; }
        public string RemoteControlTaskId { get; set; }
        public string RemoteControlType { get; set; }
        public string StunEndpoint { get; set; }
        public string ServerURLSecure { get; set; }
        public bool IsProbe { get; set; }
    }
}
