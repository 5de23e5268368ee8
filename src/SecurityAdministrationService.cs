[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Web.Services.WebServiceBindingAttribute(Name = "SecurityAdministrationSoapBinding", Namespace = "http://schemas.intel.com/platform/client/SecurityAdministration/2004/01")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
public class SecurityAdministrationService : System.Web.Services.Protocols.SoapHttpClientProtocol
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

	public SecurityAdministrationService(string hostname)
	{
		this.Url = "http://" + hostname + "/SecurityAdministrationService";
	}

	[System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://schemas.intel.com/platform/client/SecurityAdministration/2004/01/CommitChanges", RequestNamespace = "http://schemas.intel.com/platform/client/SecurityAdministration/2004/01", ResponseNamespace = "http://schemas.intel.com/platform/client/SecurityAdministration/2004/01", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
	[return: System.Xml.Serialization.XmlElementAttribute("StatusCode")]
	public uint CommitChanges()
	{
		object[] results = this.Invoke("CommitChanges", new object[0]);
		return ((uint)(results[0]));
	}

	[System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://schemas.intel.com/platform/client/SecurityAdministration/2004/01/EnumeratePowerPackages", RequestNamespace = "http://schemas.intel.com/platform/client/SecurityAdministration/2004/01", ResponseNamespace = "http://schemas.intel.com/platform/client/SecurityAdministration/2004/01", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
	[return: System.Xml.Serialization.XmlElementAttribute("StatusCode")]
	public uint EnumeratePowerPackages([System.Xml.Serialization.XmlElementAttribute("PolicyGUID", DataType = "base64Binary")] out byte[][] PolicyGUID)
	{
		object[] results = this.Invoke("EnumeratePowerPackages", new object[0]);
		PolicyGUID = ((byte[][])(results[1]));
		return ((uint)(results[0]));
	}

	[System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://schemas.intel.com/platform/client/SecurityAdministration/2004/01/GetPowerPackage", RequestNamespace = "http://schemas.intel.com/platform/client/SecurityAdministration/2004/01", ResponseNamespace = "http://schemas.intel.com/platform/client/SecurityAdministration/2004/01", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
	[return: System.Xml.Serialization.XmlElementAttribute("StatusCode")]
	public uint GetPowerPackage([System.Xml.Serialization.XmlElementAttribute(DataType = "base64Binary")] byte[] PolicyGUID, out string PolicyDescriptor)
	{
		object[] results = this.Invoke("GetPowerPackage", new object[] {
					PolicyGUID});
		PolicyDescriptor = ((string)(results[1]));
		return ((uint)(results[0]));
	}
}
