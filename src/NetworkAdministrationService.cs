[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Web.Services.WebServiceBindingAttribute(Name = "NetworkAdministrationSoapBinding", Namespace = "http://schemas.intel.com/platform/client/NetworkAdministration/2004/01")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
public class NetworkAdministrationService : System.Web.Services.Protocols.SoapHttpClientProtocol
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

	public NetworkAdministrationService(string hostname)
	{
		this.Url = "http://" + hostname + "/NetworkAdministrationService";
	}

	[System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://schemas.intel.com/platform/client/NetworkAdministration/2004/01/EnumerateInterfaces", RequestNamespace = "http://schemas.intel.com/platform/client/NetworkAdministration/2004/01", ResponseNamespace = "http://schemas.intel.com/platform/client/NetworkAdministration/2004/01", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
	[return: System.Xml.Serialization.XmlElementAttribute("StatusCode")]
	public uint EnumerateInterfaces([System.Xml.Serialization.XmlElementAttribute("InterfaceHandles")] out uint[] InterfaceHandles)
	{
		object[] results = this.Invoke("EnumerateInterfaces", new object[0]);
		InterfaceHandles = ((uint[])(results[1]));
		return ((uint)(results[0]));
	}

	[System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://schemas.intel.com/platform/client/NetworkAdministration/2004/01/GetInterfaceSettings", RequestNamespace = "http://schemas.intel.com/platform/client/NetworkAdministration/2004/01", ResponseNamespace = "http://schemas.intel.com/platform/client/NetworkAdministration/2004/01", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
	[return: System.Xml.Serialization.XmlElementAttribute("StatusCode")]
	public uint GetInterfaceSettings(uint InterfaceHandle, out InterfaceDescriptorGetType InterfaceDescriptor)
	{
		object[] results = this.Invoke("GetInterfaceSettings", new object[] {
					InterfaceHandle});
		InterfaceDescriptor = ((InterfaceDescriptorGetType)(results[1]));
		return ((uint)(results[0]));
	}

	[System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://schemas.intel.com/platform/client/NetworkAdministration/2004/01/SetInterfaceSettings", RequestNamespace = "http://schemas.intel.com/platform/client/NetworkAdministration/2004/01", ResponseNamespace = "http://schemas.intel.com/platform/client/NetworkAdministration/2004/01", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
	[return: System.Xml.Serialization.XmlElementAttribute("StatusCode")]
	public uint SetInterfaceSettings(uint InterfaceHandle, InterfaceDescriptorSetType InterfaceDescriptor)
	{
		object[] results = this.Invoke("SetInterfaceSettings", new object[] {
					InterfaceHandle,
					InterfaceDescriptor});
		return ((uint)(results[0]));
	}
}

[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://schemas.intel.com/platform/client/NetworkAdministration/2004/01")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
public enum InterfaceModeType
{
	SEPARATE_MAC_ADDRESS,
	SHARED_MAC_ADDRESS,
}
