using System;

namespace dradaria.agent.framework.exception
{
    /// <summary>A task failed for a reason its message gives.</summary>
    public class GenericException : Exception
    {
        public GenericException(string message) : base(message) { }
    }

    /// <summary>A task parameter has a value the task cannot use.</summary>
    public class InvalidParameterException : Exception
    {
        public InvalidParameterException(string message) : base(message) { }
    }

    /// <summary>A task parameter the task needs is absent.</summary>
    public class MissingParameterException : Exception
    {
        public MissingParameterException(string message) : base(message) { }
    }

    /// <summary>A program to be installed on a target did not start.</summary>
    public class InstallNotStartedException : Exception
    {
        public InstallNotStartedException(string message) : base(message) { }
    }

    /// <summary>The target refused the management (WMI) logon.</summary>
    public class WMIAccessDenyException : Exception
    {
        public WMIAccessDenyException(string message) : base(message) { }
    }

    /// <summary>The target's management (WMI) service cannot be reached.</summary>
    public class WMIUnreachableException : Exception
    {
        public WMIUnreachableException(string message) : base(message) { }
    }
}
