// Stand-in for RemoteControlStub.exe, the program the unattended remote-control tasks start in the
// working folder of the target, which is its current folder. It reads RemoteControlStub.conf
// (section [RemoteControl]) there and appends what it read and did to RemoteControlStub.log there.
// ConnectUnattended: checks that the service answers on TargetIp4Address:HostPort (this machine
// only; a VNC service must greet "RFB "); unless ConnectRequired=False it then starts plink.exe
// (in that folder) for the reverse tunnel RemotePort[2] -> TargetIp4Address:HostPort[2] to
// SshServerIp4Address and records the tunnel's process id in RemoteControlStub.<RemoteControlTaskId>.pid.
// DisconnectUnattended: ends the tunnel so recorded. Last it writes the result code (decimal) to
// RemoteControl.<UniqueID>: 1 done, 0x10 the service does not answer, 0x1000 bad configuration,
// 0x20000 the tunnel did not start.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

static class RemoteControlStub
{
    const int DONE = 0x1, SERVICE_DOWN = 0x10, BAD_CONFIG = 0x1000, NO_TUNNEL = 0x20000;

    public static int Run(string[] args)
    {
        string folder = Environment.CurrentDirectory;
        Dictionary<string, string> conf = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (string line in File.ReadAllLines(Path.Combine(folder, "RemoteControlStub.conf")))
        {
            int equals = line.IndexOf('=');
            if (equals > 0)
            {
                conf[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
            }
        }
        string pidFile = Path.Combine(folder, "RemoteControlStub." + Value(conf, "RemoteControlTaskId") + ".pid");
        string task = Value(conf, "RemoteControlTask");
        int code;
        if (task == "ConnectUnattended")
        {
            code = Connect(conf, folder, pidFile);
        }
        else if (task == "DisconnectUnattended")
        {
            code = DONE;
            if (File.Exists(pidFile))
            {
                try
                {
                    Process.GetProcessById(int.Parse(File.ReadAllText(pidFile))).Kill();
                }
                catch (ArgumentException)
                {
                    // already ended
                }
                File.Delete(pidFile);
            }
        }
        else
        {
            code = BAD_CONFIG;
        }
        StringBuilder log = new StringBuilder();
        foreach (KeyValuePair<string, string> entry in conf)
        {
            log.AppendLine(entry.Key + "=" + entry.Value);
        }
        log.AppendLine("result=" + code);
        File.AppendAllText(Path.Combine(folder, "RemoteControlStub.log"), log.ToString());
        File.WriteAllText(Path.Combine(folder, "RemoteControl." + Value(conf, "UniqueID")), code.ToString());
        return 0;
    }

    static int Connect(Dictionary<string, string> conf, string folder, string pidFile)
    {
        IPAddress host;
        int port;
        if (!IPAddress.TryParse(Value(conf, "TargetIp4Address"), out host) || !IPAddress.IsLoopback(host) || !int.TryParse(Value(conf, "HostPort"), out port))
        {
            return BAD_CONFIG;
        }
        try
        {
            using (TcpClient client = new TcpClient())
            {
                client.Connect(host, port);
                client.ReceiveTimeout = 5000;
                byte[] greeting = new byte[4];
                int count = client.GetStream().Read(greeting, 0, 4);
                if (Value(conf, "RemoteControlType").Equals("VNC", StringComparison.OrdinalIgnoreCase) && Encoding.ASCII.GetString(greeting, 0, count) != "RFB ")
                {
                    return SERVICE_DOWN;
                }
            }
        }
        catch (Exception)
        {
            return SERVICE_DOWN;
        }
        if (Value(conf, "ConnectRequired").Equals("False", StringComparison.OrdinalIgnoreCase) || Value(conf, "RemotePort") == "")
        {
            return DONE;
        }
        string arguments = "-C -N -i " + Value(conf, "PrivateKeyFileName") + " -R " + Value(conf, "RemotePort") + ":" + host + ":" + port;
        if (Value(conf, "RemotePort2") != "" && Value(conf, "HostPort2") != "")
        {
            arguments += " -R " + Value(conf, "RemotePort2") + ":" + host + ":" + Value(conf, "HostPort2");
        }
        ProcessStartInfo start = new ProcessStartInfo(Path.Combine(folder, "plink.exe"), arguments + " " + Value(conf, "SshServerUsername") + "@" + Value(conf, "SshServerIp4Address"));
        start.UseShellExecute = false;
        Process tunnel = Process.Start(start);
        if (tunnel.WaitForExit(1000))
        {
            return NO_TUNNEL;
        }
        File.WriteAllText(pidFile, tunnel.Id.ToString());
        return DONE;
    }

    static string Value(Dictionary<string, string> conf, string key)
    {
        string value;
        return conf.TryGetValue(key, out value) ? value : "";
    }
}
