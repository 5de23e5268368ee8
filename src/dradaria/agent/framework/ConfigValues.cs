using System;
using System.Configuration;

namespace dradaria.agent.framework
{
    /// <summary>
    /// Reads the agent's settings (appSettings of the program's config file) on every call,
    /// so a refreshed settings section is seen at once.
    /// </summary>
    internal static class ConfigValues
    {
        public static string Get(string key, string defaultValue)
        {
            string value = ConfigurationManager.AppSettings[key];
            return value ?? defaultValue;
        }

        public static int GetInt(string key, int defaultValue)
        {
            int value;
            return int.TryParse(Get(key, null), out value) ? value : defaultValue;
        }

        public static bool GetBool(string key, bool defaultValue)
        {
            bool value;
            return bool.TryParse(Get(key, null), out value) ? value : defaultValue;
        }
    }
}
