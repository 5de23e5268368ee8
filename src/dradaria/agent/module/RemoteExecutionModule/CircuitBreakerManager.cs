using System;
using System.Collections.Generic;
using System.Net;

using dradaria.agent.framework;
using dradaria.agent.framework.amt;
using dradaria.agent.framework.serverproxy;
using dradaria.agent.framework.util;

namespace dradaria.agent.module.RemoteExecutionModule
{
    /// <summary>
    /// Puts the system-defence policy on an Intel AMT device, or takes it off again, through the
    /// device's circuit-breaker service. The policy blocks all traffic of the device's wired
    /// interface except what its pass-through filters let through: the allowed address, this
    /// machine's probe addresses when asked, and ARP, without which no address can be reached.
    /// </summary>
    public class CircuitBreakerManager
    {
        /// <summary>
        /// Hardware interface the policy is enabled on: the wired interface.
        /// </summary>
        private const uint WiredHardwareID = 0;
        private const ushort EtherTypeARP = 0x0806;
        /// <summary>
        /// Which address of an IPv4 packet a filter matches: the source for incoming packets,
        /// the destination for outgoing ones.
        /// </summary>
        private const ushort MatchSourceAddress = 0;
        private const ushort MatchDestinationAddress = 1;

        private readonly CircuitBreaker.CircuitBreakerTaskParameters m_parameters;
        private readonly AgentLog m_logger;

        public CircuitBreakerManager(CircuitBreaker.CircuitBreakerTaskParameters parameters, AgentLog logger)
        {
            m_parameters = parameters;
            m_logger = logger;
        }

        public static CircuitBreakerService CreateService(string host, CircuitBreaker.CircuitBreakerServiceParameters parameters)
        {
            CircuitBreakerService service = new CircuitBreakerService(host + ":" + parameters.Port);
            service.Timeout = parameters.Timeout;
            service.Credentials = parameters.AMTCredentials;
            service.Proxy = ServerProxy.GetWebProxy();
            return service;
        }

        /// <summary>
        /// Any system-defence policy already on the device is taken off first, so Enable always
        /// leaves exactly one, built from this job's parameters. Returns false, with the refused
        /// step in the message, when the device refuses a call; a failed call throws.
        /// </summary>
        public bool Execute(CircuitBreakerService service, out string message)
        {
            string step;
            bool removed;
            int filterCount = 0;
            uint status = RemovePolicy(service, out step, out removed);
            if (status == 0 && m_parameters.Action == CircuitBreaker.CircuitBreakerActions.Enable)
            {
                status = AddPolicy(service, out step, out filterCount);
            }
            if (status != 0)
            {
                message = String.Format(NLocalMsg.Get_Exception_String("AG_ERR_CIRC_030", 3), step,
                    AMTConstants.ConvertStatusToString((AMTConstants.INTEL_PT_STATUS)status));
            }
            else if (m_parameters.Action == CircuitBreaker.CircuitBreakerActions.Enable)
            {
                message = String.Format(NLocalMsg.Get_Exception_String("AG_STA_CIRC_001", 0), CBTypes.PolicyName, filterCount);
            }
            else
            {
                message = String.Format(NLocalMsg.Get_Exception_String(removed ? "AG_STA_CIRC_002" : "AG_STA_CIRC_003", 0), CBTypes.PolicyName);
            }
            if (m_logger.IsDebugEnabled)
            {
                m_logger.DebugFormat("Circuit breaker {0} on {1}: {2}", m_parameters.Action, service.Url, message);
            }
            return status == 0;
        }

        /// <summary>
        /// Deletes every policy named CBTypes.PolicyName, after disabling it where it is enabled,
        /// and then its filters.
        /// </summary>
        private uint RemovePolicy(CircuitBreakerService service, out string step, out bool removed)
        {
            removed = false;
            step = "CbPolicyEnumerate";
            CircuitBreakerPolicyInfoType[] policies;
            uint status = service.CbPolicyEnumerate(out policies);
            if (status != 0 || policies == null)
            {
                return status;
            }
            foreach (CircuitBreakerPolicyInfoType info in policies)
            {
                if (info.Policy == null || info.Policy.PolicyName != CBTypes.PolicyName)
                {
                    continue;
                }
                step = "CbPolicyGetEnabled";
                CircuitBreakerHardwarePolicyType[] enabled;
                status = service.CbPolicyGetEnabled(out enabled);
                for (int i = 0; status == 0 && enabled != null && i < enabled.Length; i++)
                {
                    if (enabled[i].PolicyCreationHandle == info.PolicyCreationHandle)
                    {
                        step = "CbPolicyDisable";
                        status = service.CbPolicyDisable(enabled[i].HardwareID);
                    }
                }
                if (status == 0)
                {
                    step = "CbPolicyDelete";
                    status = service.CbPolicyDelete(info.PolicyCreationHandle);
                }
                if (status == 0)
                {
                    step = "CbFilterDelete";
                    status = DeleteFilters(service, info.Policy.FilterCreationHandles);
                }
                if (status != 0)
                {
                    return status;
                }
                removed = true;
            }
            return 0;
        }

