/*
 * Runs remote-control tasks on a non-Solute agent. The Unattended helper adds the stub and plink
 * downloads to the Generic task lines, and TestEnv.Run executes them. The tests then read the
 * output, the stub's log in the working folder, the relayed server port and the key files under
 * the redirected home folder. The constructor redirects the current directory, USERPROFILE and
 * PATH for the test object, and Dispose restores them. Local services are Greeter listeners that
 * send a fixed greeting for the service checks and relays to find. Tunnels are ended by
 * RemoteControlTaskId, which is the task id plus 100.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using dradaria.agent.module.RemoteExecutionModule;
using dradaria.agent.module.tunnel_common;
using RemoteControl;
using Xunit;

namespace RemoteExecution.Tests
{
    /// <summary>
    /// Remote control on an agent that is not a Solute agent: the unattended tasks (stub config,
    /// RemoteControlStub.exe, result file) and the generic ones (cmd.exe | plink.exe reverse tunnel).
    /// </summary>
    public class RemoteControlTests : IDisposable
    {
        /// <summary>
        /// RFB is the greeting a VNC check looks for. SSH starts with SSH-, which the SSH check
        /// accepts and the VNC check rejects.
        /// </summary>
        private const string RFB = "RFB 003.008\n", SSH = "SSH-2.0-stand-in\n";
        private readonly string m_files = TestEnv.TempDir();
        private readonly string m_cwd = TestEnv.TempDir();
        private readonly string m_home = TestEnv.TempDir();
        /// <summary>
        /// Field initializers run before the constructor body, so these capture the directory and
        /// variables before the constructor changes them.
        /// </summary>
        private readonly string m_oldCwd = Environment.CurrentDirectory;
        private readonly string m_oldHome = Environment.GetEnvironmentVariable("USERPROFILE");
        private readonly string m_oldPath = Environment.GetEnvironmentVariable("PATH");
        /// <summary>
        /// A new folder name for each test object keeps the working folders of separate tests
        /// apart.
        /// </summary>
        private readonly string m_folder = "rc-" + Guid.NewGuid().ToString("N");
        private readonly string m_url;

        public RemoteControlTests()
        {
            // The stub and plink.exe are copied to m_files and served at m_url; tasks name them in
            // Files with their digest and length.
            foreach (string program in new[] { "RemoteControlStub.exe", "plink.exe" })
            {
                File.Copy(Path.Combine(TestEnv.StandIns(), program), Path.Combine(m_files, program));
            }
            m_url = TestEnv.Serve(m_files);
            // The working folder C:\<folder> is C:/<folder> under the current one; made beforehand,
            // as the task waits 5 s after creating a folder. The generic tunnel runs in
            // %USERPROFILE%\RemoteControl through cmd.exe, found on PATH.
            Environment.CurrentDirectory = m_cwd;
            Directory.CreateDirectory("C:/" + m_folder);
            Environment.SetEnvironmentVariable("USERPROFILE", m_home);
            // The folder from TestEnv.StandIns() is put ahead of the old PATH, so programs in it
            // are found first.
            Environment.SetEnvironmentVariable("PATH", TestEnv.StandIns() + Path.PathSeparator + m_oldPath);
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = m_oldCwd;
            Environment.SetEnvironmentVariable("USERPROFILE", m_oldHome);
            Environment.SetEnvironmentVariable("PATH", m_oldPath);
            Directory.Delete(m_files, true);
            // C:/<folder> lies under m_cwd, so deleting m_cwd also removes the working folder.
            Directory.Delete(m_cwd, true);
            Directory.Delete(m_home, true);
        }

        [Fact]
        public void ConnectUnattendedVncRunsTheStubWithTheTaskValuesAndRelaysTheServerPort()
        {
            int vncPort = TestEnv.FreePort(), serverPort = TestEnv.FreePort();
            TcpListener vnc = Greeter(vncPort, RFB);
            try
            {
                string output = TestEnv.Run(Unattended(901, "ConnectUnattended", "VNC", vncPort, serverPort, "VncPasswordSetting=SetTemporary"));

                Assert.Contains("Status=0 Message=Remote control session started.", output);
                string log = File.ReadAllText("C:/" + m_folder + "/RemoteControlStub.log");
                // The stub's log must hold each entry as a whole line. RemoteControlTaskId is 1001
                // because Generic adds 100 to the task id 901.
                foreach (string entry in new[] { "RemoteControlTask=ConnectUnattended", "RemoteControlType=VNC", "HostPort=" + vncPort, "RemotePort=" + serverPort,
                    "RemoteControlTaskId=1001", "VNCPasswordSetting=SetTemporary", "FileName2=plink.exe", "ConnectRequired=False", "result=1" })
                {
                    Assert.Contains(entry + Environment.NewLine, log);
                }
                // Reading the server port yields the RFB greeting sent on vncPort, so the tunnel
                // relays the server port to the local service.
                Assert.Equal(RFB, Read(serverPort));
                // The stub executable is removed from the working folder once the task has run.
                Assert.False(File.Exists("C:/" + m_folder + "/RemoteControlStub.exe"));
            }
            finally
            {
                vnc.Stop();
                try
                {
                    // Cleanup uses RemoteControlTaskId 1001; an InvalidOperationException from
                    // Disconnect is ignored so that ShutDown still runs.
                    SSHTunnelManager.Instance.Disconnect(1001);
                }
                catch (InvalidOperationException)
                {
                }
                TunnelManager.Instance.ShutDown("1001");
            }
        }

        [Fact]
        public void DisconnectUnattendedNeedsUninstallVncAndEndsTheTunnelTheConnectLeft()
        {
            int rdpPort = TestEnv.FreePort(), serverPort = TestEnv.FreePort();
            // This greeter sends nothing, because the Remote Desktop task only needs a connection
            // on rdpPort.
            TcpListener rdp = Greeter(rdpPort, "");
            string[] disconnect = Unattended(902, "DisconnectUnattended", "RemoteDesktop", rdpPort, serverPort);
            try
            {
                // Remote Desktop needs the tunnel: the stub leaves plink.exe relaying the server port.
                Assert.Contains("Status=0 Message=Remote control session started.", TestEnv.Run(Unattended(902, "ConnectUnattended", "RemoteDesktop", rdpPort, serverPort)));
                // The TcpClient constructor throws unless the connect left something accepting on
                // serverPort.
                new TcpClient("127.0.0.1", serverPort).Close();

                // Without UninstallVnc the disconnect fails with a missing-parameter message; the
                // next line shows that Later is rejected as an invalid value.
                Assert.Contains("status=Failed message=Parameter is missing: UninstallVnc", TestEnv.Run(disconnect));
                Assert.Contains("Invalid UninstallVnc value: Later", TestEnv.Run(disconnect.Concat(new[] { "UninstallVnc=Later" }).ToArray()));
                Assert.Contains("Status=0 Message=Remote control session started.", TestEnv.Run(disconnect.Concat(new[] { "UninstallVnc=DoNotUninstall" }).ToArray()));
                // The DoNotUninstall disconnect must close the relay; Refused gives it up to 5 s.
                Assert.True(Refused(serverPort));
            }
            finally
            {
                rdp.Stop();
                // A final disconnect with AgentUninstall in finally ends whatever the test left
                // running, followed by ShutDown of 1002.
                TestEnv.Run(disconnect.Concat(new[] { "UninstallVnc=AgentUninstall" }).ToArray());
                TunnelManager.Instance.ShutDown("1002");
            }
        }

        [Fact]
        public void DisconnectUnattendedWritesTheAgentUninstallRequestForTheStub()
        {
            // Ports of 0 suffice because this disconnect uses no service. The UnInstallAgent value
            // must reach the stub's log unchanged.
            string output = TestEnv.Run(Unattended(907, "DisconnectUnattended", "VNC", 0, 0, "UninstallVnc=DoNotUninstall", "UnInstallAgent=True"));

            Assert.Contains("Status=0 Message=Remote control session started.", output);
            Assert.Contains("UnInstallAgent=True" + Environment.NewLine, File.ReadAllText("C:/" + m_folder + "/RemoteControlStub.log"));
        }

        /// <summary>
        /// Two remote targets in one task, each with the stub config. A remote ADMIN$ share is the
        /// folder /&lt;ip&gt;/ADMIN$; the WMI stand-in calls a target 64-bit as this machine is, the
        /// psexec launch when it has a syswow64 folder (names are case-sensitive here), so there
        /// the second target is 32-bit.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void EveryTargetOfATaskStartsTheStubAlsoA32BitOneAfterA64BitOne(bool psexec)
        {
            // The two targets are not this machine. psexec.sh is written beside the test assembly,
            // where PsexecFileName below names it.
            string first = "192.0.2.31", second = "192.0.2.32", psexecFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "psexec.sh");
            // For the second target, SysWOW64 is left out only when psexec is used; Where drops
            // the null entry.
            foreach (string folder in new[] { first + "/ADMIN$/system32", first + "/ADMIN$/SysWOW64", first + "/ADMIN$/syswow64", second + "/ADMIN$/system32", psexec ? null : second + "/ADMIN$/SysWOW64" }.Where(f => f != null))
            {
                // The leading slash places each share at the filesystem root, as /<ip>/ADMIN$/...
                Directory.CreateDirectory("/" + folder);
            }
            // The psexec stand-in (a script: Mono would run a .exe as an assembly) reports the
            // stub's success where the agent copied the stub config on the targets.
            File.WriteAllText(psexecFile, "#!/bin/sh\nfor c in /" + first + "/ADMIN\\$/*/RemoteControlStub.conf /" + second + "/ADMIN\\$/*/RemoteControlStub.conf; do\n  [ -f \"$c\" ] && echo 1 > \"${c%/*}/RemoteControl.rc908\"\ndone\n");
            // chmod +x lets the script start as a program, and WaitForExit ensures the bit is set
            // before the task runs.
            Process.Start("chmod", "+x " + psexecFile).WaitForExit();
            try
            {
                string output;
                using (TestEnv.Settings("IsUsingPsexec", psexec ? "true" : "false", "PsexecFileName", "psexec.sh"))
                {
                    // Both targets share one TargetIPs value, and the empty
                    // RemoteExecutionWorkingDirectory follows the one that Unattended adds.
                    output = TestEnv.Run(Unattended(908, "DisconnectUnattended", "VNC", 0, 0, "UninstallVnc=DoNotUninstall", "TargetIPs=" + first + ";" + second, "RemoteExecutionWorkingDirectory="));
                }

                // Each target must be reported on its own line, with its address as the DeviceURI.
                Assert.Contains("DeviceURI=" + first + " Status=0 Message=Remote control session started.", output);
                Assert.Contains("DeviceURI=" + second + " Status=0 Message=Remote control session started.", output);
            }
            finally
            {
                File.Delete(psexecFile);
                // The root folders are removed whatever the outcome, so the next theory case
                // starts from new folders.
                Directory.Delete("/" + first, true);
                Directory.Delete("/" + second, true);
            }
        }

        [Fact]
        public void GenericVncConnectRelaysTheServerPortUntilTheDisconnect()
        {
            int vncPort = TestEnv.FreePort(), serverPort = TestEnv.FreePort();
            TcpListener vnc = Greeter(vncPort, RFB);
            string disconnected;
            int tunnelsLeft;
            try
            {
                // A generic connect reports Operation completed successfully, not the unattended
                // session message.
                Assert.Contains("Status=0 Message=Operation completed successfully.", TestEnv.Run(Generic(903, "ConnectUnattended", "GenericVNC", vncPort, serverPort)));
                Assert.Equal(RFB, Read(serverPort));
                // The key file is named after RemoteControlTaskId 1003 and lies in RemoteControl
                // under the redirected home folder.
                Assert.True(File.Exists(Path.Combine(m_home, "RemoteControl", "PrivateKey.1003")));
            }
            finally
            {
                // The disconnect runs in finally, so the tunnel ends even when an assertion fails.
                // Its output and ShutDown's result are checked after the block.
                disconnected = TestEnv.Run(Generic(903, "DisconnectUnattended", "GenericVNC", vncPort, serverPort));
                vnc.Stop();
                tunnelsLeft = TunnelManager.Instance.ShutDown("1003");
            }
            Assert.Contains("Status=0 Message=The remote control tunnel was disconnected.", disconnected);
            // ShutDown's int result is expected to be 0 once the disconnect has run.
            Assert.Equal(0, tunnelsLeft);
            Assert.True(Refused(serverPort));
            // The disconnect also deletes the key file.
            Assert.False(File.Exists(Path.Combine(m_home, "RemoteControl", "PrivateKey.1003")));
        }

        /// <summary>Only exactly 0x1 is success; a code not listed, or two bits together, is the stub failure.</summary>
        [Theory]
        [InlineData(0x1u, 0u, "Remote control session started.")]
        [InlineData(0x10u, 1u, "The remote control service could not be started.")]
        [InlineData(0x8000000u, 1u, "Agent failed to launch SSH tunnel.")]
        [InlineData(0x11u, 1u, "The remote control stub failed.")]
        [InlineData(0x0u, 1u, "The remote control stub failed.")]
        public void ProcessRCStatusReturnMapsTheStubCode(uint code, uint status, string message)
        {
            // RemoteControlTask is looked up by name in the module assembly, and its non-public
            // instance method is called through reflection.
            Type task = typeof(RemoteExecutionBase).Assembly.GetType("dradaria.agent.module.RemoteExecutionModule.RemoteControlTask");
            // The second slot receives the out message, because Invoke writes out parameters back
            // into the arguments array.
            object[] arguments = { code, null };

            // Passing true to Activator.CreateInstance allows a non-public constructor.
            object result = task.GetMethod("ProcessRCStatusReturn", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Activator.CreateInstance(task, true), arguments);

            // Example: 0x11 is 0x10 and 0x1 together, so it gets status 1 and the stub failure
            // message, as does 0x0.
            Assert.Equal(status, (uint)result);
            Assert.Equal(message, arguments[1]);
        }

        /// <summary>
        /// SSH needs "SSH-", GenericVNC "RFB", Web any data, Telnet only the connection. The task id
        /// is not safe for cmd.exe, so a service that passes ends in the tunnel failure (201)
        /// before anything starts, one that does not in 999.
        /// </summary>
        [Theory]
        [InlineData("SSH", RFB, "999")]
        [InlineData("SSH", SSH, "201")]
        [InlineData("GenericVNC", SSH, "999")]
        [InlineData("Web", "HTTP/1.1 200 OK\r\n", "201")]
        [InlineData("Telnet", "", "201")]
        public void GenericServiceCheckWantsTheProtocolGreeting(string type, string greeting, string status)
        {
            int port = TestEnv.FreePort();
            TcpListener service = Greeter(port, greeting);
            try
            {
                // RemoteControlTaskId=1004&x is appended after the default 1004, which is why the
                // cleanup below shuts down both ids.
                string output = TestEnv.Run(Generic(904, "ConnectUnattended", type, port, TestEnv.FreePort(), "RemoteControlTaskId=1004&x"));

                // For 999, the expected message is the AG_ERR_REMO_045 text from NLocalMsg
                // followed by the type, such as SSH.
                Assert.Contains("Status=" + status + " Message=" + (status == "999" ? dradaria.agent.framework.util.NLocalMsg.Get_Exception_String("AG_ERR_REMO_045") + type : "The remote control tunnel could not be set up."), output);
            }
            finally
            {
                service.Stop();
                TestEnv.Run(Generic(904, "DisconnectUnattended", type, port, 0));
                TunnelManager.Instance.ShutDown("1004");
                TunnelManager.Instance.ShutDown("1004&x");
            }
        }

        [Theory]
        [InlineData("SshServerUsername=tunnel|x")]
        [InlineData("RemotePort=16000 16001")]
        [InlineData("RemotePort2=16000>x")]
        [InlineData("RemoteControlTaskId=1005%PATH%")]
        public void TunnelArgumentsWithCmdMetacharactersAreRefused(string unsafeParameter)
        {
            int vncPort = TestEnv.FreePort();
            TcpListener vnc = Greeter(vncPort, RFB);
            try
            {
                // Each case puts one cmd metacharacter into a tunnel argument: a pipe, a space, a
                // redirection, or a %...% expansion.
                string output = TestEnv.Run(Generic(905, "ConnectUnattended", "GenericVNC", vncPort, TestEnv.FreePort(), unsafeParameter));

                // The task refuses with 201 before any key is written: either the RemoteControl
                // folder is missing, or it holds no PrivateKey.* file.
                Assert.Contains("Status=201 Message=The remote control tunnel could not be set up.", output);
                Assert.False(Directory.Exists(Path.Combine(m_home, "RemoteControl")) && Directory.GetFiles(Path.Combine(m_home, "RemoteControl"), "PrivateKey.*").Any());
            }
            finally
            {
                vnc.Stop();
                TestEnv.Run(Generic(905, "DisconnectUnattended", "GenericVNC", vncPort, 0));
                TunnelManager.Instance.ShutDown("1005");
                TunnelManager.Instance.ShutDown("1005%PATH%");
            }
        }

        /// <summary>Every connect takes a slot, also one that fails; only a disconnect frees it.</summary>
        [Fact]
        public void ConnectsBeyondSOLIDERMaxThreadsFailUntilADisconnect()
        {
            int port = TestEnv.FreePort();
            TcpListener vnc = Greeter(port, RFB);
            // The greeter sends RFB rather than SSH-, so each SSH connect ends in 999 while still
            // taking a slot.
            string[] connect = Generic(906, "ConnectUnattended", "SSH", port, TestEnv.FreePort());
            string[] disconnect = Generic(906, "DisconnectUnattended", "SSH", port, 0);
            int taken = 0;
            try
            {
                string output;
                // Connects until one is turned away with status=Failed, counting the 999 results
                // in taken. The cap of 100 bounds the loop, and if no refusal came the assertion
                // below fails.
                while (!(output = TestEnv.Run(connect)).Contains("status=Failed") && taken < 100)
                {
                    Assert.Contains("Status=999", output);
                    taken++;
                }
                Assert.Contains("status=Failed message=Too many remote control sessions are running; try again later.", output);

                // One disconnect frees one slot, so the next connect gets 999 again instead of the
                // refusal.
                TestEnv.Run(disconnect);
                Assert.Contains("Status=999", TestEnv.Run(connect));
            }
            finally
            {
                vnc.Stop();
                // Running the disconnect taken times frees every slot: the disconnect above freed
                // one, and the connect after it took that slot again.
                for (int i = 0; i < taken; i++)
                {
                    TestEnv.Run(disconnect);
                }
                TunnelManager.Instance.ShutDown("1006");
            }
        }

        private string[] Unattended(int id, string rcTask, string type, int hostPort, int serverPort, params string[] more)
        {
            // Adds the working folder C:\<folder> to the Generic lines, plus a Files entry listing
            // the stub and plink.exe, each with its digest and length from m_files, joined by &.
            string stub = Path.Combine(m_files, "RemoteControlStub.exe"), plink = Path.Combine(m_files, "plink.exe");
            return Generic(id, rcTask, type, hostPort, serverPort, new[]
            {
                "RemoteExecutionWorkingDirectory=C:\\" + m_folder,
                "Files=[Digest=" + TestEnv.Digest(stub) + "|FileType=Executable|Length=" + new FileInfo(stub).Length + "|Name=RemoteControlStub.exe & Digest="
                    + TestEnv.Digest(plink) + "|FileType=Executable|Length=" + new FileInfo(plink).Length + "|Name=plink.exe]"
            }.Concat(more).ToArray());
        }

        private string[] Generic(int id, string rcTask, string type, int hostPort, int serverPort, params string[] more)
        {
            // RemoteControlTaskId is id + 100, so 903 gives 1003, the id used for key files and
            // cleanup. The entries in more come after these, so a key repeated there appears
            // twice.
            return new[]
            {
                "TaskID=" + id, "TargetIPs=127.0.0.1", "RemoteExecutionType=RemoteControl", "RemoteControlTask=" + rcTask,
                "RemoteControlType=" + type, "RemoteControlTaskId=" + (id + 100), "UniqueID=rc" + id, "RemoteExecutionTimeout=30",
                "RemoteExecutionDownloadServerPath=" + m_url, "TargetIp4Address=127.0.0.1", "HostPort=" + hostPort,
                "RemotePort=" + serverPort, "SshServerUsername=tunnel"
            }.Concat(more).ToArray();
        }

        /// <summary>A service on 127.0.0.1:port that sends each client the greeting and hangs up.</summary>
        private static TcpListener Greeter(int port, string greeting)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            // The thread is a background thread, so it does not keep the test process alive.
            new Thread(() =>
            {
                // Stopping the listener makes AcceptTcpClient throw a SocketException, which ends
                // the loop and the thread.
                try
                {
                    while (true)
                    {
                        // Each client gets the greeting and is then closed by the using block, so
                        // a reader sees the end of the stream right after it.
                        using (TcpClient client = listener.AcceptTcpClient())
                        {
                            // greeting.Length is also the byte count, because ASCII uses one byte
                            // per character; an empty greeting only accepts and closes.
                            client.GetStream().Write(Encoding.ASCII.GetBytes(greeting), 0, greeting.Length);
                        }
                    }
                }
                catch (SocketException)
                {
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        private static string Read(int port)
        {
            // ReadToEnd returns when the far end closes; the 5 s ReceiveTimeout turns a silent
            // connection into an exception instead of a hang.
            using (TcpClient client = new TcpClient("127.0.0.1", port) { ReceiveTimeout = 5000 })
            {
                return new StreamReader(client.GetStream()).ReadToEnd();
            }
        }

        /// <summary>True once nothing listens on the port any more (waits up to 5 s).</summary>
        private static bool Refused(int port)
        {
            // Tries to connect every 100 ms. The first refused attempt returns true, and still
            // connecting after 5 s returns false.
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < 5000)
            {
                try
                {
                    new TcpClient("127.0.0.1", port).Close();
                    Thread.Sleep(100);
                }
                catch (SocketException)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
