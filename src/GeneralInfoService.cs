[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Web.Services.WebServiceBindingAttribute(Name = "GeneralInfoSoapBinding", Namespace = "http://schemas.intel.com/platform/client/GeneralInfo/2004/01")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
public class GeneralInfoService : System.Web.Services.Protocols.SoapHttpClientProtocol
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

	public GeneralInfoService(string hostname)
	{
		this.Url = "http://" + hostname + "/GeneralInfoService";
	}

	[System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://schemas.intel.com/platform/client/GeneralInfo/2004/01/GetCoreVersion", RequestNamespace = "http://schemas.intel.com/platform/client/GeneralInfo/2004/01", ResponseNamespace = "http://schemas.intel.com/platform/client/GeneralInfo/2004/01", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
	[return: System.Xml.Serialization.XmlElementAttribute("StatusCode")]
	public uint GetCoreVersion(out string Version)
	{
		object[] results = this.Invoke("GetCoreVersion", new object[0]);
		Version = ((string)(results[1]));
		return ((uint)(results[0]));
	}
}

[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://schemas.intel.com/platform/client/GeneralInfo/2004/01")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
public enum ProvisioningStateType
{
	ProvisioningStatePre,
	ProvisioningStateIn,
	ProvisioningStatePost,
}

[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://schemas.intel.com/platform/client/GeneralInfo/2004/01")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
public enum PasswordModelType
{
	PASSWORD_MODEL_COUPLED,
	PASSWORD_MODEL_SEPARATE,
	PASSWORD_MODEL_SEPARATE_HASH,
}

[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://schemas.intel.com/platform/client/GeneralInfo/2004/01")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
public enum EnabledInterfacesType
{
	WebUI,
	SerialOverLAN,
	IdeRedirection,
}
