// Stand-in for starting a process on a Windows host through WMI. There is only this machine, so
// the program starts here. For another host the program is taken from that host's folder tree
// (under MONO_IOMAP=all \\host\share is /host/share): a path in its Windows folder (the registry's
// SystemRoot) from its ADMIN$ share, another drive path C:\x from \\host\C$\x, and a bare program
// name from ADMIN$\system32, ADMIN$\SysWOW64 or ADMIN$, else from the PATH.
using System;
using System.Diagnostics;
using System.IO;
using dradaria.agent.framework.util;

namespace dradaria.agent.framework.wmi.common
{
    public class ProcessCommand
    {
        private static readonly AgentLog Logger = new AgentLog(log4net.LogManager.GetLogger(typeof(ProcessCommand)));

        private readonly WMIConnection m_connection;

        public ProcessCommand(WMIConnection connection)
        {
            m_connection = connection;
        }

        /// <summary>
        /// Starts commandLine (a program, in quotes when it holds spaces, then its arguments) and
        /// returns without waiting for it. Throws when the program cannot be started.
        /// </summary>
        public void CreateProcess(string commandLine)
        {
            m_connection.EnsureConnected();
            string line = commandLine.Trim();
            bool quoted = line.StartsWith("\"");
            int end = quoted ? line.IndexOf('"', 1) : line.IndexOf(' ');
            if (end < 0)
            {
                end = line.Length;
            }
            string program = quoted ? line.Substring(1, end - 1) : line.Substring(0, end);
            string arguments = end < line.Length ? line.Substring(end + 1).Trim() : "";

            if (!m_connection.IsLocal)
            {
                program = OnTarget(program);
            }

            ProcessStartInfo start = new ProcessStartInfo(program, arguments);
            start.UseShellExecute = false;
            if (File.Exists(FileIOHelper.NativePath(program)))
            {
                start.FileName = Path.GetFullPath(FileIOHelper.NativePath(program));
                start.WorkingDirectory = Path.GetDirectoryName(start.FileName);
            }
            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat("CreateProcess on {0}: {1} {2}", m_connection.HostName, start.FileName, arguments);
            }
            Process.Start(start).Dispose();
        }

        private string OnTarget(string program)
        {
            string share = @"\\" + m_connection.HostName + @"\";
            string systemRoot = new RegistryCommand(m_connection).GetData("HKEY_LOCAL_MACHINE",
                @"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "SystemRoot", "GetStringValue").DataValue;
            if (!String.IsNullOrEmpty(systemRoot) &&
                program.StartsWith(systemRoot.TrimEnd('\\') + @"\", StringComparison.OrdinalIgnoreCase))
            {
                return share + "ADMIN$" + program.Substring(systemRoot.TrimEnd('\\').Length);
            }
            if (program.Length > 2 && program[1] == ':')
            {
                return share + program[0] + "$" + program.Substring(2);
            }
            if (program.IndexOf('\\') < 0)
            {
                foreach (string folder in new string[] { @"ADMIN$\system32\", @"ADMIN$\SysWOW64\", @"ADMIN$\" })
                {
                    foreach (string name in new string[] { program, program + ".exe" })
                    {
                        if (File.Exists(FileIOHelper.NativePath(share + folder + name)))
                        {
                            return share + folder + name;
                        }
                    }
                }
            }
            return program;
        }
    }
}
