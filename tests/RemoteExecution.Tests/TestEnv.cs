using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using dradaria.agent.module.RemoteExecutionModule;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RemoteExecution.Tests
{
    /// <summary>Runs task files through the start program and changes settings for a test.</summary>
    internal static class TestEnv
    {
        public static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "re-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Writes the task file and runs the start program on it; returns what it printed.</summary>
        public static string Run(params string[] taskLines)
        {
            string taskFile = Path.Combine(TempDir(), "task.txt");
            File.WriteAllLines(taskFile, taskLines);
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                Program.Main(new string[] { taskFile });
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        /// <summary>Sets appSettings values for the test's duration; dispose to restore them.</summary>
        public static IDisposable Settings(params string[] keyValues)
        {
            Dictionary<string, string> old = new Dictionary<string, string>();
            for (int i = 0; i < keyValues.Length; i += 2)
            {
                old[keyValues[i]] = ConfigurationManager.AppSettings[keyValues[i]];
                Set(keyValues[i], keyValues[i + 1]);
            }
            return new Restore(old);
        }

        private static void Set(string key, string value)
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            config.AppSettings.Settings.Remove(key);
            if (value != null)
            {
                config.AppSettings.Settings.Add(key, value);
            }
            config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");
        }

        private class Restore : IDisposable
        {
            private readonly Dictionary<string, string> m_old;

            public Restore(Dictionary<string, string> old)
            {
                m_old = old;
            }

            public void Dispose()
            {
                foreach (KeyValuePair<string, string> setting in m_old)
                {
                    Set(setting.Key, setting.Value);
                }
            }
        }
    }
}