        /// <summary>
        /// Creates the filters and the policy and enables it; what was created is deleted again
        /// when a later step is refused.
        /// </summary>
        private uint AddPolicy(CircuitBreakerService service, out string step, out int filterCount)
        {
            List<CircuitBreakerFilterType> filters = new List<CircuitBreakerFilterType>();
            if (m_parameters.AllowAddress)
            {
                AddAddressFilters(filters, m_parameters.AddressFilter, CBTypes.FilterAddressIn, CBTypes.FilterAddressOut);
            }
            if (m_parameters.AllowProbe)
            {
                AddAddressFilters(filters, m_parameters.ProbeAddress, CBTypes.FilterProbeIn, CBTypes.FilterProbeOut);
            }
            CircuitBreakerPacketETHType arp = new CircuitBreakerPacketETHType();
            arp.EthernetFrameType = EtherTypeARP;
            filters.Add(CreateFilter(CBTypes.FilterARPIn, CBTypes.DirectionIn, arp));
            filters.Add(CreateFilter(CBTypes.FilterARPOut, CBTypes.DirectionOut, arp));
            filterCount = filters.Count;

            uint status = 0;
            List<uint> handles = new List<uint>();
            step = "CbFilterCreate";
            foreach (CircuitBreakerFilterType filter in filters)
            {
                uint handle;
                step = "CbFilterCreate " + filter.FilterName;
                status = service.CbFilterCreate(filter, out handle);
                if (status != 0)
                {
                    DeleteFilters(service, handles.ToArray());
                    return status;
                }
                handles.Add(handle);
            }

            CircuitBreakerPolicyType policy = new CircuitBreakerPolicyType();
            policy.PolicyName = CBTypes.PolicyName;
            policy.PolicyPrecedence = m_parameters.PolicyPrecedence;
            policy.FilterCreationHandles = handles.ToArray();
            policy.DefaultTXFilter = new CircuitBreakerDefaultFilterType();
            policy.DefaultTXFilter.BlockAll = true;
            policy.DefaultRXFilter = new CircuitBreakerDefaultFilterType();
            policy.DefaultRXFilter.BlockAll = true;
            uint policyHandle;
            step = "CbPolicyCreate";
            status = service.CbPolicyCreate(policy, out policyHandle);
            if (status == 0)
            {
                CircuitBreakerApplicablePolicyType applicable = new CircuitBreakerApplicablePolicyType();
                applicable.PolicyCreationHandle = policyHandle;
                applicable.HardwareID = new uint[] { WiredHardwareID };
                step = "CbPolicyEnable";
                status = service.CbPolicyEnable(new CircuitBreakerApplicablePolicyType[] { applicable });
                if (status != 0)
                {
                    service.CbPolicyDelete(policyHandle);
                }
            }
            if (status != 0)
            {
                DeleteFilters(service, handles.ToArray());
            }
            return status;
        }

        /// <summary>
        /// One pass-through filter per address and direction, matching that single host.
        /// </summary>
        private static void AddAddressFilters(List<CircuitBreakerFilterType> filters, IPAddress[] addresses, string inName, string outName)
        {
            foreach (IPAddress address in addresses)
            {
                filters.Add(CreateFilter(inName, CBTypes.DirectionIn, CreateIPPacket(address, MatchSourceAddress)));
                filters.Add(CreateFilter(outName, CBTypes.DirectionOut, CreateIPPacket(address, MatchDestinationAddress)));
            }
        }

        private static CircuitBreakerPacketIPType CreateIPPacket(IPAddress address, ushort match)
        {
            CircuitBreakerPacketIPType packet = new CircuitBreakerPacketIPType();
            packet.IPAddressDirection = match;
            packet.Address = address.ToString();
            packet.AddressMask = CBTypes.Netmask;
            return packet;
        }

        private static CircuitBreakerFilterType CreateFilter(string name, ushort direction, object packet)
        {
            CircuitBreakerFilterType filter = new CircuitBreakerFilterType();
            filter.FilterName = name;
            filter.FilterDirection = direction;
            filter.FilterProfile = CBTypes.PassThru;
            filter.FilterPacket = new CircuitBreakerPacketType();
            filter.FilterPacket.Item = packet;
            return filter;
        }

        /// <summary>
        /// Deletes the filters in order; returns the first refusal, or 0.
        /// </summary>
        private static uint DeleteFilters(CircuitBreakerService service, uint[] handles)
        {
            uint first = 0;
            for (int i = 0; handles != null && i < handles.Length; i++)
            {
                uint status = service.CbFilterDelete(handles[i]);
                if (first == 0)
                {
                    first = status;
                }
            }
            return first;
        }
    }
}
