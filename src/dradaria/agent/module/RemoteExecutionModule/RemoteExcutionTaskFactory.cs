namespace dradaria.agent.module.RemoteExecutionModule
{
    /// <summary>
    /// Creates the Script and SoftwareDistribution task (the class name is spelled as
    /// RemoteExecution looks it up).
    /// </summary>
    public class RemoteExcutionTaskFactory : RemoteFactory
    {
        public override RemoteExecutionBase Create()
        {
            return new RemoteExecutionTask();
        }
    }
}
