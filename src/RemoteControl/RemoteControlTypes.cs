using System;

namespace RemoteControl
{
    /// <summary>The kinds of remote control a tunnel is opened for.</summary>
    public enum RemoteControlType
    {
        RemoteDesktop,
        RSM,
        VNC,
        Generic
    }

    /// <summary>Options of an RSM configuration change; Empty applies the configuration as given.</summary>
    [Flags]
    public enum RSMConfigOptions
    {
        Empty = 0
    }

    /// <summary>How an attempt to open an SSH tunnel ended.</summary>
    public enum TunnelConnectionResult
    {
        SUCCESS,
        TARGET_UNREACHABLE,
        SERVER_PORT_UNAVAILABLE
    }

    /// <summary>An SSH tunnel could not be attempted at all.</summary>
    public class SSHConnectException : Exception
    {
        public SSHConnectException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// What an SSH tunnel needs: the target (host and port the tunnel leads to), the SSH server
    /// and the port it forwards, the account and key or password, and the task's folder.
    /// </summary>
    public class SSHTunnelInfo
    {
        public SSHTunnelInfo()
        {
        }

        public SSHTunnelInfo(string targetHost, int targetPort, string serverHost, int serverPort, string sshUsername, string workingDirectory)
        {
            TargetHost = targetHost;
            TargetPort = targetPort;
            ServerHost = serverHost;
            ServerPort = serverPort;
            SSHUsername = sshUsername;
            WorkingDirectory = workingDirectory;
        }

        public string TargetHost { get; set; }
        public int TargetPort { get; set; }
        public string ServerHost { get; set; }
        public int ServerPort { get; set; }
        public string SSHUsername { get; set; }
        public string SSHPassword { get; set; }
        public string OpenSSHStylePrivateKey { get; set; }
        public string WorkingDirectory { get; set; }
    }
}
