/*
 * Each Create call returns a new CircuitBreaker as the RemoteExecutionBase.
 */
namespace dradaria.agent.module.RemoteExecutionModule
{
    public class SystemDefenseFactory : RemoteFactory
    {
        public override RemoteExecutionBase Create()
        {
            return new CircuitBreaker();
        }
    }
}
