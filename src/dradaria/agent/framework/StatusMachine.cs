namespace dradaria.agent.framework
{
    public enum AgentStatus
    {
        Running,
        AgentStatus_Special,
        Stopping,
        CLOSING,
        EXIT
    }

    /// <summary>
    /// The agent's run state; long tasks look at it to stop early when the agent shuts down.
    /// </summary>
    public class StatusMachine
    {
        private static readonly StatusMachine instance = new StatusMachine();

        public static StatusMachine Instance
        {
            get { return instance; }
        }

        public AgentStatus Status { get; set; }
    }
}
