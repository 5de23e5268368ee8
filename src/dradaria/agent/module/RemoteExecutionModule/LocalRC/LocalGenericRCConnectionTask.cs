namespace dradaria.agent.module.RemoteExecutionModule.LocalRC
{
    /// <summary>
    /// Generic remote control on this agent: any application the task names by host and port, which
    /// must accept a TCP connection before the tunnel is opened. LocalRCConnectionTask submits the
    /// tunnel properties of the Generic type while parsing.
    /// </summary>
    class LocalGenericRCConnectionTask : LocalRCConnectionTask
    {
        public const string REMOTE_APPLICATION_NO_RESPONSE_ERROR = "Remote application did not respond.";

        protected override bool CheckConnectivity(out string errorMessage)
        {
            if (base.CheckConnectivity(out errorMessage))
            {
                return true;
            }

            // The cause is logged by the base check; the result carries the message that
            // GenerateTaskResult knows as a connectivity failure.
            errorMessage = REMOTE_APPLICATION_NO_RESPONSE_ERROR;
            return false;
        }
    }
}
