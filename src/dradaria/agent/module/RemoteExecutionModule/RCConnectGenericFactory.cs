/*
 * Creates a new RCConnectGenericTask on each Create call, for the module.
 */
namespace dradaria.agent.module.RemoteExecutionModule
{
    public class RCConnectGenericFactory : RemoteFactory
    {
        public override RemoteExecutionBase Create()
        {
            return new RCConnectGenericTask();
        }
    }
}
