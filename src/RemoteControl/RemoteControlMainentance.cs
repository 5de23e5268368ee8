namespace RemoteControl
{
    /// <summary>
    /// Maintenance of the remote-control products on this machine. Its locks keep a maintenance
    /// pass and a connection task from working on the same product at once.
    /// </summary>
    public class RemoteControlMainentance
    {
        private static readonly RemoteControlMainentance instance = new RemoteControlMainentance();

        private readonly object m_rsmLock = new object();
        private readonly object m_vncLock = new object();
        private volatile bool m_watchdogInProgress;

        public static RemoteControlMainentance Instance
        {
            get { return instance; }
        }

        public object RSMLock
        {
            get { return m_rsmLock; }
        }

        public object VNCLock
        {
            get { return m_vncLock; }
        }

        /// <summary>True while a maintenance pass (RunWatchdog) is running.</summary>
        public bool WatchdogInProgress
        {
            get { return m_watchdogInProgress; }
        }

        /// <summary>
        /// One maintenance pass: with both locks held, puts the VNC server's settings back to what
        /// the connection tasks expect (kick-RDP on, the agent's VNC password).
        /// </summary>
        public void RunWatchdog()
        {
            lock (m_vncLock)
            {
                lock (m_rsmLock)
                {
                    m_watchdogInProgress = true;
                    try
                    {
                        if (!VNCInterface.IsKickRDPEnabled())
                        {
                            VNCInterface.SetKickRDP(true);
                        }
                        string password = RCConfig.Instance.VNCPassword;
                        if (!string.IsNullOrEmpty(password))
                        {
                            VNCInterface.SetPassword(password);
                        }
                    }
                    finally
                    {
                        m_watchdogInProgress = false;
                    }
                }
            }
        }
    }
}
