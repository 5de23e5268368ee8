using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

[Serializable]
[DebuggerStepThrough]
[XmlType(Namespace = "http://schemas.intel.com/platform/client/GeneralInfo/2004/01")]
[GeneratedCode("wsdl", "2.0.50727.42")]
[DesignerCategory("code")]
public class FirmwareVersionType
{
    private string descriptionField;
    private string versionField;

    public string Description
    {
        get { return descriptionField; }
        set { descriptionField = value; }
    }

    public string Version
    {
        get { return versionField; }
        set { versionField = value; }
    }
}

[Serializable]
[GeneratedCode("wsdl", "2.0.50727.42")]
[DesignerCategory("code")]
[XmlType(Namespace = "http://schemas.intel.com/platform/client/GeneralInfo/2004/01")]
[DebuggerStepThrough]
public class IderSessionLogEntryType
{
    private uint consoleAddressField;
    private ushort portField;
    private uint timeStampField;

    public uint ConsoleAddress
    {
        get { return consoleAddressField; }
        set { consoleAddressField = value; }
    }

    public ushort Port
    {
        get { return portField; }
        set { portField = value; }
    }

    public uint TimeStamp
    {
        get { return timeStampField; }
        set { timeStampField = value; }
    }
}

[GeneratedCode("wsdl", "2.0.50727.42")]
[DebuggerStepThrough]
[DesignerCategory("code")]
public class GetCoreVersionCompletedEventArgs : AsyncCompletedEventArgs
{
    private object[] results;

    internal GetCoreVersionCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(exception, cancelled, userState)
    {
        this.results = results;
    }

    public uint Result
    {
        get { RaiseExceptionIfNecessary(); return (uint)results[0]; }
    }

    public string Version
    {
        get { RaiseExceptionIfNecessary(); return (string)results[1]; }
    }
}

[GeneratedCode("wsdl", "2.0.50727.42")]
[DebuggerStepThrough]
[DesignerCategory("code")]
public class GetCodeVersionsCompletedEventArgs : AsyncCompletedEventArgs
{
    private object[] results;

    internal GetCodeVersionsCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(exception, cancelled, userState)
    {
        this.results = results;
    }

    public uint Result
    {
        get { RaiseExceptionIfNecessary(); return (uint)results[0]; }
    }

    public string BiosVersion
    {
        get { RaiseExceptionIfNecessary(); return (string)results[1]; }
    }

    public FirmwareVersionType[] Versions
    {
        get { RaiseExceptionIfNecessary(); return (FirmwareVersionType[])results[2]; }
    }
}

[GeneratedCode("wsdl", "2.0.50727.42")]
[DesignerCategory("code")]
[DebuggerStepThrough]
public class GetProvisioningModeCompletedEventArgs : AsyncCompletedEventArgs
{
    private object[] results;

    internal GetProvisioningModeCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(exception, cancelled, userState)
    {
        this.results = results;
    }

    public uint Result
    {
        get { RaiseExceptionIfNecessary(); return (uint)results[0]; }
    }

    public uint ProvisioningMode
    {
        get { RaiseExceptionIfNecessary(); return (uint)results[1]; }
    }
}

[DesignerCategory("code")]
[GeneratedCode("wsdl", "2.0.50727.42")]
[DebuggerStepThrough]
public class GetProvisioningStateCompletedEventArgs : AsyncCompletedEventArgs
{
    private object[] results;

    internal GetProvisioningStateCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(exception, cancelled, userState)
    {
        this.results = results;
    }

    public uint Result
    {
        get { RaiseExceptionIfNecessary(); return (uint)results[0]; }
    }

    public ProvisioningStateType ProvisioningState
    {
        get { RaiseExceptionIfNecessary(); return (ProvisioningStateType)results[1]; }
    }
}

[GeneratedCode("wsdl", "2.0.50727.42")]
[DebuggerStepThrough]
[DesignerCategory("code")]
public class GetVlanParametersCompletedEventArgs : AsyncCompletedEventArgs
{
    private object[] results;

    internal GetVlanParametersCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(exception, cancelled, userState)
    {
        this.results = results;
    }

    public uint Result
    {
        get { RaiseExceptionIfNecessary(); return (uint)results[0]; }
    }

    public bool VlanMode
    {
        get { RaiseExceptionIfNecessary(); return (bool)results[1]; }
    }

    public ushort VlanTag
    {
        get { RaiseExceptionIfNecessary(); return (ushort)results[2]; }
    }
}

[DebuggerStepThrough]
[GeneratedCode("wsdl", "2.0.50727.42")]
[DesignerCategory("code")]
public class GetHostNameCompletedEventArgs : AsyncCompletedEventArgs
{
    private object[] results;

    internal GetHostNameCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(exception, cancelled, userState)
    {
        this.results = results;
    }

    public uint Result
    {
        get { RaiseExceptionIfNecessary(); return (uint)results[0]; }
    }

    public string HostName
    {
        get { RaiseExceptionIfNecessary(); return (string)results[1]; }
    }
}

[GeneratedCode("wsdl", "2.0.50727.42")]
[DesignerCategory("code")]
[DebuggerStepThrough]
public class GetConfigServerInfoCompletedEventArgs : AsyncCompletedEventArgs
{
    private object[] results;

    internal GetConfigServerInfoCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(exception, cancelled, userState)
    {
        this.results = results;
    }

    public uint Result
    {
        get { RaiseExceptionIfNecessary(); return (uint)results[0]; }
    }

