namespace dradaria.agent.framework.serverproxy
{
    /// <summary>
    /// The result of a remote execution task: its status and one result per device.
    /// </summary>
    public class T_RemoteExecutionTaskResult
    {
        public int RemoteExecutionTaskID { get; set; }

        public string Status { get; set; }

        public string StatusMessage { get; set; }

        public T_ActivityResult[] DeviceResults { get; set; }
    }
}
