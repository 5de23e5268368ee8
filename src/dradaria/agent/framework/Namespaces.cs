// Framework names the module's files import or alias but do not use.
namespace dradaria.agent.framework
{
    /// <summary>
    /// These empty static classes give the names a type to resolve to. They have no members, so any
    /// call on them will not compile until members are added here.
    /// </summary>
    public static class AgentOperation { }

    public static class AgentPackID { }

    public static class ProtocolDatabase { }
}

namespace dradaria.agent.framework.Timers { }
namespace dradaria.agent.framework.cache { }
namespace dradaria.agent.framework.configuration { }
namespace dradaria.agent.framework.customWmi { }
namespace dradaria.agent.framework.execution { }
namespace dradaria.agent.framework.framework { }
namespace dradaria.agent.framework.logger { }
namespace dradaria.agent.framework.rpc.udt { }
namespace dradaria.agent.framework.tunnel { }
namespace dradaria.agent.framework.win32_util { }
namespace dradaria.agent.module.proxy.rpc { }
namespace dradaria.agent.share { }

namespace dradaria.agent.framework.serverproxy
{
    /// <summary>
    /// Declared inside serverproxy so that code importing that namespace finds the name there.
    /// </summary>
    public static class SshKey { }
}

namespace dradaria.agent.framework.exception
{
    public static class ExceptionHandler { }
}