    public uint Ip
    {
        get { RaiseExceptionIfNecessary(); return (uint)results[1]; }
    }

    public ushort Port
    {
        get { RaiseExceptionIfNecessary(); return (ushort)results[2]; }
    }
}

[DesignerCategory("code")]
[GeneratedCode("wsdl", "2.0.50727.42")]
[DebuggerStepThrough]
public class GetAdminAclEntryStatusCompletedEventArgs : AsyncCompletedEventArgs
{
    private object[] results;

    internal GetAdminAclEntryStatusCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(exception, cancelled, userState)
    {
        this.results = results;
    }

    public uint Result
    {
        get { RaiseExceptionIfNecessary(); return (uint)results[0]; }
    }

    public bool IsDefault
    {
        get { RaiseExceptionIfNecessary(); return (bool)results[1]; }
    }
}

[DesignerCategory("code")]
[DebuggerStepThrough]
[GeneratedCode("wsdl", "2.0.50727.42")]
public class GetAdminNetAclEntryStatusCompletedEventArgs : AsyncCompletedEventArgs
{
    private object[] results;

    internal GetAdminNetAclEntryStatusCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(exception, cancelled, userState)
    {
        this.results = results;
    }

    public uint Result
    {
        get { RaiseExceptionIfNecessary(); return (uint)results[0]; }
    }

    public bool IsDefault
    {
        get { RaiseExceptionIfNecessary(); return (bool)results[1]; }
    }
}

[DesignerCategory("code")]
[GeneratedCode("wsdl", "2.0.50727.42")]
[DebuggerStepThrough]
public class GetPasswordModelCompletedEventArgs : AsyncCompletedEventArgs
{
    private object[] results;

    internal GetPasswordModelCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(exception, cancelled, userState)
    {
        this.results = results;
    }

    public uint Result
    {
        get { RaiseExceptionIfNecessary(); return (uint)results[0]; }
    }

    public PasswordModelType PasswordModel
    {
        get { RaiseExceptionIfNecessary(); return (PasswordModelType)results[1]; }
    }
}

[GeneratedCode("wsdl", "2.0.50727.42")]
[DebuggerStepThrough]
[DesignerCategory("code")]
public class GetEnabledInterfacesCompletedEventArgs : AsyncCompletedEventArgs
{
    private object[] results;

    internal GetEnabledInterfacesCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(exception, cancelled, userState)
    {
        this.results = results;
    }

    public uint Result
    {
        get { RaiseExceptionIfNecessary(); return (uint)results[0]; }
    }

    public EnabledInterfacesType[] EnabledInterfaces
    {
        get { RaiseExceptionIfNecessary(); return (EnabledInterfacesType[])results[1]; }
    }
}

[DebuggerStepThrough]
[GeneratedCode("wsdl", "2.0.50727.42")]
[DesignerCategory("code")]
public class GetNetworkStateCompletedEventArgs : AsyncCompletedEventArgs
{
    private object[] results;

    internal GetNetworkStateCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(exception, cancelled, userState)
    {
        this.results = results;
    }

    public uint Result
    {
        get { RaiseExceptionIfNecessary(); return (uint)results[0]; }
    }

    public bool IsEnabled
    {
        get { RaiseExceptionIfNecessary(); return (bool)results[1]; }
    }
}

[DesignerCategory("code")]
[DebuggerStepThrough]
[GeneratedCode("wsdl", "2.0.50727.42")]
public class GetSecurityParametersCompletedEventArgs : AsyncCompletedEventArgs
{
    private object[] results;

    internal GetSecurityParametersCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(exception, cancelled, userState)
    {
        this.results = results;
    }

    public uint Result
    {
        get { RaiseExceptionIfNecessary(); return (uint)results[0]; }
    }

    public bool EnterpriseMode
    {
        get { RaiseExceptionIfNecessary(); return (bool)results[1]; }
    }

    public bool TlsEnabled
    {
        get { RaiseExceptionIfNecessary(); return (bool)results[2]; }
    }

    public bool HwCryptoEnabled
    {
        get { RaiseExceptionIfNecessary(); return (bool)results[3]; }
    }

    public ProvisioningStateType ProvisioningState
    {
        get { RaiseExceptionIfNecessary(); return (ProvisioningStateType)results[4]; }
    }

    public bool NetworkInterfaceEnabled
    {
        get { RaiseExceptionIfNecessary(); return (bool)results[5]; }
    }

    public bool SOLEnabled
    {
        get { RaiseExceptionIfNecessary(); return (bool)results[6]; }
    }

    public bool IDEREnabled
    {
        get { RaiseExceptionIfNecessary(); return (bool)results[7]; }
    }

    public bool FWUpdateEnabled
    {
        get { RaiseExceptionIfNecessary(); return (bool)results[8]; }
    }

    public bool LinkIsUp
    {
        get { RaiseExceptionIfNecessary(); return (bool)results[9]; }
    }
}

[DesignerCategory("code")]
[DebuggerStepThrough]
[GeneratedCode("wsdl", "2.0.50727.42")]
public class GetIderSessionLogCompletedEventArgs : AsyncCompletedEventArgs
{
    private object[] results;

    internal GetIderSessionLogCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(exception, cancelled, userState)
    {
        this.results = results;
    }

    public uint Result
    {
        get { RaiseExceptionIfNecessary(); return (uint)results[0]; }
    }

    public IderSessionLogEntryType[] LogData
    {
        get { RaiseExceptionIfNecessary(); return (IderSessionLogEntryType[])results[1]; }
    }
}
