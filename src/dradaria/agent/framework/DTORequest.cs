using System.Collections;

namespace dradaria.agent.framework
{
    /// <summary>
    /// A task as the server hands it to a module: its parameters by name.
    /// </summary>
    public class DTORequest
    {
        private readonly Hashtable m_taskParameter = new Hashtable();

        public DTORequest()
        {
        }

        public DTORequest(Hashtable taskParameter)
        {
            m_taskParameter = taskParameter;
        }

        public void AddParameter(string key, string value)
        {
            m_taskParameter[key] = value;
        }

        public Hashtable getTaskParameter()
        {
            return m_taskParameter;
        }
    }
}
