// Stand-in for the Remote Support Manager product on this machine: its version is the one its
// installer records under the uninstall registry key (Microsoft.Win32.Registry, kept in files by
// Mono), it never holds a licence, its configuration goes to RSMConfig.ini in the agent's cache
// folder, and its service is a listener on 127.0.0.1 (setting RSMPort) greeting "RSM <version>".
using System;
using System.IO;
using Microsoft.Win32;
using dradaria.agent.framework;
using dradaria.agent.framework.util;

namespace RemoteControl
{
    public class RSMInterface
    {
        public enum RSMService
        {
            RSM
        }

        private const string DISPLAY_NAME = "Remote Support Manager";
        private static readonly string[] UNINSTALL_KEYS =
        {
            @"Software\Microsoft\Windows\CurrentVersion\Uninstall",
            @"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall"
        };

        private static readonly RSMInterface instanceUsingCacheDirectory = new RSMInterface(
            Path.Combine(new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.FullName, Keys.AgentCacheDirectory));

        private readonly string m_directory;
        private readonly object m_lock = new object();
        private ServiceListener m_service;

        private RSMInterface(string directory)
        {
            m_directory = directory;
        }

        public static RSMInterface InstanceUsingCacheDirectory
        {
            get { return instanceUsingCacheDirectory; }
        }

        /// <summary>The installed version; 0.0 when the product is not installed.</summary>
        public Version GetVersion()
        {
            foreach (string path in UNINSTALL_KEYS)
            {
                using (RegistryKey uninstall = Registry.LocalMachine.OpenSubKey(path))
                {
                    if (uninstall == null)
                    {
                        continue;
                    }
                    foreach (string name in uninstall.GetSubKeyNames())
                    {
                        using (RegistryKey product = uninstall.OpenSubKey(name))
                        {
                            Version version;
                            if (product != null && DISPLAY_NAME.Equals(product.GetValue("DisplayName")) &&
                                Version.TryParse(Convert.ToString(product.GetValue("DisplayVersion")), out version))
                            {
                                return version;
                            }
                        }
                    }
                }
            }
            return new Version(0, 0);
        }

        /// <summary>The stand-in product never holds a licence.</summary>
        public bool IsLicensed()
        {
            return false;
        }

        public void SetConfiguration(RSMConfigOptions options, string configuration)
        {
            Directory.CreateDirectory(m_directory);
            INIFileHelper ini = new INIFileHelper(Path.Combine(m_directory, "RSMConfig.ini"));
            ini.WriteValue("Configuration", "Options", options.ToString());
            ini.WriteValue("Configuration", "Value", configuration);
        }

        /// <summary>Stops and starts the service; throws when the product is not installed.</summary>
        public void ReStartService(RSMService service)
        {
            Version version = GetVersion();
            if (version.Equals(new Version(0, 0)))
            {
                throw new InvalidOperationException(DISPLAY_NAME + " is not installed.");
            }
            lock (m_lock)
            {
                if (m_service != null)
                {
                    m_service.Stop();
                }
                m_service = new ServiceListener(ConfigValues.GetInt("RSMPort", 5960), "RSM " + version + "\n");
            }
        }

        /// <summary>Starts the service unless it runs.</summary>
        internal void EnsureRunning()
        {
            lock (m_lock)
            {
                if (m_service == null)
                {
                    ReStartService(RSMService.RSM);
                }
            }
        }

        /// <summary>True when the RSM service greets on port of this machine.</summary>
        public bool CheckConnectivity(int port)
        {
            return RCUtil.TestAvailablility(port, "RSM");
        }
    }
}
