namespace dradaria.agent.framework.util
{
    /// <summary>What kind of agent serves a remote-control target.</summary>
    public enum ApplianceType
    {
        Invalid,
        Agent,
        Probe
    }
}
