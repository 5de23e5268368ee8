/*
 * Creates a new RCDisconnectGenericTask on each Create call, for the module.
 */
namespace dradaria.agent.module.RemoteExecutionModule
{
    public class RCDisconnectGenericFactory : RemoteFactory
    {
        public override RemoteExecutionBase Create()
        {
            return new RCDisconnectGenericTask();
        }
    }
}
