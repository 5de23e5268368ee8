[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Web.Services.WebServiceBindingAttribute(Name = "RemoteControlSoapBinding", Namespace = "http://schemas.intel.com/platform/client/RemoteControl/2004/01")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
public class RemoteControlService : System.Web.Services.Protocols.SoapHttpClientProtocol
{
	private System.Threading.SendOrPostCallback RemoteControlOperationCompleted;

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

	/// <summary>
	/// The caller sets Url, because the port and path of the device vary.
	/// </summary>
	public RemoteControlService()
	{
	}

	public event RemoteControlCompletedEventHandler RemoteControlCompleted;

	[System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://schemas.intel.com/platform/client/RemoteControl/2004/01/RemoteControl", RequestNamespace = "http://schemas.intel.com/platform/client/RemoteControl/2004/01", ResponseNamespace = "http://schemas.intel.com/platform/client/RemoteControl/2004/01", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
	[return: System.Xml.Serialization.XmlElementAttribute("StatusCode")]
	public uint RemoteControl(byte Command, uint IanaOemNumber, byte SpecialCommand, [System.Xml.Serialization.XmlIgnoreAttribute()] bool SpecialCommandSpecified, ushort SpecialCommandParameter, [System.Xml.Serialization.XmlIgnoreAttribute()] bool SpecialCommandParameterSpecified, ushort BootOptions, [System.Xml.Serialization.XmlIgnoreAttribute()] bool BootOptionsSpecified, ushort OEMParameters, [System.Xml.Serialization.XmlIgnoreAttribute()] bool OEMParametersSpecified)
	{
		object[] results = this.Invoke("RemoteControl", new object[] {
					Command,
					IanaOemNumber,
					SpecialCommand,
					SpecialCommandSpecified,
					SpecialCommandParameter,
					SpecialCommandParameterSpecified,
					BootOptions,
					BootOptionsSpecified,
					OEMParameters,
					OEMParametersSpecified});
		return ((uint)(results[0]));
	}

	public void RemoteControlAsync(byte Command, uint IanaOemNumber, byte SpecialCommand, bool SpecialCommandSpecified, ushort SpecialCommandParameter, bool SpecialCommandParameterSpecified, ushort BootOptions, bool BootOptionsSpecified, ushort OEMParameters, bool OEMParametersSpecified)
	{
		if ((this.RemoteControlOperationCompleted == null))
		{
			this.RemoteControlOperationCompleted = new System.Threading.SendOrPostCallback(this.OnRemoteControlOperationCompleted);
		}
		this.InvokeAsync("RemoteControl", new object[] {
					Command,
					IanaOemNumber,
					SpecialCommand,
					SpecialCommandSpecified,
					SpecialCommandParameter,
					SpecialCommandParameterSpecified,
					BootOptions,
					BootOptionsSpecified,
					OEMParameters,
					OEMParametersSpecified}, this.RemoteControlOperationCompleted, null);
	}

	private void OnRemoteControlOperationCompleted(object arg)
	{
		System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
		IAMTRemoteStack.AmtDebugForm.LogWebCall(this.Url, "RemoteControl", null, invokeArgs.Results);
		if ((this.RemoteControlCompleted != null))
		{
			this.RemoteControlCompleted(this, new RemoteControlCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
		}
	}

	[System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://schemas.intel.com/platform/client/RemoteControl/2004/01/GetSystemPowerState", RequestNamespace = "http://schemas.intel.com/platform/client/RemoteControl/2004/01", ResponseNamespace = "http://schemas.intel.com/platform/client/RemoteControl/2004/01", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
	[return: System.Xml.Serialization.XmlElementAttribute("StatusCode")]
	public uint GetSystemPowerState(out uint SystemPowerState)
	{
		object[] results = this.Invoke("GetSystemPowerState", new object[0]);
		SystemPowerState = ((uint)(results[1]));
		return ((uint)(results[0]));
	}
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
public delegate void RemoteControlCompletedEventHandler(object sender, RemoteControlCompletedEventArgs e);

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
public class RemoteControlCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
{
	private object[] results;

	internal RemoteControlCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
			base(exception, cancelled, userState)
	{
		this.results = results;
	}

	public uint Result
	{
		get
		{
			this.RaiseExceptionIfNecessary();
			return ((uint)(this.results[0]));
		}
	}
}
