using System.Reflection;
using System.Text;
using dradaria.agent.framework.serverproxy;

namespace dradaria.agent.framework
{
    /// <summary>
    /// The results of a task as a module hands them back to the server.
    /// </summary>
    public class DTOResponse
    {
        public DTOResponse(T_RemoteExecutionTaskResult[] results, int taskId)
        {
            Results = results;
            TaskId = taskId;
        }

        public T_RemoteExecutionTaskResult[] Results { get; private set; }

        public int TaskId { get; private set; }

        /// <summary>
        /// One line per task result (task id, status, message), then one line per device result
        /// with every field it carries.
        /// </summary>
        public override string ToString()
        {
            StringBuilder text = new StringBuilder();
            foreach (T_RemoteExecutionTaskResult result in Results)
            {
                text.AppendFormat("task {0} status={1} message={2}\n", result.RemoteExecutionTaskID, result.Status, result.StatusMessage);
                foreach (T_ActivityResult device in result.DeviceResults ?? new T_ActivityResult[0])
                {
                    text.Append("  device");
                    foreach (PropertyInfo field in device.GetType().GetProperties())
                    {
                        object value = field.GetValue(device, null);
                        byte[] bytes = value as byte[];
                        string shown = bytes != null ? bytes.Length + " bytes" : System.Convert.ToString(value);
                        text.AppendFormat(" {0}={1}", field.Name, shown == null ? "" : shown.Replace("\r", "").Replace("\n", "\\n"));
                    }
                    text.Append("\n");
                }
            }
            return text.ToString();
        }
    }
}
