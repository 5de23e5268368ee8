// Stand-in for the WMI registry provider of a Windows host: every host's registry is this
// machine's Microsoft.Win32.Registry (Mono keeps it in files), reached after the connection's
// account check.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using Microsoft.Win32;

namespace dradaria.agent.framework.wmi.common
{
    /// <summary>A value read from the registry; DataValue is null when there is none.</summary>
    public class RegistryData
    {
        public RegistryData(string dataValue)
        {
            DataValue = dataValue;
        }

        public string DataValue { get; private set; }
    }

    public class RegistryCommand
    {
        private readonly WMIConnection m_connection;

        public RegistryCommand(WMIConnection connection)
        {
            m_connection = connection;
        }

        /// <summary>Throws when the key or value does not exist.</summary>
        public void DeleteValue(string hive, string key, string valueName)
        {
            using (RegistryKey registryKey = OpenKey(hive, key, true))
            {
                if (registryKey == null)
                {
                    throw new IOException(String.Format(@"Registry key {0}\{1} not found.", hive, key));
                }
                registryKey.DeleteValue(valueName);
            }
        }

        /// <summary>
        /// Reads a value with the provider method named (GetStringValue, GetExpandedStringValue,
        /// GetDWORDValue or GetQWORDValue). DataValue is null when the key or value is missing or
        /// has another type than the method reads.
        /// </summary>
        public RegistryData GetData(string hive, string key, string valueName, string method)
        {
            RegistryValueKind kind;
            switch (method)
            {
                case "GetStringValue": kind = RegistryValueKind.String; break;
                case "GetExpandedStringValue": kind = RegistryValueKind.ExpandString; break;
                case "GetDWORDValue": kind = RegistryValueKind.DWord; break;
                case "GetQWORDValue": kind = RegistryValueKind.QWord; break;
                default: throw new ArgumentException("Unsupported registry method: " + method);
            }

            using (RegistryKey registryKey = OpenKey(hive, key, false))
            {
                object value = registryKey == null ? null :
                    registryKey.GetValue(valueName, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                if (value == null || registryKey.GetValueKind(valueName) != kind)
                {
                    return new RegistryData(null);
                }
                return new RegistryData(Convert.ToString(value, CultureInfo.InvariantCulture));
            }
        }

        /// <summary>Reads a string value; throws when it is missing.</summary>
        public string GetStringValue(string hive, string key, string valueName)
        {
            string value = GetData(hive, key, valueName, "GetStringValue").DataValue;
            if (value == null)
            {
                throw new IOException(String.Format(@"Registry string value {0}\{1}\{2} not found.", hive, key, valueName));
            }
            return value;
        }

        /// <summary>
        /// The names of the key's direct subkeys. A missing key gives an empty list when
        /// ignoreMissing is set and throws otherwise.
        /// </summary>
        public ArrayList ListSubKeys(string hive, string key, bool ignoreMissing)
        {
            using (RegistryKey registryKey = OpenKey(hive, key, false))
            {
                if (registryKey == null)
                {
                    if (ignoreMissing)
                    {
                        return new ArrayList();
                    }
                    throw new IOException(String.Format(@"Registry key {0}\{1} not found.", hive, key));
                }
                return new ArrayList(registryKey.GetSubKeyNames());
            }
        }

        private RegistryKey OpenKey(string hive, string key, bool writable)
        {
            m_connection.EnsureConnected();
            RegistryKey root;
            switch (hive.ToUpperInvariant())
            {
                case "HKEY_LOCAL_MACHINE": root = Registry.LocalMachine; break;
                case "HKEY_CURRENT_USER": root = Registry.CurrentUser; break;
                case "HKEY_USERS": root = Registry.Users; break;
                case "HKEY_CLASSES_ROOT": root = Registry.ClassesRoot; break;
                default: throw new ArgumentException("Unknown registry hive: " + hive);
            }
            return root.OpenSubKey(key, writable);
        }
    }
}
