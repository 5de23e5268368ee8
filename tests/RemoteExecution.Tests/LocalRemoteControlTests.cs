/*
 * Exercises the local remote-control tasks end to end. The Task and Installation helpers write
 * key=value task lines, TestEnv.Run executes them, and the tests check the reported Status and
 * Message along with the state left in TunnelManager, RCConfig and the ports. Ports come from
 * TestEnv.FreePort, and local services are loopback listeners from Listen. Most connect tests run
 * once with nothing listening and again with a listener, to see both outcomes. Tunnels are ended
 * in finally blocks through EndTunnels, keyed by the task id, so a failed assertion does not leave
 * a tunnel open for later tests.
 */
using System;
using System.Collections;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using dradaria.agent.framework.serverproxy;
using dradaria.agent.module.RemoteExecutionModule;
using dradaria.agent.module.RemoteExecutionModule.LocalRC;
using dradaria.agent.module.tunnel_common;
using Microsoft.Win32;
using RemoteControl;
using Xunit;

namespace RemoteExecution.Tests
{
    /// <summary>Remote control on a Solute agent: the local connection, RSM installation and disconnect tasks.</summary>
    public class LocalRemoteControlTests
    {
        [Fact]
        public void RemoteDesktopConnectNeedsTheServiceThenDisconnectEndsRelayAndTunnels()
        {
            // rdpPort is where the task looks for the local service; serverPort is checked to
            // accept connections only while the tunnel is up.
            int rdpPort = TestEnv.FreePort(), serverPort = TestEnv.FreePort();
            string[] connect = Task(301, "RemoteDesktop", rdpPort, serverPort);
            using (TestEnv.Settings("DeployType", "Solute"))
            {
                // Nothing listens on rdpPort yet, so the connect must fail with status 999 and the
                // RDP connect error text.
                Assert.Contains("Status=999 Message=" + LocalRCConnectionTask.RDP_APPLICATION_CONNECT_ERROR, TestEnv.Run(connect));

                // With a listener on rdpPort the same task lines now succeed; the listener never
                // sends any data.
                TcpListener rdp = Listen(rdpPort);
                try
                {
                    Assert.Contains("Status=0 Message=The SSH tunnel is up", TestEnv.Run(connect));
                    Assert.True(TunnelManager.Instance.isAlternativeTunnelActive(301));
                    // The TcpClient constructor throws unless something accepts on serverPort, so
                    // this proves the relay is open before the disconnect runs.
                    new TcpClient("127.0.0.1", serverPort).Close();

                    // The disconnect reuses the connect lines, with a second RemoteControlTask
                    // entry appended after the first.
                    string output = TestEnv.Run(connect.Concat(new[] { "RemoteControlTask=DisconnectUnattended" }).ToArray());

                    Assert.Contains("Status=0 Message=Tunnel disconnected.", output);
                    Assert.False(TunnelManager.Instance.isAlternativeTunnelActive(301));
                    // After the disconnect the server port must refuse connections.
                    Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", serverPort));
                }
                finally
                {
                    rdp.Stop();
                    EndTunnels(301);
                }
            }
        }

        [Fact]
        public void VncConnectWithAnotherPasswordUpdatesTheIniAndRestartsTheService()
        {
            int vncPort = TestEnv.FreePort(), serverPort = TestEnv.FreePort();
            // For this test only, the VNC service listens on vncPort and keeps its files in a new
            // temporary folder; the settings object is disposed at the end of the block.
            using (TestEnv.Settings("DeployType", "Solute", "UseNewVNC", "true", "VNCPort", vncPort.ToString(), "RemoteControlFolder", TestEnv.TempDir()))
            {
                // Prepares the service before the task runs: RDP kicking is switched on, the
                // stored password is set to old, and the service is started so that a session can
                // be opened on vncPort.
                VNCInterface.SetKickRDP(true);
                RCConfig.Instance.VNCPassword = "old";
                VNCInterface.StartService();
                // This session is opened before the task runs; the ReceiveTimeout makes the later
                // ReadToEnd throw rather than hang if the service never closes it.
                TcpClient session = new TcpClient("127.0.0.1", vncPort) { ReceiveTimeout = 5000 };
                try
                {
                    // VncEncryptedPassword carries the Base64 of the UTF-8 bytes of new, which
                    // differs from the stored old and so must change the configuration.
                    string output = TestEnv.Run(Task(302, "VNC", vncPort, serverPort, "VncEncryptedPassword=" + Convert.ToBase64String(Encoding.UTF8.GetBytes("new"))));

                    Assert.Contains("Status=0 Message=The SSH tunnel is up", output);
                    Assert.Equal("new", RCConfig.Instance.VNCPassword);
                    // The stop dropped the session opened before; the service answers again.
                    Assert.Equal("RFB 003.008\n", new StreamReader(session.GetStream()).ReadToEnd());
                    Assert.True(VNCInterface.CheckConnectivity(vncPort));
                }
                finally
                {
                    session.Close();
                    // Stopping the service in finally keeps it from holding vncPort after the
                    // test.
                    VNCInterface.StopService();
                    EndTunnels(302);
                }
            }
        }

