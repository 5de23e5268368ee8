[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Web.Services.WebServiceBindingAttribute(Name = "WirelessConfigurationSoapBinding", Namespace = "http://schemas.intel.com/platform/client/WirelessConfiguration/2006/01")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
public class WirelessConfigurationService : System.Web.Services.Protocols.SoapHttpClientProtocol
{
	/// <summary>
	/// Invokes a web method, retrying twice when a network error occurs, and logs the call.
	/// </summary>
	protected new object[] Invoke(string methodName, object[] parameters)
	{
		object[] results = null;
		bool succeeded = false;
		for (int attempt = 0; attempt < 2 && !succeeded; attempt++)
		{
			try
			{
				results = base.Invoke(methodName, parameters);
				succeeded = true;
			}
			catch (System.Net.WebException)
			{
			}
		}
		if (!succeeded)
		{
			results = base.Invoke(methodName, parameters);
		}
		IAMTRemoteStack.AmtDebugForm.LogWebCall(this.Url, methodName, parameters, results);
		return results;
	}

	public WirelessConfigurationService(string hostname)
	{
		this.Url = "http://" + hostname + "/WirelessConfigurationService";
	}

	[System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://schemas.intel.com/platform/client/WirelessConfiguration/2006/01/AddWirelessProfile", RequestNamespace = "http://schemas.intel.com/platform/client/WirelessConfiguration/2006/01", ResponseNamespace = "http://schemas.intel.com/platform/client/WirelessConfiguration/2006/01", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
	[return: System.Xml.Serialization.XmlElementAttribute("Status")]
	public uint AddWirelessProfile(ProfileType Profile)
	{
		object[] results = this.Invoke("AddWirelessProfile", new object[] {
					Profile});
		return ((uint)(results[0]));
	}

	[System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://schemas.intel.com/platform/client/WirelessConfiguration/2006/01/RemoveWirelessProfile", RequestNamespace = "http://schemas.intel.com/platform/client/WirelessConfiguration/2006/01", ResponseNamespace = "http://schemas.intel.com/platform/client/WirelessConfiguration/2006/01", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
	[return: System.Xml.Serialization.XmlElementAttribute("Status")]
	public uint RemoveWirelessProfile(string ProfileName)
	{
		object[] results = this.Invoke("RemoveWirelessProfile", new object[] {
					ProfileName});
		return ((uint)(results[0]));
	}

	[System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://schemas.intel.com/platform/client/WirelessConfiguration/2006/01/UpdateWirelessProfile", RequestNamespace = "http://schemas.intel.com/platform/client/WirelessConfiguration/2006/01", ResponseNamespace = "http://schemas.intel.com/platform/client/WirelessConfiguration/2006/01", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
	[return: System.Xml.Serialization.XmlElementAttribute("Status")]
	public uint UpdateWirelessProfile(ProfileType Profile)
	{
		object[] results = this.Invoke("UpdateWirelessProfile", new object[] {
					Profile});
		return ((uint)(results[0]));
	}

	[System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://schemas.intel.com/platform/client/WirelessConfiguration/2006/01/EnumerateWirelessProfiles", RequestNamespace = "http://schemas.intel.com/platform/client/WirelessConfiguration/2006/01", ResponseNamespace = "http://schemas.intel.com/platform/client/WirelessConfiguration/2006/01", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
	[return: System.Xml.Serialization.XmlElementAttribute("Status")]
	public uint EnumerateWirelessProfiles([System.Xml.Serialization.XmlElementAttribute("ProfilesNames")] out string[] ProfilesNames)
	{
		object[] results = this.Invoke("EnumerateWirelessProfiles", new object[0]);
		ProfilesNames = ((string[])(results[1]));
		return ((uint)(results[0]));
	}

	[System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://schemas.intel.com/platform/client/WirelessConfiguration/2006/01/GetWirelessProfile", RequestNamespace = "http://schemas.intel.com/platform/client/WirelessConfiguration/2006/01", ResponseNamespace = "http://schemas.intel.com/platform/client/WirelessConfiguration/2006/01", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
	[return: System.Xml.Serialization.XmlElementAttribute("Status")]
	public uint GetWirelessProfile(string ProfileName, out ProfileType Profile)
	{
		object[] results = this.Invoke("GetWirelessProfile", new object[] {
					ProfileName});
		Profile = ((ProfileType)(results[1]));
		return ((uint)(results[0]));
	}

	[System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://schemas.intel.com/platform/client/WirelessConfiguration/2006/01/GetWirelessSettings", RequestNamespace = "http://schemas.intel.com/platform/client/WirelessConfiguration/2006/01", ResponseNamespace = "http://schemas.intel.com/platform/client/WirelessConfiguration/2006/01", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
	[return: System.Xml.Serialization.XmlElementAttribute("Status")]
	public uint GetWirelessSettings(out WirelessSettingsType WirelessSettings)
	{
		object[] results = this.Invoke("GetWirelessSettings", new object[0]);
		WirelessSettings = ((WirelessSettingsType)(results[1]));
		return ((uint)(results[0]));
	}
}

[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://schemas.intel.com/platform/client/WirelessConfiguration/2006/01")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
public class ProfileType
{
	private string profileNameField;
	private byte priorityField;
	private byte[] sSIDField;
	private ProfileSecuritySettingsType securityField;

	public string ProfileName
	{
		get { return this.profileNameField; }
		set { this.profileNameField = value; }
	}

	public byte Priority
	{
		get { return this.priorityField; }
		set { this.priorityField = value; }
	}

	[System.Xml.Serialization.XmlElementAttribute(DataType = "base64Binary")]
	public byte[] SSID
	{
		get { return this.sSIDField; }
		set { this.sSIDField = value; }
	}

	public ProfileSecuritySettingsType Security
	{
		get { return this.securityField; }
		set { this.securityField = value; }
	}
}

[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://schemas.intel.com/platform/client/WirelessConfiguration/2006/01")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
public class ProfileSecuritySettingsType
{
	private object itemField;

	[System.Xml.Serialization.XmlElementAttribute("WPA", typeof(ProfileSecuritySettingWPAType))]
	[System.Xml.Serialization.XmlElementAttribute("RSN", typeof(ProfileSecuritySettingRSNType))]
	public object Item
	{
		get { return this.itemField; }
		set { this.itemField = value; }
	}
}

[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://schemas.intel.com/platform/client/WirelessConfiguration/2006/01")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
public class ProfileSecuritySettingWPAType
{
	private object itemField;

	[System.Xml.Serialization.XmlElementAttribute("DataEncryptionTKIP", typeof(DataEncryptionTKIPType))]
	[System.Xml.Serialization.XmlElementAttribute("DataEncryptionCCMP", typeof(DataEncryptionCCMPType))]
	public object Item
	{
		get { return this.itemField; }
		set { this.itemField = value; }
	}
}

[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://schemas.intel.com/platform/client/WirelessConfiguration/2006/01")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
public class ProfileSecuritySettingRSNType
{
	private object itemField;

	[System.Xml.Serialization.XmlElementAttribute("DataEncryptionTKIP", typeof(DataEncryptionTKIPType))]
	[System.Xml.Serialization.XmlElementAttribute("DataEncryptionCCMP", typeof(DataEncryptionCCMPType))]
	public object Item
	{
		get { return this.itemField; }
		set { this.itemField = value; }
	}
}

[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://schemas.intel.com/platform/client/WirelessConfiguration/2006/01")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
public class DataEncryptionTKIPType
{
	private object itemField;

	[System.Xml.Serialization.XmlElementAttribute("PassPhrase", typeof(string))]
	[System.Xml.Serialization.XmlElementAttribute("RawKey", typeof(byte[]), DataType = "base64Binary")]
	public object Item
	{
		get { return this.itemField; }
		set { this.itemField = value; }
	}
}

[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://schemas.intel.com/platform/client/WirelessConfiguration/2006/01")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
public class DataEncryptionCCMPType
{
	private object itemField;

	[System.Xml.Serialization.XmlElementAttribute("PassPhrase", typeof(string))]
	[System.Xml.Serialization.XmlElementAttribute("RawKey", typeof(byte[]), DataType = "base64Binary")]
	public object Item
	{
		get { return this.itemField; }
		set { this.itemField = value; }
	}
}

[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://schemas.intel.com/platform/client/WirelessConfiguration/2006/01")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
public class WirelessSettingsType
{
	private bool radioOnField;

	public bool RadioOn
	{
		get { return this.radioOnField; }
		set { this.radioOnField = value; }
	}
}
