/*
 * Creates a new AMTWirelessManagementTask on each Create call, for the remote execution module.
 */
namespace dradaria.agent.module.RemoteExecutionModule
{
    public class AMTWirelessManagementFactory : RemoteFactory
    {
        public override RemoteExecutionBase Create()
        {
            return new AMTWirelessManagementTask();
        }
    }
}
