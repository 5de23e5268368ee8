// Stand-in for the newer RSM service's control calls (RSM 10 and later): both make the RSM
// service of the RSMInterface stand-in answer; the first tunnel starts it afresh.
namespace RemoteControl
{
    public static class NRMInterface
    {
        /// <summary>Another session is running: make sure the service answers.</summary>
        public static void TurnOnTheLights()
        {
            RSMInterface.InstanceUsingCacheDirectory.EnsureRunning();
        }

        /// <summary>First tunnel of the service: start it afresh.</summary>
        public static void NRMFirstTunnelWarmup()
        {
            RSMInterface.InstanceUsingCacheDirectory.ReStartService(RSMInterface.RSMService.RSM);
        }
    }
}
