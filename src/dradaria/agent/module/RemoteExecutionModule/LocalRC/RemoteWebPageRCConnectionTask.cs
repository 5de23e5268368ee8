using System;
using System.Collections;

namespace dradaria.agent.module.RemoteExecutionModule.LocalRC
{
    /// <summary>
    /// Web page remote control of another machine: the task's single target, which is not this
    /// machine, is the web server unless the task names one in TargetIp4Address.
    /// </summary>
    class RemoteWebPageRCConnectionTask : LocalWebPageRCConnectionTask
    {
        private const string KEY_TARGET_HOST = "TargetIp4Address";

        protected override void ParseParameter(Hashtable taskParameter)
        {
            string targetIP;
            if (String.IsNullOrWhiteSpace(taskParameter[KEY_TARGET_HOST] as string) && ExtractSingleTargetIP(taskParameter, out targetIP))
            {
                // A copy, so the caller's parameters stay as they were (CleanUp reads them again).
                taskParameter = (Hashtable)taskParameter.Clone();
                taskParameter[KEY_TARGET_HOST] = targetIP;
            }

            base.ParseParameter(taskParameter);
        }
    }
}
