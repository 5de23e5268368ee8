namespace dradaria.agent.module.RemoteExecutionModule.ScriptableAMTPowerControl
{
    /// <summary>
    /// Status codes of a device result; any code other than 0 reports the device failed.
    /// </summary>
    public enum TaskActivityStatusEnum : uint
    {
        TASK_ACTIVITY_STATUS_ERROR = 1
    }
}
