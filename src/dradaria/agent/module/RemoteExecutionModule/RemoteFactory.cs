namespace dradaria.agent.module.RemoteExecutionModule
{
    /// <summary>
    /// Creates the task for one kind of remote execution; RemoteExecution finds each factory by
    /// its class name.
    /// </summary>
    public abstract class RemoteFactory
    {
        public abstract RemoteExecutionBase Create();
    }
}
