[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Web.Services.WebServiceBindingAttribute(Name = "CircuitBreakerSoapBinding", Namespace = "http://schemas.intel.com/platform/client/CircuitBreaker/2004/01")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
public class CircuitBreakerService : System.Web.Services.Protocols.SoapHttpClientProtocol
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

	public CircuitBreakerService(string hostname)
	{
		this.Url = "http://" + hostname + "/CircuitBreakerService";
	}

	[System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://schemas.intel.com/platform/client/CircuitBreaker/2004/01/CbPolicyCreate", RequestNamespace = "http://schemas.intel.com/platform/client/CircuitBreaker/2004/01", ResponseNamespace = "http://schemas.intel.com/platform/client/CircuitBreaker/2004/01", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
	[return: System.Xml.Serialization.XmlElementAttribute("Status")]
	public uint CbPolicyCreate(CircuitBreakerPolicyType Policy, out uint PolicyCreationHandle)
	{
		object[] results = this.Invoke("CbPolicyCreate", new object[] {
					Policy});
		PolicyCreationHandle = ((uint)(results[1]));
		return ((uint)(results[0]));
	}

	[System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://schemas.intel.com/platform/client/CircuitBreaker/2004/01/CbPolicyDelete", RequestNamespace = "http://schemas.intel.com/platform/client/CircuitBreaker/2004/01", ResponseNamespace = "http://schemas.intel.com/platform/client/CircuitBreaker/2004/01", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
	[return: System.Xml.Serialization.XmlElementAttribute("Status")]
	public uint CbPolicyDelete(uint PolicyCreationHandle)
	{
		object[] results = this.Invoke("CbPolicyDelete", new object[] {
					PolicyCreationHandle});
		return ((uint)(results[0]));
	}

	[System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://schemas.intel.com/platform/client/CircuitBreaker/2004/01/CbPolicyEnumerate", RequestNamespace = "http://schemas.intel.com/platform/client/CircuitBreaker/2004/01", ResponseNamespace = "http://schemas.intel.com/platform/client/CircuitBreaker/2004/01", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
	[return: System.Xml.Serialization.XmlElementAttribute("Status")]
	public uint CbPolicyEnumerate([System.Xml.Serialization.XmlElementAttribute("PolicyInfos")] out CircuitBreakerPolicyInfoType[] PolicyInfos)
	{
		object[] results = this.Invoke("CbPolicyEnumerate", new object[0]);
		PolicyInfos = ((CircuitBreakerPolicyInfoType[])(results[1]));
		return ((uint)(results[0]));
	}

	[System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://schemas.intel.com/platform/client/CircuitBreaker/2004/01/CbPolicyEnable", RequestNamespace = "http://schemas.intel.com/platform/client/CircuitBreaker/2004/01", ResponseNamespace = "http://schemas.intel.com/platform/client/CircuitBreaker/2004/01", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
	[return: System.Xml.Serialization.XmlElementAttribute("Status")]
	public uint CbPolicyEnable([System.Xml.Serialization.XmlElementAttribute("EnablePolicies")] CircuitBreakerApplicablePolicyType[] EnablePolicies)
	{
		object[] results = this.Invoke("CbPolicyEnable", new object[] {
					EnablePolicies});
		return ((uint)(results[0]));
	}

	[System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://schemas.intel.com/platform/client/CircuitBreaker/2004/01/CbPolicyDisable", RequestNamespace = "http://schemas.intel.com/platform/client/CircuitBreaker/2004/01", ResponseNamespace = "http://schemas.intel.com/platform/client/CircuitBreaker/2004/01", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
	[return: System.Xml.Serialization.XmlElementAttribute("Status")]
	public uint CbPolicyDisable(uint HardwareID)
	{
		object[] results = this.Invoke("CbPolicyDisable", new object[] {
					HardwareID});
		return ((uint)(results[0]));
	}

	[System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://schemas.intel.com/platform/client/CircuitBreaker/2004/01/CbPolicyGetEnabled", RequestNamespace = "http://schemas.intel.com/platform/client/CircuitBreaker/2004/01", ResponseNamespace = "http://schemas.intel.com/platform/client/CircuitBreaker/2004/01", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
	[return: System.Xml.Serialization.XmlElementAttribute("Status")]
	public uint CbPolicyGetEnabled([System.Xml.Serialization.XmlElementAttribute("HwPolicies")] out CircuitBreakerHardwarePolicyType[] HwPolicies)
	{
		object[] results = this.Invoke("CbPolicyGetEnabled", new object[0]);
		HwPolicies = ((CircuitBreakerHardwarePolicyType[])(results[1]));
		return ((uint)(results[0]));
	}

	[System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://schemas.intel.com/platform/client/CircuitBreaker/2004/01/CbFilterCreate", RequestNamespace = "http://schemas.intel.com/platform/client/CircuitBreaker/2004/01", ResponseNamespace = "http://schemas.intel.com/platform/client/CircuitBreaker/2004/01", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
	[return: System.Xml.Serialization.XmlElementAttribute("Status")]
	public uint CbFilterCreate(CircuitBreakerFilterType Filter, out uint FilterCreationHandle)
	{
		object[] results = this.Invoke("CbFilterCreate", new object[] {
					Filter});
		FilterCreationHandle = ((uint)(results[1]));
		return ((uint)(results[0]));
	}

	[System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://schemas.intel.com/platform/client/CircuitBreaker/2004/01/CbFilterDelete", RequestNamespace = "http://schemas.intel.com/platform/client/CircuitBreaker/2004/01", ResponseNamespace = "http://schemas.intel.com/platform/client/CircuitBreaker/2004/01", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
	[return: System.Xml.Serialization.XmlElementAttribute("Status")]
	public uint CbFilterDelete(uint FilterCreationHandle)
	{
		object[] results = this.Invoke("CbFilterDelete", new object[] {
					FilterCreationHandle});
		return ((uint)(results[0]));
	}
}

[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://schemas.intel.com/platform/client/CircuitBreaker/2004/01")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
public class CircuitBreakerPolicyType
{
	private string policyNameField;
	private uint policyPrecedenceField;
	private uint[] filterCreationHandlesField;
	private CircuitBreakerDefaultFilterType defaultTXFilterField;
	private CircuitBreakerDefaultFilterType defaultRXFilterField;

	public string PolicyName
	{
		get { return this.policyNameField; }
		set { this.policyNameField = value; }
	}

	public uint PolicyPrecedence
	{
		get { return this.policyPrecedenceField; }
		set { this.policyPrecedenceField = value; }
	}

	[System.Xml.Serialization.XmlElementAttribute("FilterCreationHandles")]
	public uint[] FilterCreationHandles
	{
		get { return this.filterCreationHandlesField; }
		set { this.filterCreationHandlesField = value; }
	}

	public CircuitBreakerDefaultFilterType DefaultTXFilter
	{
		get { return this.defaultTXFilterField; }
		set { this.defaultTXFilterField = value; }
	}

	public CircuitBreakerDefaultFilterType DefaultRXFilter
	{
		get { return this.defaultRXFilterField; }
		set { this.defaultRXFilterField = value; }
	}
}

[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://schemas.intel.com/platform/client/CircuitBreaker/2004/01")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
public class CircuitBreakerDefaultFilterType
{
	private bool blockAllField;

	public bool BlockAll
	{
		get { return this.blockAllField; }
		set { this.blockAllField = value; }
	}
}

[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://schemas.intel.com/platform/client/CircuitBreaker/2004/01")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
public class CircuitBreakerFilterType
{
	private string filterNameField;
	private ushort filterDirectionField;
	private ushort filterProfileField;
	private CircuitBreakerPacketType filterPacketField;

	public string FilterName
	{
		get { return this.filterNameField; }
		set { this.filterNameField = value; }
	}

	public ushort FilterDirection
	{
		get { return this.filterDirectionField; }
		set { this.filterDirectionField = value; }
	}

	public ushort FilterProfile
	{
		get { return this.filterProfileField; }
		set { this.filterProfileField = value; }
	}

	public CircuitBreakerPacketType FilterPacket
	{
		get { return this.filterPacketField; }
		set { this.filterPacketField = value; }
	}
}

[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://schemas.intel.com/platform/client/CircuitBreaker/2004/01")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
public class CircuitBreakerPacketType
{
	private object itemField;

	[System.Xml.Serialization.XmlElementAttribute("PacketETH", typeof(CircuitBreakerPacketETHType))]
	[System.Xml.Serialization.XmlElementAttribute("PacketIPv4", typeof(CircuitBreakerPacketIPType))]
	public object Item
	{
		get { return this.itemField; }
		set { this.itemField = value; }
	}
}

[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://schemas.intel.com/platform/client/CircuitBreaker/2004/01")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
public class CircuitBreakerPacketETHType
{
	private ushort ethernetFrameTypeField;

	public ushort EthernetFrameType
	{
		get { return this.ethernetFrameTypeField; }
		set { this.ethernetFrameTypeField = value; }
	}
}

[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://schemas.intel.com/platform/client/CircuitBreaker/2004/01")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
public class CircuitBreakerPacketIPType
{
	private ushort iPAddressDirectionField;
	private string addressField;
	private string addressMaskField;

	public ushort IPAddressDirection
	{
		get { return this.iPAddressDirectionField; }
		set { this.iPAddressDirectionField = value; }
	}

	public string Address
	{
		get { return this.addressField; }
		set { this.addressField = value; }
	}

	public string AddressMask
	{
		get { return this.addressMaskField; }
		set { this.addressMaskField = value; }
	}
}

[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://schemas.intel.com/platform/client/CircuitBreaker/2004/01")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
public class CircuitBreakerApplicablePolicyType
{
	private uint policyCreationHandleField;
	private uint[] hardwareIDField;

	public uint PolicyCreationHandle
	{
		get { return this.policyCreationHandleField; }
		set { this.policyCreationHandleField = value; }
	}

	[System.Xml.Serialization.XmlElementAttribute("HardwareID")]
	public uint[] HardwareID
	{
		get { return this.hardwareIDField; }
		set { this.hardwareIDField = value; }
	}
}

[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://schemas.intel.com/platform/client/CircuitBreaker/2004/01")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
public class CircuitBreakerPolicyInfoType
{
	private CircuitBreakerPolicyType policyField;
	private uint policyCreationHandleField;

	public CircuitBreakerPolicyType Policy
	{
		get { return this.policyField; }
		set { this.policyField = value; }
	}

	public uint PolicyCreationHandle
	{
		get { return this.policyCreationHandleField; }
		set { this.policyCreationHandleField = value; }
	}
}

[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://schemas.intel.com/platform/client/CircuitBreaker/2004/01")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
public class CircuitBreakerHardwarePolicyType
{
	private uint hardwareIDField;
	private uint policyCreationHandleField;

	public uint HardwareID
	{
		get { return this.hardwareIDField; }
		set { this.hardwareIDField = value; }
	}

	public uint PolicyCreationHandle
	{
		get { return this.policyCreationHandleField; }
		set { this.policyCreationHandleField = value; }
	}
}
