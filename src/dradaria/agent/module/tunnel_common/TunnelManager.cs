using System;
using System.Collections.Generic;
using System.Linq;
using dradaria.agent.framework;
using dradaria.agent.module.tunnel_common.io;

namespace dradaria.agent.module.tunnel_common
{
    /// <summary>
    /// Keeps the alternative (UDP and HTTPS) tunnels the agent was asked to open, per remote-control
    /// task id.
    /// </summary>
    public class TunnelManager
    {
        private static readonly TunnelManager instance = new TunnelManager();

        private readonly AgentLog Logger = new AgentLog(log4net.LogManager.GetLogger(typeof(TunnelManager)));
        private readonly Dictionary<string, List<TunnelProperties>> m_tunnels = new Dictionary<string, List<TunnelProperties>>();

        public static TunnelManager Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Records the tunnel of tp's task; an earlier tunnel of the task to the same target and port
        /// is replaced.
        /// </summary>
        public void Open(TunnelProperties tp)
        {
            string taskId = TaskKey(tp.RemoteControlTaskId);
            lock (m_tunnels)
            {
                List<TunnelProperties> tunnels;
                if (!m_tunnels.TryGetValue(taskId, out tunnels))
                {
                    tunnels = new List<TunnelProperties>();
                    m_tunnels[taskId] = tunnels;
                }
                tunnels.RemoveAll(t => t.TargetHost == tp.TargetHost && t.TargetPort == tp.TargetPort);
                tunnels.Add(tp);
            }
            if (Logger.IsInfoEnabled)
            {
                Logger.InfoFormat("Tunnel of task {0} ({1}) to {2}:{3} through {4} opened.", taskId, tp.RemoteControlType, tp.TargetHost, tp.TargetPort, tp.ServerURLSecure);
            }
        }

        /// <summary>Ends every tunnel of the task; returns how many there were.</summary>
        public int ShutDown(string remoteControlTaskId)
        {
            string taskId = TaskKey(remoteControlTaskId);
            int count = 0;
            lock (m_tunnels)
            {
                List<TunnelProperties> tunnels;
                if (m_tunnels.TryGetValue(taskId, out tunnels))
                {
                    count = tunnels.Count;
                    m_tunnels.Remove(taskId);
                }
            }
            if (Logger.IsInfoEnabled)
            {
                Logger.InfoFormat("{0} tunnel(s) of task {1} shut down.", count, taskId);
            }
            return count;
        }

        public int NumberOfTunnelsInprogress()
        {
            lock (m_tunnels)
            {
                return m_tunnels.Values.Sum(t => t.Count);
            }
        }

        /// <summary>True when an alternative tunnel of the remote-control task is open.</summary>
        public bool isAlternativeTunnelActive(int taskId)
        {
            lock (m_tunnels)
            {
                return m_tunnels.ContainsKey(TaskKey(taskId.ToString()));
            }
        }

        private static string TaskKey(string taskId)
        {
            return (taskId ?? String.Empty).Trim();
        }
    }
}
