/*
 * Creates a new RCConnectUnattendedTask on each Create call, for the module.
 */
namespace dradaria.agent.module.RemoteExecutionModule
{
    public class RCConnectUnattendedFactory : RemoteFactory
    {
        public override RemoteExecutionBase Create()
        {
            return new RCConnectUnattendedTask();
        }
    }
}
