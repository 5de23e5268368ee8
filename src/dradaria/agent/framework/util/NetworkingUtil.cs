/*
 * Checks whether a TCP service answers by opening a connection and then disposing it at once,
 * waiting at most a fixed time. Failures of any kind come back as false with a message, never as
 * an exception.
 */
using System;
using System.Net.Sockets;

namespace dradaria.agent.framework.util
{
    public static class NetworkingUtil
    {
        /// <summary>
        /// Covers only the connect step, since nothing is sent or read.
        /// </summary>
        private const int CONNECT_TIMEOUT_MS = 5000;

        /// <summary>
        /// True when a TCP connection to host:port opens within the timeout; otherwise false with
        /// error saying what failed.
        /// </summary>
        public static bool checkIfApplicationIsAccesible(string host, int port, out string error)
        {
            error = String.Empty;
            try
            {
                using (TcpClient client = new TcpClient())
                {
                    IAsyncResult connecting = client.BeginConnect(host, port, null, null);
                    if (!connecting.AsyncWaitHandle.WaitOne(CONNECT_TIMEOUT_MS))
                    {
                        error = String.Format("Connecting to {0}:{1} timed out after {2} ms.", host, port, CONNECT_TIMEOUT_MS);
                        return false;
                    }
                    // EndConnect rethrows a refused or unreachable connection as a
                    // SocketException, which the catch below turns into the error text.
                    client.EndConnect(connecting);
                    return true;
                }
            }
            catch (Exception e)
            {
                error = String.Format("Cannot connect to {0}:{1}: {2}", host, port, e.Message);
                return false;
            }
        }
    }
}
