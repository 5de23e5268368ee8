/*
 * Creates a new FileTransferTask on each Create call, for the module.
 */
namespace dradaria.agent.module.RemoteExecutionModule
{
    public class FileTransferFactory : RemoteFactory
    {
        public override RemoteExecutionBase Create()
        {
            return new FileTransferTask();
        }
    }
}
