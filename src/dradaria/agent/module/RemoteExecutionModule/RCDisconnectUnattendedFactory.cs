/*
 * Creates a new RCDisconnectUnattendedTask, as a RemoteExecutionBase, on each call to Create.
 */
namespace dradaria.agent.module.RemoteExecutionModule
{
    public class RCDisconnectUnattendedFactory : RemoteFactory
    {
        public override RemoteExecutionBase Create()
        {
            return new RCDisconnectUnattendedTask();
        }
    }
}
