using System;

namespace dradaria.agent.framework.rpc
{
    /// <summary>
    /// Submits task responses to the management server's result endpoint, which this program's
    /// console stands in for: each response is written out as it is submitted.
    /// </summary>
    public class DataSender
    {
        private static readonly DataSender instance = new DataSender();

        public static DataSender getInstance()
        {
            return instance;
        }

        public void EnqueueForSubmit(DTOResponse response, int taskId)
        {
            lock (this)
            {
                Console.Out.Write("submitted (task " + taskId + "): " + response);
                Console.Out.Flush();
            }
        }
    }
}
