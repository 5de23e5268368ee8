using System;
using dradaria.agent.framework.amt;
using System.Net;

namespace dradaria.agent.module.RemoteExecutionModule
{
    /// <summary>
    /// SOAP client for the power-control service that turns off HTTP keep-alive on each request.
    /// </summary>
    class NARemoteControlService : RemoteControlService
    {
        protected override WebRequest GetWebRequest(Uri uri)
        {
            // The cast holds because the service URL built by the caller is always http.
            HttpWebRequest request = (HttpWebRequest)base.GetWebRequest(uri);
            //To ensure the AMT Remote control request not using keepalive connections which
            //may cause the communication in between WOW service and AMT devices to be disconnected
            request.KeepAlive = false;
            return request;
        }
    }
}
