/*
 * Each call to Create returns a new ScriptableAMTPowerControlTask, typed as RemoteExecutionBase.
 */
namespace dradaria.agent.module.RemoteExecutionModule
{
    public class ScriptableAMTPowerControlFactory : RemoteFactory
    {
        public override RemoteExecutionBase Create()
        {
            return new ScriptableAMTPowerControl.ScriptableAMTPowerControlTask();
        }
    }
}
