// Stand-in for Intel's IMR/IDER library (IDE redirection of a floppy and a CD-ROM image to an
// Intel AMT device). It keeps the clients and their redirection sessions in memory, accepts only
// devices on this machine and the AMT account of the settings, and needs both images to exist.
using System;
using System.Collections.Generic;
using System.IO;
using dradaria.agent.framework;
using dradaria.agent.framework.util;

namespace dradaria.agent.module.probeserver
{
    public static class IDERWrapper
    {
        public enum IMRResult
        {
            IMR_RESULT_SUCCESS = 0,
            IMR_RESULT_INVALID_CLIENT,
            IMR_RESULT_AUTH_FAILED,
            IMR_RESULT_IMAGE_NOT_FOUND,
            IMR_RESULT_DEVICE_ALREADY_REGISTERED
        }

        private class Client
        {
            public string Host;
            public bool Connected;
            public bool Enabled;
        }

        private static readonly List<Client> s_clients = new List<Client>();

        /// <summary>
        /// The client id of the device host (the same id for a host already added);
        /// UInt32.MaxValue when the host is not a device on this machine.
        /// </summary>
        public static uint AddClient(string host)
        {
            if (String.IsNullOrEmpty(host) || !Utility.IsLocalHost(host))
            {
                return UInt32.MaxValue;
            }
            lock (s_clients)
            {
                int id = s_clients.FindIndex(c => String.Equals(c.Host, host, StringComparison.OrdinalIgnoreCase));
                if (id < 0)
                {
                    s_clients.Add(new Client { Host = host });
                    id = s_clients.Count - 1;
                }
                return (uint)id;
            }
        }

        /// <summary>
        /// Opens the redirection session of drive0 (floppy) and drive1 (CD-ROM); a device can hold
        /// one session, so a second connect gives IMR_RESULT_DEVICE_ALREADY_REGISTERED until
        /// IDERDisconnect.
        /// </summary>
        public static IMRResult IDERConnect(uint clientId, string userName, string password, string drive0, string drive1, int timeout)
        {
            lock (s_clients)
            {
                Client client = Find(clientId);
                if (client == null)
                {
                    return IMRResult.IMR_RESULT_INVALID_CLIENT;
                }
                if (client.Connected)
                {
                    return IMRResult.IMR_RESULT_DEVICE_ALREADY_REGISTERED;
                }
                if (userName != CredentialsConfig.Instance.AMTUserName || password != CredentialsConfig.Instance.AMTPassword)
                {
                    return IMRResult.IMR_RESULT_AUTH_FAILED;
                }
                if (!ImageExists(drive0) || !ImageExists(drive1))
                {
                    return IMRResult.IMR_RESULT_IMAGE_NOT_FOUND;
                }
                client.Connected = true;
                return IMRResult.IMR_RESULT_SUCCESS;
            }
        }

        public static void IDERDisconnect(uint clientId)
        {
            lock (s_clients)
            {
                Client client = Find(clientId);
                if (client != null)
                {
                    client.Connected = false;
                    client.Enabled = false;
                }
            }
        }

        /// <summary>Makes the device use the redirected drives; throws without a session.</summary>
        public static void SetDeviceStateToEnabled(uint clientId)
        {
            lock (s_clients)
            {
                Client client = Find(clientId);
                if (client == null || !client.Connected)
                {
                    throw new InvalidOperationException("No IDER session for client " + clientId);
                }
                client.Enabled = true;
            }
        }

        public static string GetErrorString(IMRResult result)
        {
            switch (result)
            {
                case IMRResult.IMR_RESULT_SUCCESS: return "Success.";
                case IMRResult.IMR_RESULT_INVALID_CLIENT: return "Unknown client.";
                case IMRResult.IMR_RESULT_AUTH_FAILED: return "The device refused the user name or password.";
                case IMRResult.IMR_RESULT_IMAGE_NOT_FOUND: return "A drive image was not found.";
                case IMRResult.IMR_RESULT_DEVICE_ALREADY_REGISTERED: return "The device already has a redirection session.";
                default: return result.ToString();
            }
        }

        private static Client Find(uint clientId)
        {
            return clientId < s_clients.Count ? s_clients[(int)clientId] : null;
        }

        private static bool ImageExists(string path)
        {
            return File.Exists(FileIOHelper.NativePath(path)) || Directory.Exists(FileIOHelper.NativePath(path));
        }
    }
}
