namespace dradaria.agent.framework
{
    /// <summary>
    /// Base of an agent module: the agent hands each task to Execute, then to CleanUp.
    /// </summary>
    public abstract class NBaseModule
    {
        protected NBaseModule()
        {
            Logger = new AgentLog(log4net.LogManager.GetLogger(GetType()));
        }

        protected AgentLog Logger { get; private set; }

        public abstract DTOResponse Execute(DTORequest dTo);

        public abstract void CleanUp(DTORequest dTo);
    }
}
