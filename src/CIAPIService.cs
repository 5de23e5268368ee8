using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Web.Services;
using System.ComponentModel;
using System.Web.Services.Protocols;
using System.Xml.Serialization;


    /// <remarks/>
    [System.SerializableAttribute()]
    [GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.intel.com/platform/client/NetworkAdministration/2004/01")]
    public class StaticIPv4ParametersType {
        
        private uint localAddressField;
        
        private uint subnetMaskField;
        
        private uint defaultGatewayAddressField;
        
        private uint primaryDnsAddressField;
        
        private uint secondaryDnsAddressField;
        
        private string domainNameField;
        
        /// <remarks/>
        public uint LocalAddress {
            get {
                return this.localAddressField;
            }
            set {
                this.localAddressField = value;
            }
        }
        
        /// <remarks/>
        public uint SubnetMask {
            get {
                return this.subnetMaskField;
            }
            set {
                this.subnetMaskField = value;
            }
        }
        
        /// <remarks/>
        public uint DefaultGatewayAddress {
            get {
                return this.defaultGatewayAddressField;
            }
            set {
                this.defaultGatewayAddressField = value;
            }
        }
        
        /// <remarks/>
        public uint PrimaryDnsAddress {
            get {
                return this.primaryDnsAddressField;
            }
            set {
                this.primaryDnsAddressField = value;
            }
        }
        
        /// <remarks/>
        public uint SecondaryDnsAddress {
            get {
                return this.secondaryDnsAddressField;
            }
            set {
                this.secondaryDnsAddressField = value;
            }
        }
        
        /// <remarks/>
        public string DomainName {
            get {
                return this.domainNameField;
            }
            set {
                this.domainNameField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.intel.com/platform/client/XProfiles/2006/01")]
    public class XProfileEAPFAST_GTCType {
        
        private string roamingIdentityField;
        
        private ServerIdentityType serverIdentityField;
        
        private UserCredentialsType userCredentialsField;
        
        private ManualPACType protectedAccessCredentialsField;
        
        private uint clientCertificateField;
        
        private bool clientCertificateFieldSpecified;
        
        /// <remarks/>
        public string RoamingIdentity {
            get {
                return this.roamingIdentityField;
            }
            set {
                this.roamingIdentityField = value;
            }
        }
        
        /// <remarks/>
        public ServerIdentityType ServerIdentity {
            get {
                return this.serverIdentityField;
            }
            set {
                this.serverIdentityField = value;
            }
        }
        
        /// <remarks/>
        public UserCredentialsType UserCredentials {
            get {
                return this.userCredentialsField;
            }
            set {
                this.userCredentialsField = value;
            }
        }
        
        /// <remarks/>
        public ManualPACType ProtectedAccessCredentials {
            get {
                return this.protectedAccessCredentialsField;
            }
            set {
                this.protectedAccessCredentialsField = value;
            }
        }
        
        /// <remarks/>
        public uint ClientCertificate {
            get {
                return this.clientCertificateField;
            }
            set {
                this.clientCertificateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ClientCertificateSpecified {
            get {
                return this.clientCertificateFieldSpecified;
            }
            set {
                this.clientCertificateFieldSpecified = value;
            }
        }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.intel.com/platform/client/XProfiles/2006/01")]
    public class ServerIdentityType {
        
        private uint certificateIssuerField;
        
        private bool certificateIssuerFieldSpecified;
        
        private CertificateNameType serverNameOptionsField;
        
        /// <remarks/>
        public uint CertificateIssuer {
            get {
                return this.certificateIssuerField;
            }
            set {
                this.certificateIssuerField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CertificateIssuerSpecified {
            get {
                return this.certificateIssuerFieldSpecified;
            }
            set {
                this.certificateIssuerFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public CertificateNameType ServerNameOptions {
            get {
                return this.serverNameOptionsField;
            }
            set {
                this.serverNameOptionsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.intel.com/platform/client/XProfiles/2006/01")]
    public class CertificateNameType {
        
        private string serverOrCertNameField;
        
        private CertNameOptionsType optionsField;
        
        /// <remarks/>
        public string ServerOrCertName {
            get {
                return this.serverOrCertNameField;
            }
            set {
                this.serverOrCertNameField = value;
            }
        }
        
        /// <remarks/>
        public CertNameOptionsType Options {
            get {
                return this.optionsField;
            }
            set {
                this.optionsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.intel.com/platform/client/XProfiles/2006/01")]
    public class UserCredentialsType {
        
        private string usernameField;
        
        private string passwordField;
        
        private string domainField;
        
        /// <remarks/>
        public string Username {
            get {
                return this.usernameField;
            }
            set {
                this.usernameField = value;
            }
        }
        
        /// <remarks/>
        public string Password {
            get {
                return this.passwordField;
            }
            set {
                this.passwordField = value;
            }
        }
        
        /// <remarks/>
        public string Domain {
            get {
                return this.domainField;
            }
            set {
                this.domainField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.intel.com/platform/client/XProfiles/2006/01")]
    public class ManualPACType {
        
        private byte[] pACDataField;
        
        private string passwordField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] PACData {
            get {
                return this.pACDataField;
            }
            set {
                this.pACDataField = value;
            }
        }
        
        /// <remarks/>
        public string Password {
            get {
                return this.passwordField;
            }
            set {
                this.passwordField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.intel.com/platform/client/XProfiles/2006/01")]
    public class XProfileEAPFAST_MSCHAPv2Type {
        
        private string roamingIdentityField;
        
        private ServerIdentityType serverIdentityField;
        
        private UserCredentialsType userCredentialsField;
        
        private ManualPACType protectedAccessCredentialsField;
        
        private uint clientCertificateField;
        
        private bool clientCertificateFieldSpecified;
        
        /// <remarks/>
        public string RoamingIdentity {
            get {
                return this.roamingIdentityField;
            }
            set {
                this.roamingIdentityField = value;
            }
        }
        
        /// <remarks/>
        public ServerIdentityType ServerIdentity {
            get {
                return this.serverIdentityField;
            }
            set {
                this.serverIdentityField = value;
            }
        }
        
        /// <remarks/>
        public UserCredentialsType UserCredentials {
            get {
                return this.userCredentialsField;
            }
            set {
                this.userCredentialsField = value;
            }
        }
        
        /// <remarks/>
        public ManualPACType ProtectedAccessCredentials {
            get {
                return this.protectedAccessCredentialsField;
            }
            set {
                this.protectedAccessCredentialsField = value;
            }
        }
        
        /// <remarks/>
        public uint ClientCertificate {
            get {
                return this.clientCertificateField;
            }
            set {
                this.clientCertificateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ClientCertificateSpecified {
            get {
                return this.clientCertificateFieldSpecified;
            }
            set {
                this.clientCertificateFieldSpecified = value;
            }
        }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.intel.com/platform/client/XProfiles/2006/01")]
    public class XProfileEAP_GTCType {
        
        private UserCredentialsType userCredentialsField;
        
        /// <remarks/>
        public UserCredentialsType UserCredentials {
            get {
                return this.userCredentialsField;
            }
            set {
                this.userCredentialsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.intel.com/platform/client/XProfiles/2006/01")]
    public class XProfilePEAP_MSCHAPv2Type {
        
        private string roamingIdentityField;
        
        private ServerIdentityType serverIdentityField;
        
        private UserCredentialsType userCredentialsField;
        
        private uint clientCertificateField;
        
        private bool clientCertificateFieldSpecified;
        
        /// <remarks/>
        public string RoamingIdentity {
            get {
                return this.roamingIdentityField;
            }
            set {
                this.roamingIdentityField = value;
            }
        }
        
        /// <remarks/>
        public ServerIdentityType ServerIdentity {
            get {
                return this.serverIdentityField;
            }
            set {
                this.serverIdentityField = value;
            }
        }
        
        /// <remarks/>
        public UserCredentialsType UserCredentials {
            get {
                return this.userCredentialsField;
            }
            set {
                this.userCredentialsField = value;
            }
        }
        
        /// <remarks/>
        public uint ClientCertificate {
            get {
                return this.clientCertificateField;
            }
            set {
                this.clientCertificateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ClientCertificateSpecified {
            get {
                return this.clientCertificateFieldSpecified;
            }
            set {
                this.clientCertificateFieldSpecified = value;
            }
        }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.intel.com/platform/client/XProfiles/2006/01")]
    public class XProfileTTLS_MSCHAPv2Type {
        
        private string roamingIdentityField;
        
        private ServerIdentityType serverIdentityField;
        
        private UserCredentialsType userCredentialsField;
        
        private uint clientCertificateField;
        
        private bool clientCertificateFieldSpecified;
        
        /// <remarks/>
        public string RoamingIdentity {
            get {
                return this.roamingIdentityField;
            }
            set {
                this.roamingIdentityField = value;
            }
        }
        
        /// <remarks/>
        public ServerIdentityType ServerIdentity {
            get {
                return this.serverIdentityField;
            }
            set {
                this.serverIdentityField = value;
            }
        }
        
        /// <remarks/>
        public UserCredentialsType UserCredentials {
            get {
                return this.userCredentialsField;
            }
            set {
                this.userCredentialsField = value;
            }
        }
        
        /// <remarks/>
        public uint ClientCertificate {
            get {
                return this.clientCertificateField;
            }
            set {
                this.clientCertificateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ClientCertificateSpecified {
            get {
                return this.clientCertificateFieldSpecified;
            }
            set {
                this.clientCertificateFieldSpecified = value;
            }
        }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.intel.com/platform/client/XProfiles/2006/01")]
    public class XProfileTLSType {
        
        private string usernameField;
        
        private ServerIdentityType serverIdentityField;
        
        private uint clientCertificateField;
        
        /// <remarks/>
        public string Username {
            get {
                return this.usernameField;
            }
            set {
                this.usernameField = value;
            }
        }
        
        /// <remarks/>
        public ServerIdentityType ServerIdentity {
            get {
                return this.serverIdentityField;
            }
            set {
                this.serverIdentityField = value;
            }
        }
        
        /// <remarks/>
        public uint ClientCertificate {
            get {
                return this.clientCertificateField;
            }
            set {
                this.clientCertificateField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.intel.com/platform/client/XProfiles/2006/01")]
    public class XProfileType {
        
        private object itemField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PEAP_MSCHAPv2", typeof(XProfilePEAP_MSCHAPv2Type))]
        [System.Xml.Serialization.XmlElementAttribute("TLS", typeof(XProfileTLSType))]
        [System.Xml.Serialization.XmlElementAttribute("EAPFAST_GTC", typeof(XProfileEAPFAST_GTCType))]
        [System.Xml.Serialization.XmlElementAttribute("EAP_GTC", typeof(XProfileEAP_GTCType))]
        [System.Xml.Serialization.XmlElementAttribute("TTLS_MSCHAPv2", typeof(XProfileTTLS_MSCHAPv2Type))]
        [System.Xml.Serialization.XmlElementAttribute("EAPFAST_MSCHAPv2", typeof(XProfileEAPFAST_MSCHAPv2Type))]
        public object Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.intel.com/platform/client/NetworkAdministration/2004/01")]
    public class InterfaceDescriptorSetType {
        
        private InterfaceModeType interfaceModeField;
        
        private byte linkPolicyField;
        
        private IPv4ParametersType iPv4ParametersField;
        
        /// <remarks/>
        public InterfaceModeType InterfaceMode {
            get {
                return this.interfaceModeField;
            }
            set {
                this.interfaceModeField = value;
            }
        }
        
        /// <remarks/>
        public byte LinkPolicy {
            get {
                return this.linkPolicyField;
            }
            set {
                this.linkPolicyField = value;
            }
        }
        
        /// <remarks/>
        public IPv4ParametersType IPv4Parameters {
            get {
                return this.iPv4ParametersField;
            }
            set {
                this.iPv4ParametersField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.intel.com/platform/client/NetworkAdministration/2004/01")]
    public class IPv4ParametersType {
        
        private uint localAddressField;
        
        private uint subnetMaskField;
        
        private uint defaultGatewayAddressField;
        
        private uint primaryDnsAddressField;
        
        private uint secondaryDnsAddressField;
        
        /// <remarks/>
        public uint LocalAddress {
            get {
                return this.localAddressField;
            }
            set {
                this.localAddressField = value;
            }
        }
        
        /// <remarks/>
        public uint SubnetMask {
            get {
                return this.subnetMaskField;
            }
            set {
                this.subnetMaskField = value;
            }
        }
        
        /// <remarks/>
        public uint DefaultGatewayAddress {
            get {
                return this.defaultGatewayAddressField;
            }
            set {
                this.defaultGatewayAddressField = value;
            }
        }
        
        /// <remarks/>
        public uint PrimaryDnsAddress {
            get {
                return this.primaryDnsAddressField;
            }
            set {
                this.primaryDnsAddressField = value;
            }
        }
        
        /// <remarks/>
        public uint SecondaryDnsAddress {
            get {
                return this.secondaryDnsAddressField;
            }
            set {
                this.secondaryDnsAddressField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.intel.com/platform/client/NetworkAdministration/2004/01")]
    public class InterfaceDescriptorGetType {
        
        private string hardwareAddressDescriptionField;
        
        private string mACAddressField;
        
        private InterfaceModeType interfaceModeField;
        
        private byte linkPolicyField;
        
        private bool dhcpEnabledField;
        
        private IPv4ParametersType iPv4ParametersField;
        
        /// <remarks/>
        public string HardwareAddressDescription {
            get {
                return this.hardwareAddressDescriptionField;
            }
            set {
                this.hardwareAddressDescriptionField = value;
            }
        }
        
        /// <remarks/>
        public string MACAddress {
            get {
                return this.mACAddressField;
            }
            set {
                this.mACAddressField = value;
            }
        }
        
        /// <remarks/>
        public InterfaceModeType InterfaceMode {
            get {
                return this.interfaceModeField;
            }
            set {
                this.interfaceModeField = value;
            }
        }
        
        /// <remarks/>
        public byte LinkPolicy {
            get {
                return this.linkPolicyField;
            }
            set {
                this.linkPolicyField = value;
            }
        }
        
        /// <remarks/>
        public bool DhcpEnabled {
            get {
                return this.dhcpEnabledField;
            }
            set {
                this.dhcpEnabledField = value;
            }
        }
        
        /// <remarks/>
        public IPv4ParametersType IPv4Parameters {
            get {
                return this.iPv4ParametersField;
            }
            set {
                this.iPv4ParametersField = value;
            }
        }
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [DesignerCategoryAttribute("code")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class SetHostNameCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        
        private object[] results;
        
        internal SetHostNameCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public uint Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((uint)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    public class SetDomainNameCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal SetDomainNameCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public uint Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((uint)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    public class GetDomainNameCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        
        private object[] results;
        
        internal GetDomainNameCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public uint Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((uint)(this.results[0]));
            }
        }
        
        /// <remarks/>
        public string DomainName {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[1]));
            }
        }
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    public class SetTcpIpParametersCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        
        private object[] results;
        
        internal SetTcpIpParametersCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public uint Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((uint)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    public class GetTcpIpParametersCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        
        private object[] results;
        
        internal GetTcpIpParametersCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public uint Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((uint)(this.results[0]));
            }
        }
        
        /// <remarks/>
        public uint DhcpMode {
            get {
                this.RaiseExceptionIfNecessary();
                return ((uint)(this.results[1]));
            }
        }
        
        /// <remarks/>
        public StaticIPv4ParametersType StaticIPv4Parameters {
            get {
                this.RaiseExceptionIfNecessary();
                return ((StaticIPv4ParametersType)(this.results[2]));
            }
        }
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    public class SetVlanParametersCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        
        private object[] results;
        
        internal SetVlanParametersCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public uint Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((uint)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    public class SetPingResponseCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        
        private object[] results;
        
        internal SetPingResponseCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public uint Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((uint)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    public class GetPingResponseCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        
        private object[] results;
        
        internal GetPingResponseCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public uint Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((uint)(this.results[0]));
            }
        }
        
        /// <remarks/>
        public bool enabled {
            get {
                this.RaiseExceptionIfNecessary();
                return ((bool)(this.results[1]));
            }
        }
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    public class EnumerateInterfacesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        
        private object[] results;
        
        internal EnumerateInterfacesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public uint Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((uint)(this.results[0]));
            }
        }
        
        /// <remarks/>
        public uint[] InterfaceHandles {
            get {
                this.RaiseExceptionIfNecessary();
                return ((uint[])(this.results[1]));
            }
        }
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    public class GetInterfaceSettingsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        
        private object[] results;
        
        internal GetInterfaceSettingsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public uint Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((uint)(this.results[0]));
            }
        }
        
        /// <remarks/>
        public InterfaceDescriptorGetType InterfaceDescriptor {
            get {
                this.RaiseExceptionIfNecessary();
                return ((InterfaceDescriptorGetType)(this.results[1]));
            }
        }
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    public class SetInterfaceSettingsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        
        private object[] results;

        internal SetInterfaceSettingsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public uint Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((uint)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    public class Get8021XWiredProfileCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        
        private object[] results;

        internal Get8021XWiredProfileCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public uint Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((uint)(this.results[0]));
            }
        }
        
        /// <remarks/>
        public XProfileType XProfile {
            get {
                this.RaiseExceptionIfNecessary();
                return ((XProfileType)(this.results[1]));
            }
        }
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    public class Set8021XWiredProfileCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        
        private object[] results;

        internal Set8021XWiredProfileCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public uint Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((uint)(this.results[0]));
            }
        }
    }
