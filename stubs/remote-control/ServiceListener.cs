// Stand-in for the network side of a remote-control product's service (the VNC server, the RSM
// service): a listener on 127.0.0.1 that greets each client with the product's banner and keeps
// the connection until the client leaves or the service stops.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace RemoteControl
{
    internal class ServiceListener
    {
        private readonly TcpListener m_listener;
        private readonly byte[] m_greeting;
        private readonly List<TcpClient> m_clients = new List<TcpClient>();

        /// <summary>Starts listening; throws a SocketException when the port is taken.</summary>
        public ServiceListener(int port, string greeting) : this(port, Encoding.ASCII.GetBytes(greeting))
        {
            Start();
        }

        /// <summary>A listener that serves each client as Serve does.</summary>
        protected ServiceListener(int port, byte[] greeting)
        {
            m_greeting = greeting;
            m_listener = new TcpListener(IPAddress.Loopback, port);
            m_listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
        }

        protected void Start()
        {
            m_listener.Start();
            Thread thread = new Thread(Accept);
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>Stops listening and drops the connected clients.</summary>
        public void Stop()
        {
            m_listener.Stop();
            lock (m_clients)
            {
                foreach (TcpClient client in m_clients)
                {
                    client.Close();
                }
                m_clients.Clear();
            }
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = m_listener.AcceptTcpClient();
                    Track(client);
                    ThreadPool.QueueUserWorkItem(state => Serve(client));
                }
            }
            catch (SocketException)
            {
                // stopped
            }
            catch (ObjectDisposedException)
            {
            }
        }

        /// <summary>Greets the client and keeps the connection until the client leaves.</summary>
        protected virtual void Serve(TcpClient client)
        {
            try
            {
                NetworkStream stream = client.GetStream();
                stream.Write(m_greeting, 0, m_greeting.Length);
                byte[] buffer = new byte[1024];
                while (stream.Read(buffer, 0, buffer.Length) > 0)
                {
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            finally
            {
                Drop(client);
            }
        }

        protected void Track(TcpClient client)
        {
            lock (m_clients)
            {
                m_clients.Add(client);
            }
        }

        protected void Drop(TcpClient client)
        {
            client.Close();
            lock (m_clients)
            {
                m_clients.Remove(client);
            }
        }
    }
}
