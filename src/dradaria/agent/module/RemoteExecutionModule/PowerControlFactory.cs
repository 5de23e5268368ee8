/*
 * Creates a new PowerControlTask on each Create call, for the module.
 */
namespace dradaria.agent.module.RemoteExecutionModule
{
    public class PowerControlFactory : RemoteFactory
    {
        public override RemoteExecutionBase Create()
        {
            return new PowerControlTask();
        }
    }
}
