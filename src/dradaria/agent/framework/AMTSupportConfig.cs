/*
 * Holds the Intel AMT SOAP retry limit in one shared instance and rereads the setting on each
 * access.
 */
namespace dradaria.agent.framework
{
    /// <summary>
    /// Settings of the Intel AMT support.
    /// </summary>
    public class AMTSupportConfig
    {
        private static readonly AMTSupportConfig instance = new AMTSupportConfig();

        public static AMTSupportConfig Instance
        {
            get { return instance; }
        }

        public ushort MaxSoapRetries
        {
            // A missing or non-numeric setting gives 3 retries.
            get { return (ushort)ConfigValues.GetInt("MaxSoapRetries", 3); }
        }
    }
}
