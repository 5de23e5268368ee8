namespace dradaria.agent.module.RemoteExecutionModule.LocalRC
{
    /// <summary>
    /// The parameters of a local remote-control connection: the target service, the tunnel server
    /// and port, the SSH credentials and the server's remote-control task.
    /// </summary>
    class RCConnectionTaskParameters
    {
        public string TargetHost { get; set; }
        public int TargetPort { get; set; }
        public string ServerHost { get; set; }
        public int ServerPort { get; set; }
        public string SSHStylePrivateKey { get; set; }
        public string PLinkStylePrivateKey { get; set; }
        public string SSHPassword { get; set; }
        public string RemoteControlTaskID { get; set; }
        public string RemoteControlTypeAsString { get; set; }
    }
}