        [Fact]
        public void RsmInstallReportsTheVersionConnectOpensTheTunnelUninstallRemovesIt()
        {
            string folder = TestEnv.TempDir();
            // The setup and uninstall programs are copied into a private folder and served at the
            // URL from TestEnv.Serve, where the installation tasks download them.
            File.Copy(Path.Combine(TestEnv.StandIns(), "RSMSetup.exe"), Path.Combine(folder, "RSMSetup.exe"));
            File.Copy(Path.Combine(TestEnv.StandIns(), "RSMUninstall.exe"), Path.Combine(folder, "RSMUninstall.exe"));
            string url = TestEnv.Serve(folder);
            int rsmPort = TestEnv.FreePort(), serverPort = TestEnv.FreePort();
            using (TestEnv.Settings("DeployType", "Solute", "RSMPort", rsmPort.ToString()))
            {
                try
                {
                    Assert.Contains("Status=0 Message=VERSION:9.1.0.7", TestEnv.Run(Installation(303, "InstScriptLogic", folder, url, "RSMSetup.exe", "CommandLine=9.1.0.7")));

                    // Not licensed: the licence configuration is applied and the service restarted.
                    Assert.Contains("Status=0 Message=The SSH tunnel is up", TestEnv.Run(Task(304, "Remote Support Manager", rsmPort, serverPort)));
                    Assert.True(RCUtil.TestAvailablility(rsmPort, "RSM 9.1.0.7"));

                    Assert.Contains("Status=0 Message=Remote Support Manager removal completed.", TestEnv.Run(Installation(305, "UnInstScriptLogic", folder, url, "RSMUninstall.exe")));
                    // After removal, the version read through InstanceUsingCacheDirectory is 0.0.
                    Assert.Equal(new Version(0, 0), RSMInterface.InstanceUsingCacheDirectory.GetVersion());
                }
                finally
                {
                    EndTunnels(304);
                    // The uninstall entry is removed from both the native and the Wow6432Node
                    // view. Passing false makes a missing key no error, so this cleanup works
                    // whether or not the install or the uninstall ran.
                    foreach (string view in new[] { @"Software\Microsoft", @"Software\Wow6432Node\Microsoft" })
                    {
                        Registry.LocalMachine.DeleteSubKeyTree(view + @"\Windows\CurrentVersion\Uninstall\RemoteSupportManager", false);
                    }
                }
            }
        }

        [Theory]
        [InlineData("Web", "Solute", "127.0.0.1")]
        [InlineData("Generic", "Solute", "127.0.0.1")]
        [InlineData("Web", "Agent", "192.0.2.10")] // a single target that is not this machine: RemoteWebPageRCConnectionTask
        public void WebAndGenericConnectsSubmitTheirTunnelProperties(string type, string deployType, string targetIPs)
        {
            int appPort = TestEnv.FreePort(), serverPort = TestEnv.FreePort();
            // The TargetIPs entry in the extra lines follows the default one, so the task file
            // holds two TargetIPs lines.
            string[] connect = Task(306, type, appPort, serverPort, "TargetIPs=" + targetIPs);
            using (TestEnv.Settings("DeployType", deployType))
            {
                try
                {
                    // With nothing on appPort the task reports 999, yet the alternative tunnel for
                    // 306 is still expected to be active.
                    Assert.Contains("Status=999 Message=Remote application did not respond.", TestEnv.Run(connect));
                    Assert.True(TunnelManager.Instance.isAlternativeTunnelActive(306));

                    TcpListener app = Listen(appPort);
                    try
                    {
                        Assert.Contains("Status=0 Message=The SSH tunnel is up", TestEnv.Run(connect));
                    }
                    finally
                    {
                        app.Stop();
                    }
                }
                finally
                {
                    EndTunnels(306);
                }
            }
        }

