using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Reflection;
using System.Net.Sockets;
using System.Threading;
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

        /// <summary>The checkout's root folder.</summary>
        public static string RepoRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd('/', '\\'));
            }
            return dir;
        }

        /// <summary>The folder of the built stand-in programs (RemoteExecStub.EXE, …).</summary>
        public static string StandIns()
        {
            return Path.Combine(RepoRoot(), "stubs", "programs", "bin", "Debug");
        }

        /// <summary>The SHA-1 digest of a file as a task carries it.</summary>
        public static string Digest(string path)
        {
            using (System.Security.Cryptography.SHA1 sha1 = System.Security.Cryptography.SHA1.Create())
            {
                return BitConverter.ToString(sha1.ComputeHash(File.ReadAllBytes(path))).Replace("-", "").ToLowerInvariant();
            }
        }

        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Serves the files of a folder over HTTP on 127.0.0.1, as the management server's download
        /// folder; returns the base URL. The server lives as long as the test process.
        /// </summary>
        public static string Serve(string folder)
        {
            HttpListener listener = new HttpListener();
            string url = "http://127.0.0.1:" + FreePort() + "/";
            listener.Prefixes.Add(url);
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context = listener.GetContext();
                    string path = Path.Combine(folder, Uri.UnescapeDataString(context.Request.Url.AbsolutePath.TrimStart('/')));
                    if (File.Exists(path))
                    {
                        byte[] content = File.ReadAllBytes(path);
                        context.Response.OutputStream.Write(content, 0, content.Length);
                    }
                    else
                    {
                        context.Response.StatusCode = 404;
                    }
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
            return url;
        }

        /// <summary>Writes the task file and runs the start program on it; returns what it printed.</summary>
        public static string Run(params string[] taskLines)
        {
            string dir = TempDir();
            string taskFile = Path.Combine(dir, "task.txt");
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
                Directory.Delete(dir, true);
            }
            return output.ToString();
        }

        /// <summary>Sets appSettings values for the test's duration; dispose to restore them.</summary>
        public static IDisposable Settings(params string[] keyValues)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            for (int i = 0; i < keyValues.Length; i += 2)
            {
                values[keyValues[i]] = keyValues[i + 1];
            }
            return new Restore(Set(values));
        }

        /// <summary>Writes the values into the program's config file; returns the ones they replace.</summary>
        private static Dictionary<string, string> Set(Dictionary<string, string> values)
        {
            ExeConfigurationFileMap file = new ExeConfigurationFileMap { ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile };
            Configuration config = ConfigurationManager.OpenMappedExeConfiguration(file, ConfigurationUserLevel.None);
            Dictionary<string, string> old = new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> setting in values)
            {
                KeyValueConfigurationElement element = config.AppSettings.Settings[setting.Key];
                old[setting.Key] = element == null ? null : element.Value;
                config.AppSettings.Settings.Remove(setting.Key);
                if (setting.Value != null)
                {
                    config.AppSettings.Settings.Add(setting.Key, setting.Value);
                }
            }
            config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");
            Reload();
            return old;
        }

        /// <summary>
        /// Drops the configuration read so far: under Mono RefreshSection keeps serving the copy
        /// read first.
        /// </summary>
        private static void Reload()
        {
            object system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.Static | BindingFlags.NonPublic)?.GetValue(null);
            system?.GetType().GetField("cfg", BindingFlags.Instance | BindingFlags.NonPublic)?.SetValue(system, null);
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
                Set(m_old);
            }
        }
    }
}
