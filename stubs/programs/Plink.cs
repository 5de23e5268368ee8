// Stand-in for plink.exe, the SSH client, together with the SSH server behind it: each remote
// forward "-R serverPort:host:port" is served by listening on 127.0.0.1:serverPort (the server's
// side of the reverse tunnel) and relaying every connection to host:port, until the program is
// ended. The server ("user@server"), host and port must be on this machine (loopback); other
// options (-C, -N, -i key) are accepted and not used. Nothing is sent off this machine.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

static class Plink
{
    public static int Run(string[] args)
    {
        List<string> forwards = new List<string>();
        string server = null;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "-R" || args[i] == "-i")
            {
                if (args[i] == "-R" && i + 1 < args.Length) forwards.Add(args[i + 1]);
                i++;
            }
            else if (!args[i].StartsWith("-"))
            {
                server = args[i].Substring(args[i].IndexOf('@') + 1);
            }
        }
        if (server == null || !IsLoopback(server) || forwards.Count == 0)
        {
            Console.Error.WriteLine("plink: usage: plink.exe [-C] [-N] [-i key] -R serverPort:host:port … user@server (server on this machine)");
            return 1;
        }
        try
        {
            foreach (string forward in forwards)
            {
                string[] parts = forward.Split(':');
                if (parts.Length != 3 || !IsLoopback(parts[1]))
                {
                    throw new ArgumentException("bad or remote forward " + forward);
                }
                TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(parts[0]));
                listener.Start();
                string host = parts[1];
                int port = int.Parse(parts[2]);
                new Thread(() => Relay(listener, host, port)) { IsBackground = true }.Start();
            }
        }
        catch (Exception e)
        {
            Console.Error.WriteLine("plink: remote port forwarding failed: " + e.Message);
            return 1;
        }
        Thread.Sleep(Timeout.Infinite);
        return 0;
    }

    static bool IsLoopback(string host)
    {
        IPAddress address;
        return host.Equals("localhost", StringComparison.OrdinalIgnoreCase) || (IPAddress.TryParse(host, out address) && IPAddress.IsLoopback(address));
    }

    static void Relay(TcpListener listener, string host, int port)
    {
        while (true)
        {
            TcpClient incoming = listener.AcceptTcpClient();
            Task.Run(() =>
            {
                using (incoming)
                using (TcpClient outgoing = new TcpClient())
                {
                    try
                    {
                        outgoing.Connect(host, port);
                        NetworkStream a = incoming.GetStream(), b = outgoing.GetStream();
                        Task.WaitAny(a.CopyToAsync(b), b.CopyToAsync(a));
                    }
                    catch (Exception)
                    {
                    }
                }
            });
        }
    }
}
