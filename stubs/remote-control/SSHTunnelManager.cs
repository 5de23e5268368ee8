// Stand-in for the SSH tunnel library (a reverse port forward from the management server's SSH
// server to the target): a relay on this machine from the server port (127.0.0.1:ServerPort) to
// the target host and port. It relays only to this machine and contacts no other.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using dradaria.agent.framework;
using dradaria.agent.framework.util;

namespace RemoteControl
{
    public class SSHTunnelManager
    {
        private static readonly SSHTunnelManager instance = new SSHTunnelManager();

        private readonly AgentLog Logger = new AgentLog(log4net.LogManager.GetLogger(typeof(SSHTunnelManager)));
        private readonly Dictionary<int, Relay> m_tunnels = new Dictionary<int, Relay>();

        public static SSHTunnelManager Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Opens the task's tunnel, replacing one it already has. Throws SSHConnectException when
        /// the tunnel information is incomplete.
        /// </summary>
        public TunnelConnectionResult Connect(int taskId, RemoteControlType type, SSHTunnelInfo info)
        {
            if (info == null || String.IsNullOrEmpty(info.TargetHost) || info.TargetPort <= 0 || info.TargetPort > 65535 ||
                info.ServerPort <= 0 || info.ServerPort > 65535)
            {
                throw new SSHConnectException("Incomplete SSH tunnel information for task " + taskId);
            }

            IPEndPoint target;
            lock (m_tunnels)
            {
                Relay old;
                if (m_tunnels.TryGetValue(taskId, out old))
                {
                    old.Stop();
                    m_tunnels.Remove(taskId);
                }

                target = LocalEndPoint(info.TargetHost, info.TargetPort);
                if (target == null || !Reachable(target))
                {
                    if (Logger.IsWarnEnabled) Logger.WarnFormat("{0} tunnel of task {1}: target {2}:{3} is not reachable on this machine.", type, taskId, info.TargetHost, info.TargetPort);
                    return TunnelConnectionResult.TARGET_UNREACHABLE;
                }

                try
                {
                    m_tunnels[taskId] = new Relay(info.ServerPort, target);
                }
                catch (SocketException e)
                {
                    if (Logger.IsWarnEnabled) Logger.WarnFormat("{0} tunnel of task {1}: server port {2} is not available: {3}", type, taskId, info.ServerPort, e.Message);
                    return TunnelConnectionResult.SERVER_PORT_UNAVAILABLE;
                }
            }
            if (Logger.IsInfoEnabled) Logger.InfoFormat("{0} tunnel of task {1}: 127.0.0.1:{2} -> {3}.", type, taskId, info.ServerPort, target);
            return TunnelConnectionResult.SUCCESS;
        }

        /// <summary>Ends the task's tunnel; throws when the task has none.</summary>
        public void Disconnect(int taskId)
        {
            lock (m_tunnels)
            {
                Relay relay;
                if (!m_tunnels.TryGetValue(taskId, out relay))
                {
                    throw new InvalidOperationException("No SSH tunnel is open for task " + taskId);
                }
                relay.Stop();
                m_tunnels.Remove(taskId);
            }
            if (Logger.IsInfoEnabled) Logger.InfoFormat("SSH tunnel of task {0} closed.", taskId);
        }

        /// <summary>The end point of host:port when host is this machine; otherwise null.</summary>
        private static IPEndPoint LocalEndPoint(string host, int port)
        {
            try
            {
                IPAddress address;
                IPAddress[] addresses = IPAddress.TryParse(host, out address) ? new[] { address } : Dns.GetHostAddresses(host);
                foreach (IPAddress candidate in addresses)
                {
                    if (Utility.IsLocalHost(candidate.ToString()))
                    {
                        return new IPEndPoint(candidate, port);
                    }
                }
            }
            catch (SocketException)
            {
            }
            return null;
        }

        private static bool Reachable(IPEndPoint target)
        {
            try
            {
                using (TcpClient client = new TcpClient(target.AddressFamily))
                {
                    client.Connect(target);
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        /// <summary>Accepts on 127.0.0.1:port and copies each connection both ways to the target.</summary>
        private class Relay : ServiceListener
        {
            private readonly IPEndPoint m_target;

            public Relay(int port, IPEndPoint target) : base(port, (byte[])null)
            {
                m_target = target;
                Start();
            }

            protected override void Serve(TcpClient incoming)
            {
                TcpClient outgoing = new TcpClient(m_target.AddressFamily);
                try
                {
                    outgoing.Connect(m_target);
                }
                catch (SocketException)
                {
                    Drop(incoming);
                    outgoing.Close();
                    return;
                }
                Track(outgoing);
                Thread back = new Thread(() => Copy(outgoing, incoming));
                back.IsBackground = true;
                back.Start();
                Copy(incoming, outgoing);
            }

            private void Copy(TcpClient from, TcpClient to)
            {
                try
                {
                    from.GetStream().CopyTo(to.GetStream());
                }
                catch (Exception)
                {
                }
                finally
                {
                    Drop(from);
                    Drop(to);
                }
            }
        }
    }
}
