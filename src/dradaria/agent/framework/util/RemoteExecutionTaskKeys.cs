namespace dradaria.agent.framework.util
{
    /// <summary>
    /// Status values of remote execution task results and device results.
    /// </summary>
    public static class RemoteExecutionTaskKeys
    {
        public const string REMOTE_EXECUTION_TASK_COMPLETED = "Completed";
        public const string REMOTE_EXECUTION_TASK_FAILED = "Failed";
        public const string REMOTE_EXECUTION_TASK_IN_PROGRESS = "InProgress";
        public const string EMPTY_MESSAGE = "";

        public const string T_ACTIVITY_SUCCESS = "0";
        public const string T_ACTIVITY_FAILED = "1";
        public const string T_ACTIVITY_IN_PROGRESS = "2";
        public const int T_ACTIVITY_SUCCESS_CODE = 0;
        public const int T_ACTIVITY_FAILURE_CODE = 1;

        /// <summary>The account a device result names when the task ran without one.</summary>
        public const string LOCAL_SYSTEM = "LocalSystem";
    }
}
