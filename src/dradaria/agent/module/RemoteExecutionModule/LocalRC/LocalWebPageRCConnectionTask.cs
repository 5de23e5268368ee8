namespace dradaria.agent.module.RemoteExecutionModule.LocalRC
{
    /// <summary>
    /// Web page remote control on this agent: the web server is an application reached by host and
    /// port as in the generic case (HTTP or HTTPS alike, so only the TCP connection is checked).
    /// LocalRCConnectionTask submits the tunnel properties of the Web type while parsing.
    /// </summary>
    class LocalWebPageRCConnectionTask : LocalGenericRCConnectionTask
    {
    }
}