        [Fact]
        public void ExtractSingleTargetIPAcceptsExactlyOneAddress()
        {
            string ip;
            // A missing key and an empty value both give false.
            Assert.False(LocalRCTask.ExtractSingleTargetIP(new Hashtable(), out ip));
            Assert.False(LocalRCTask.ExtractSingleTargetIP(new Hashtable { { "TargetIPs", "" } }, out ip));
            // Two addresses also give false, and ip is left null.
            Assert.False(LocalRCTask.ExtractSingleTargetIP(new Hashtable { { "TargetIPs", "192.0.2.10;192.0.2.11" } }, out ip));
            Assert.Null(ip);
            // A trailing semicolon after one address still counts as a single address, returned
            // without the separator.
            Assert.True(LocalRCTask.ExtractSingleTargetIP(new Hashtable { { "TargetIPs", "192.0.2.10;" } }, out ip));
            Assert.Equal("192.0.2.10", ip);
        }

        /// <summary>Nothing on the port: the service check, then the tunnel's own check, each give 999 or 1.</summary>
        [Theory]
        [InlineData("Solute", "999", "999")]
        [InlineData("WinAgent", "1", "999")]
        [InlineData("RMM_LITE", "999", "1")]
        public void ConnectivityFailureCodeDependsOnTheDeployType(string deployType, string serviceCheck, string tunnelCheck)
        {
            string taskFile = Path.Combine(TestEnv.TempDir(), "task.txt");
            File.WriteAllLines(taskFile, Task(307, "RemoteDesktop", TestEnv.FreePort(), TestEnv.FreePort()));
            // The task lines go through a file and TaskFile.Read to get the Hashtable that Execute
            // takes, without going through TestEnv.Run.
            Hashtable task = TaskFile.Read(taskFile);
            using (TestEnv.Settings("DeployType", deployType))
            {
                // Neither free port has a listener, so both checks fail; DeviceResults is expected
                // to hold the service check first and the tunnel check second.
                T_ActivityResult[] results = new LocalRemoteDesktopTask().Execute(task).DeviceResults;

                // Example: WinAgent gives 1 for the service check but 999 for the tunnel check,
                // and RMM_LITE gives the reverse.
                Assert.Equal(new[] { serviceCheck, tunnelCheck }, results.Select(r => r.Status).ToArray());
            }
        }

        /// <summary>
        /// Builds the lines of an unattended connect task on 127.0.0.1. RemoteControlTaskId equals
        /// the task id and UniqueID is rc followed by it. The entries in more are appended after
        /// these defaults.
        /// </summary>
        private static string[] Task(int id, string type, int hostPort, int serverPort, params string[] more)
        {
            return new[]
            {
                "TaskID=" + id, "TargetIPs=127.0.0.1", "RemoteExecutionType=RemoteControl", "RemoteControlTask=ConnectUnattended",
                "RemoteControlType=" + type, "RemoteControlTaskId=" + id, "UniqueID=rc" + id, "TargetIp4Address=127.0.0.1",
                "HostPort=" + hostPort, "RemotePort=" + serverPort
            }.Concat(more).ToArray();
        }

        private static string[] Installation(int id, string rcTask, string folder, string url, string program, params string[] more)
        {
            // The Files entry carries the digest and byte length of the program's copy in folder,
            // which is the copy served at url.
            string path = Path.Combine(folder, program);
            return new[]
            {
                "TaskID=" + id, "TargetIPs=127.0.0.1", "RemoteExecutionType=RemoteControl", "RemoteControlTask=" + rcTask,
                "RemoteExecutionItemName=" + rcTask, "UniqueID=rc" + id, "RemoteExecutionDownloadServerPath=" + url,
                "Files=[Digest=" + TestEnv.Digest(path) + "|FileType=Executable|Length=" + new FileInfo(path).Length + "|Name=" + program + "]"
            }.Concat(more).ToArray();
        }

        private static TcpListener Listen(int port)
        {
            // Listens on loopback only. Connections complete through the listen backlog even
            // though nothing accepts or answers them.
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            return listener;
        }

        /// <summary>
        /// Ends the tunnel id in both managers. An InvalidOperationException from
        /// SSHTunnelManager.Disconnect is ignored, so TunnelManager.ShutDown still runs.
        /// </summary>
        private static void EndTunnels(int id)
        {
            try
            {
                SSHTunnelManager.Instance.Disconnect(id);
            }
            catch (InvalidOperationException)
            {
            }
            TunnelManager.Instance.ShutDown(id.ToString());
        }
    }
}
