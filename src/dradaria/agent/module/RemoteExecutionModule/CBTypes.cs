/*
 * Holds shared constants as static readonly fields: a policy name, six filter names in In/Out
 * pairs, a host netmask, three ushort codes and ten PARAM_ key names. Because they are static
 * readonly rather than const, callers read the values at run time from this assembly.
 */
namespace dradaria.agent.module.RemoteExecutionModule
{
    public class CBTypes
    {
        public static readonly string PolicyName = "SDF";
        public static readonly string FilterProbeIn = "Probe_In";
        public static readonly string FilterProbeOut = "Probe_Out";
        public static readonly string FilterAddressIn = "Address_In";
        public static readonly string FilterAddressOut = "Address_Out";
        public static readonly string FilterARPIn = "ARP_In";
        public static readonly string FilterARPOut = "ARP_Out";
        /// <summary>
        /// A mask of all ones, which in IPv4 matches exactly one address.
        /// </summary>
        public static readonly string Netmask = "255.255.255.255";
        public static readonly ushort PassThru = 3;
        public static readonly ushort DirectionIn = 1;
        public static readonly ushort DirectionOut = 0;
        public static readonly string PARAM_ALLOW_PROBE = "AllowProbeAddress";
        /// <summary>
        /// The same string as the TargetIPs key that RemoteExecution reads from the task Hashtable.
        /// </summary>
        public static readonly string PARAM_HOSTS = "TargetIPs";
        public static readonly string PARAM_PORT = "AMTPort";
        public static readonly string PARAM_TIMEOUT = "RemoteExecutionTimeout1";
        public static readonly string PARAM_HW_INTERFACE = "HardwareInterface";
        public static readonly string PARAM_POLICY_PRECEDENCE = "PolicyPrecedence";
        public static readonly string PARAM_ACTION = "Action";
        public static readonly string PARAM_ACTION_ENABLE = "Enable";
        public static readonly string PARAM_ACTION_DISABLE = "Disable";
        public static readonly string PARAM_ADDRESS_FILTERS = "AllowAddress";
    }
}
