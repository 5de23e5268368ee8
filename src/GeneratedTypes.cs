using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

[Serializable]
[XmlType(Namespace = "http://schemas.intel.com/platform/client/SecurityAdministration/2004/01")]
[GeneratedCode("wsdl", "2.0.50727.42")]
public enum AccessPermissionType
{
    LocalAccessPermission,
    NetworkAccessPermission,
    AnyAccessPermission,
}

[GeneratedCode("wsdl", "2.0.50727.42")]
public delegate void AddCertificateHashEntryCompletedEventHandler(object sender, AddCertificateHashEntryCompletedEventArgs e);

[GeneratedCode("wsdl", "2.0.50727.42")]
public delegate void AddEventFilterCompletedEventHandler(object sender, AddEventFilterCompletedEventArgs e);

[GeneratedCode("wsdl", "2.0.50727.42")]
public delegate void AddStorageEaclEntryCompletedEventHandler(object sender, AddStorageEaclEntryCompletedEventArgs e);

[GeneratedCode("wsdl", "2.0.50727.42")]
public delegate void AddStorageFpaclEntryCompletedEventHandler(object sender, AddStorageFpaclEntryCompletedEventArgs e);

[GeneratedCode("wsdl", "2.0.50727.42")]
public delegate void AddTrustedRootCertificateCompletedEventHandler(object sender, AddTrustedRootCertificateCompletedEventArgs e);

[GeneratedCode("wsdl", "2.0.50727.42")]
public delegate void AddUserAclEntryCompletedEventHandler(object sender, AddUserAclEntryCompletedEventArgs e);

[GeneratedCode("wsdl", "2.0.50727.42")]
public delegate void AddUserAclEntryExCompletedEventHandler(object sender, AddUserAclEntryExCompletedEventArgs e);

[GeneratedCode("wsdl", "2.0.50727.42")]
public delegate void AddWirelessProfileCompletedEventHandler(object sender, AddWirelessProfileCompletedEventArgs e);

[GeneratedCode("wsdl", "2.0.50727.42")]
public delegate void AdminGetApplicationAttributesCompletedEventHandler(object sender, AdminGetApplicationAttributesCompletedEventArgs e);

[GeneratedCode("wsdl", "2.0.50727.42")]
public delegate void AdminGetRegisteredApplicationsCompletedEventHandler(object sender, AdminGetRegisteredApplicationsCompletedEventArgs e);

[GeneratedCode("wsdl", "2.0.50727.42")]
public delegate void AdminRemoveApplicationCompletedEventHandler(object sender, AdminRemoveApplicationCompletedEventArgs e);

[Serializable]
[GeneratedCode("wsdl", "2.0.50727.42")]
[XmlType(Namespace = "http://schemas.intel.com/platform/client/EventManager/2004/01")]
public enum AlertAuthOptionsType
{
    Kerberos,
    Digest,
    Basic,
}

[GeneratedCode("wsdl", "2.0.50727.42")]
public delegate void CancelAlertSubscriptionCompletedEventHandler(object sender, CancelAlertSubscriptionCompletedEventArgs e);

[GeneratedCode("wsdl", "2.0.50727.42")]
public delegate void CbFilterCreateCompletedEventHandler(object sender, CbFilterCreateCompletedEventArgs e);

[GeneratedCode("wsdl", "2.0.50727.42")]
public delegate void CbFilterDeleteCompletedEventHandler(object sender, CbFilterDeleteCompletedEventArgs e);

[GeneratedCode("wsdl", "2.0.50727.42")]
public delegate void CbFilterEnumerateCompletedEventHandler(object sender, CbFilterEnumerateCompletedEventArgs e);

[GeneratedCode("wsdl", "2.0.50727.42")]
public delegate void CbFilterGetCompletedEventHandler(object sender, CbFilterGetCompletedEventArgs e);

[GeneratedCode("wsdl", "2.0.50727.42")]
public delegate void CbPolicyCreateCompletedEventHandler(object sender, CbPolicyCreateCompletedEventArgs e);

[GeneratedCode("wsdl", "2.0.50727.42")]
public delegate void CbPolicyDeleteCompletedEventHandler(object sender, CbPolicyDeleteCompletedEventArgs e);

[GeneratedCode("wsdl", "2.0.50727.42")]
public delegate void CbPolicyDisableCompletedEventHandler(object sender, CbPolicyDisableCompletedEventArgs e);

[GeneratedCode("wsdl", "2.0.50727.42")]
public delegate void CbPolicyEnableCompletedEventHandler(object sender, CbPolicyEnableCompletedEventArgs e);

[GeneratedCode("wsdl", "2.0.50727.42")]
public delegate void CbPolicyEnumerateCompletedEventHandler(object sender, CbPolicyEnumerateCompletedEventArgs e);

[GeneratedCode("wsdl", "2.0.50727.42")]
public delegate void CbPolicyGetActiveStatisticsCompletedEventHandler(object sender, CbPolicyGetActiveStatisticsCompletedEventArgs e);

[GeneratedCode("wsdl", "2.0.50727.42")]
public delegate void CbPolicyGetCompletedEventHandler(object sender, CbPolicyGetCompletedEventArgs e);

[GeneratedCode("wsdl", "2.0.50727.42")]
public delegate void CbPolicyGetEnabledCompletedEventHandler(object sender, CbPolicyGetEnabledCompletedEventArgs e);

[GeneratedCode("wsdl", "2.0.50727.42")]
public delegate void CbQueryCapabilitiesCompletedEventHandler(object sender, CbQueryCapabilitiesCompletedEventArgs e);

[Serializable]
[GeneratedCode("wsdl", "2.0.50727.42")]
[XmlType(Namespace = "http://schemas.intel.com/platform/client/XProfiles/2006/01")]
public enum CertNameOptionsType
{
    CertNameMatch,
    DomainSuffixMatch,
}

[GeneratedCode("wsdl", "2.0.50727.42")]
public delegate void CertStoreAddCertificateCompletedEventHandler(object sender, CertStoreAddCertificateCompletedEventArgs e);

[GeneratedCode("wsdl", "2.0.50727.42")]
public delegate void CertStoreAddKeyCompletedEventHandler(object sender, CertStoreAddKeyCompletedEventArgs e);

[GeneratedCode("wsdl", "2.0.50727.42")]
public delegate void CertStoreEnumerateCertificatesCompletedEventHandler(object sender, CertStoreEnumerateCertificatesCompletedEventArgs e);
