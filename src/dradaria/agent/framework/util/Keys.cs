/*
 * Names the keys that modules look up in a task's parameter table, plus one folder name. Because
 * they are const, their values are compiled into every assembly that references them.
 */
namespace dradaria.agent.framework.util
{
    /// <summary>
    /// Names of task parameters and of the agent's shared folders.
    /// </summary>
    public static class Keys
    {
        /// <summary>
        /// DTORequest's default Hashtable compares keys case-sensitively. Parameters added with
        /// AddParameter must use these exact spellings, including case.
        /// </summary>
        public const string TASK_ID = "TaskID";
        public const string TargetIPs = "TargetIPs";
        public const string TargetConfigs = "TargetConfigs";
        public const string TargetPath = "TargetPath";
        public const string Files = "Files";
        /// <summary>
        /// The constant's name differs from its key, which is looked up as RemoteExecutionTimeout.
        /// </summary>
        public const string TIMEOUT_VAL = "RemoteExecutionTimeout";
        public const string RemoteExecutionItemID = "RemoteExecutionItemID";
        public const string RemoteExecutionItemName = "RemoteExecutionItemName";
        public const string INTELAMT_USER = "IntelAMTUser";
        public const string INTERAMT_PASSWORD = "IntelAMTPassword";
        public const string WIRELESS_MGMT_STATE = "AMTWirelessManagementState";
        public const string SCHEDULER_RUN_ONCE = "RunOnce";
        public const string SCHEDULER_RUN_ONCE_LATER = "RunOnceLater";
        public const string packageType = "packageType";
        public const string networkShareFile = "networkShareFile";
        public const string NetworkShareURL = "NetworkShareURL";
        public const string networkShareUserName = "networkShareUserName";
        public const string networkSharePassword = "networkSharePassword";
        public const string taskUserName = "taskUserName";
        public const string taskPassword = "taskPassword";

        /// <summary>The agent's download cache, a folder beside its bin folder.</summary>
        public const string AgentCacheDirectory = "cache";
    }
}
