using System;

namespace dradaria.agent.framework.serverproxy
{
    /// <summary>
    /// The result of a task on one device.
    /// </summary>
    public class T_ActivityResult
    {
        public string DeviceURI { get; set; }

        public string Status { get; set; }

        public string Message { get; set; }
    }

    /// <summary>
    /// A device result that also names the account the task ran under.
    /// </summary>
    public class T_ActivityResult2 : T_ActivityResult
    {
        public string Username { get; set; }
    }

    /// <summary>
    /// A device result of a program run: return code, output and times.
    /// </summary>
    public class T_ActivityResult3 : T_ActivityResult2
    {
        public int return_code { get; set; }

        public string limited_output { get; set; }

        public byte[] output_capture_file { get; set; }

        public DateTime start_time { get; set; }

        public DateTime finish_time { get; set; }
    }
}
