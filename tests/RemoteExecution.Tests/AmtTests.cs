/*
 * Drives the RemoteExecution start program and the in-process AMT clients against a Python device
 * script, then checks both the program's printed result and the state the script saved. AmtDevice
 * owns one script process per test: its constructor blocks until the script reports it is
 * listening, State reads the saved JSON through a second Python process, and Dispose kills the
 * script and removes its state folder. Power control and wireless tasks reach the device on
 * FixedPort, while system defence and the time client are given a free port. Expected messages are
 * built from NLocalMsg catalog keys wherever the program reports catalog text.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using dradaria.agent.framework.util;
using dradaria.agent.module.RemoteExecutionModule;
using IAMTRemoteStack;
using Xunit;

namespace RemoteExecution.Tests
{
    /// <summary>
    /// The AMT device stand-in (stubs/amt/amt_device.py) for one test: started on a port of this
    /// machine with its state in a file, killed on Dispose.
    /// </summary>
    internal sealed class AmtDevice : IDisposable
    {
        /// <summary>PowerControlTask and AMTWirelessManagementTask build their URLs on this port.</summary>
        public const int FixedPort = 16992;

        /// <summary>
        /// The port the script listens on; tests that start it on TestEnv.FreePort() read it back
        /// here to point the task or client at the same device.
        /// </summary>
        public readonly int Port;
        /// <summary>
        /// The state file gets a folder of its own from TestEnv.TempDir, and Dispose deletes that
        /// whole folder, so nothing else belongs in it.
        /// </summary>
        private readonly string m_stateFile = Path.Combine(TestEnv.TempDir(), "state.json");
        /// <summary>
        /// Collects every stderr line of the script. The event handler writes it on the process
        /// reader's thread while Log reads it from the test, hence the locks.
        /// </summary>
        private readonly StringBuilder m_log = new StringBuilder();
        private readonly Process m_process;

        /// <summary>
        /// Under Mono the first SOAP client of a process puts System.Web's configuration system in
        /// place, which in the test host reads no appSettings (the start program is not affected):
        /// the client configuration system is put back once that has happened.
        /// </summary>
        static AmtDevice()
        {
            // Creating and disposing one client here makes the process's first SOAP client happen
            // now, so the swap on the next two lines comes after it; done in the other order, the
            // first client made later in a test would replace the configuration system again.
            new NetworkTimeService("127.0.0.1").Dispose();
            Type client = typeof(ConfigurationManager).Assembly.GetType("System.Configuration.ClientConfigurationSystem");
            // Writes a fresh ClientConfigurationSystem, built through its non-public constructor,
            // into ConfigurationManager's private static configSystem field; this relies on those
            // type and field names being present in the runtime.
            typeof(ConfigurationManager).GetField("configSystem", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, Activator.CreateInstance(client, true));
        }

        public AmtDevice(int port, params string[] options)
        {
            Port = port;
            string script = Path.Combine(TestEnv.RepoRoot(), "stubs", "amt", "amt_device.py");
            // -u keeps Python's output unbuffered so the "listening on" line arrives at once. The
            // extra options, such as --power on or --core-version 2.1.0, are joined with spaces
            // and not quoted, so no single option may contain a space.
            ProcessStartInfo info = new ProcessStartInfo("python3", String.Format("-u \"{0}\" --port {1} --state \"{2}\" {3}",
                script, port, m_stateFile, String.Join(" ", options)));
            info.UseShellExecute = false;
            info.RedirectStandardError = true;
            // Set by the stderr handler when the script reports it is listening, or when Data is
            // null, which marks the end of the stream, so a script that dies at start wakes the
            // wait at once instead of after the full timeout.
            ManualResetEvent listening = new ManualResetEvent(false);
            m_process = new Process { StartInfo = info };
            m_process.ErrorDataReceived += (sender, e) =>
            {
                lock (m_log)
                {
                    m_log.AppendLine(e.Data);
                }
                if (e.Data == null || e.Data.Contains("listening on"))
                {
                    listening.Set();
                }
            };
            m_process.Start();
            m_process.BeginErrorReadLine();
            // Waits at most 10000 ms. A set event together with an exited process means the stream
            // ended without a listening line. On either failure Dispose kills the process and
            // removes the state folder before the exception carries the collected log.
            if (!listening.WaitOne(10000) || m_process.HasExited)
            {
                Dispose();
                throw new InvalidOperationException("The AMT device stand-in did not start on port " + port + ": " + Log);
            }
        }

        /// <summary>What the stand-in wrote: one line per request.</summary>
        public string Log
        {
            get { lock (m_log) { return m_log.ToString(); } }
        }

        /// <summary>A Python expression over the saved device state `s`, as Python prints it.</summary>
        public string State(string expression)
        {
            // The expression is pasted inside double quotes and wrapped in a second pair of
            // parentheses, so a comma list such as s['power'], s['boots'] prints as the tuple (5,
            // 0); expressions must therefore use single quotes only. The state path arrives as
            // sys.argv[1].
            ProcessStartInfo info = new ProcessStartInfo("python3", String.Format(
                "-c \"import json,sys; s = json.load(open(sys.argv[1])); print(({0}))\" \"{1}\"", expression, m_stateFile));
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            using (Process python = Process.Start(info))
            {
                // All output is read before WaitForExit so the child cannot stall on a full pipe;
                // Trim drops the newline print adds.
                string output = python.StandardOutput.ReadToEnd().Trim();
                python.WaitForExit();
                return output;
            }
        }

        public void Dispose()
        {
            // Kill is only called while the script still runs; WaitForExit then makes sure the
            // process is gone before its state folder is deleted.
            if (!m_process.HasExited)
            {
                m_process.Kill();
            }
            m_process.WaitForExit();
            m_process.Dispose();
            Directory.Delete(Path.GetDirectoryName(m_stateFile), true);
        }
    }

    /// <summary>Issue 5: AMT power control and the network-time client.</summary>
    public class AmtPowerControlTests
    {
        /// <summary>
        /// Every call uses TaskID 51; only the power item and the AMT password change, and the
        /// target config carries empty share and task credentials.
        /// </summary>
        private static string Power(int itemId, string password = "P@ssw0rd")
        {
            return TestEnv.Run("TaskID=51", "RemoteExecutionType=PowerControl", "RemoteExecutionItemID=" + itemId,
                "TargetIPs=127.0.0.1", "IntelAMTUser=admin", "IntelAMTPassword=" + password,
                "TargetConfigs=[127.0.0.1|NetworkShareURL=|networkShareUserName=|networkSharePassword=|taskUserName=|taskPassword=]");
        }

        [Fact]
        public void PowerDownUpAndResetSwitchTheDevice()
        {
            // The device starts powered on. Item 50 leaves the script at power 5 with 0 boots;
            // after items 51 and 52 it reports power 0 and 2 boots. The theory below shows 50 aims
            // at the off state and 51 at the on state.
            using (AmtDevice device = new AmtDevice(AmtDevice.FixedPort, "--power", "on"))
            {
                Assert.Contains("device DeviceURI=127.0.0.1 Status=Completed", Power(50));
                Assert.Equal("(5, 0)", device.State("s['power'], s['boots']"));

                Assert.Contains("device DeviceURI=127.0.0.1 Status=Completed", Power(51));
                Assert.Contains("device DeviceURI=127.0.0.1 Status=Completed", Power(52));
                Assert.Equal("(0, 2)", device.State("s['power'], s['boots']"));
            }
        }

        [Theory]
        [InlineData("off", 50)]
        [InlineData("on", 51)]
        public void DeviceAlreadyInTheStateCompletesWithoutARequest(string power, int itemId)
        {
            // When the device already matches the item's target (off for 50, on for 51) the task
            // only reads the power state, seen as the status 0x0 line, and sends no RemoteControl
            // request.
            using (AmtDevice device = new AmtDevice(AmtDevice.FixedPort, "--power", power))
            {
                Assert.Contains("device DeviceURI=127.0.0.1 Status=Completed", Power(itemId));
                Assert.Contains("GetSystemPowerState -> status 0x0", device.Log);
                Assert.DoesNotContain(" RemoteControl -> ", device.Log);
            }
        }

        [Fact]
        public void RefusedPasswordFailsTheDeviceAndBadItemIdFailsTheTask()
        {
            using (AmtDevice device = new AmtDevice(AmtDevice.FixedPort, "--power", "on"))
            {
                // The wrong password is answered with HTTP 401 in the script's log and no
                // operation result (" -> status") is ever logged, yet the task still prints a
                // per-device Failed status rather than failing as a whole.
                string output = Power(50, "wrong");

                Assert.Contains("device DeviceURI=127.0.0.1 Status=Failed", output);
                Assert.Contains("\" 401 ", device.Log);
                Assert.DoesNotContain(" -> status", device.Log);

                // Item 53 matches no power action, so the whole task fails with the
                // AG_ERR_REMO_037 text followed directly by the id.
                Assert.Contains("result: task 51 status=Failed message=" + NLocalMsg.Get_Exception_String("AG_ERR_REMO_037") + "53", Power(53));
            }
        }

        [Fact]
        public void NetworkTimeClientReadsAndSetsTheDeviceClock()
        {
            // The time client takes an explicit host:port, so this device can run on a free port
            // instead of FixedPort.
            using (AmtDevice device = new AmtDevice(TestEnv.FreePort()))
            {
                NetworkTimeService time = new NetworkTimeService("127.0.0.1:" + device.Port);
                time.Credentials = new NetworkCredential("admin", "P@ssw0rd");
                uint ta0, later;

                // Each call must return status 0, and the clock read back must lie within five
                // seconds of Now().
                Assert.Equal(0u, time.GetLowAccuracyTimeSynch(out ta0));
                Assert.InRange(ta0, Now() - 5, Now() + 5);
                // Sets the clock one hour ahead: with Now() at 1,000,000 the client sends
                // 1,003,600 as both the second and third arguments, and the later read must fall
                // in 1,003,595 to 1,003,605.
                uint hourAhead = Now() + 3600;
                Assert.Equal(0u, time.SetHighAccuracyTimeSynch(ta0, hourAhead, hourAhead));
                Assert.Equal(0u, time.GetLowAccuracyTimeSynch(out later));
                Assert.InRange(later, Now() + 3595, Now() + 3605);

                // AmtDebugForm records each call as "<url> <call>". Filtering by this client's URL
                // plus a space drops calls from other clients, such as the one in the static
                // constructor, and the remaining sequence must match exactly: two reads with their
                // returned values and the set with its arguments.
                Assert.Equal(new[] { "GetLowAccuracyTimeSynch() -> 0, " + ta0, String.Format("SetHighAccuracyTimeSynch({0}, {1}, {1}) -> 0", ta0, hourAhead),
                        "GetLowAccuracyTimeSynch() -> 0, " + later },
                    AmtDebugForm.RecordedCalls.Where(c => c.StartsWith(time.Url + " ")).Select(c => c.Substring(time.Url.Length + 1)));
            }
        }

        private static uint Now()
        {
            // Whole seconds since the Unix epoch, cast to uint to match the time service's values.
            return (uint)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
        }
    }

    /// <summary>Issue 6: system defence (the circuit-breaker policy).</summary>
    public class SystemDefenceTests
    {
        /// <summary>
        /// TaskID 61 with one local target; the device is reached through the AMTPort line, and the
        /// remaining lines are appended as given.
        /// </summary>
        private static string Defence(int port, params string[] lines)
        {
            return TestEnv.Run(new[] { "TaskID=61", "RemoteExecutionType=SystemDefence", "TargetIPs=127.0.0.1", "AMTPort=" + port }
                .Concat(lines).ToArray());
        }

        [Fact]
        public void EnablePutsThePolicyWithItsFiltersOnTheDevice()
        {
            using (AmtDevice device = new AmtDevice(TestEnv.FreePort()))
            {
                string output = Defence(device.Port, "Action=Enable", "AllowAddress=192.0.2.7", "PolicyPrecedence=7");

                // The catalog text is a format string filled with the policy name SDF and the
                // filter count 4: the two ARP filters and the two address filters checked below.
                Assert.Contains("Status=Success Message=" + String.Format(NLocalMsg.Get_Exception_String("AG_STA_CIRC_001"), "SDF", 4), output);
                Assert.Contains("result: task 61 status=Completed", output);
                // One policy named SDF carrying the requested precedence 7, blocking both
                // directions, and enabled under key '0'.
                Assert.Equal("([('SDF', 7, True, True)], {'0': 5})", device.State("[(p['name'], p['precedence'], p['block_rx'], p['block_tx']) for p in s['cb']['policies'].values()], s['cb']['enabled']"));
                // The allowed address is stored once per direction, each time with the single-host
                // mask 255.255.255.255.
                Assert.Equal("[('ARP_In', None), ('ARP_Out', None), ('Address_In', [0, '192.0.2.7', '255.255.255.255']), ('Address_Out', [1, '192.0.2.7', '255.255.255.255'])]",
                    device.State("sorted((f['name'], f.get('ip')) for f in s['cb']['filters'].values())"));

                // Enabling again with AllowProbeAddress=true still leaves one policy, not two, and
                // adds Probe_In and Probe_Out; set() collapses repeated names so only the filter
                // kinds are compared.
                Assert.Contains("Status=Success", Defence(device.Port, "Action=Enable", "AllowAddress=192.0.2.7", "AllowProbeAddress=true"));
                Assert.Equal("(1, ['ARP_In', 'ARP_Out', 'Address_In', 'Address_Out', 'Probe_In', 'Probe_Out'])",
                    device.State("len(s['cb']['policies']), sorted(set(f['name'] for f in s['cb']['filters'].values()))"));
            }
        }

        [Fact]
        public void DisableTakesThePolicyOffTheDevice()
        {
            using (AmtDevice device = new AmtDevice(TestEnv.FreePort()))
            {
                Defence(device.Port, "Action=Enable", "AllowAddress=192.0.2.7");

                // After one Disable the filters, policies and enabled entries are all empty; a
                // second Disable still succeeds but reports AG_STA_CIRC_003 instead of
                // AG_STA_CIRC_002.
                Assert.Contains("Status=Success Message=" + String.Format(NLocalMsg.Get_Exception_String("AG_STA_CIRC_002"), "SDF"), Defence(device.Port, "Action=Disable"));
                Assert.Equal("{'filters': {}, 'policies': {}, 'enabled': {}}", device.State("{k: s['cb'][k] for k in ('filters', 'policies', 'enabled')}"));
                Assert.Contains("Status=Success Message=" + String.Format(NLocalMsg.Get_Exception_String("AG_STA_CIRC_003"), "SDF"), Defence(device.Port, "Action=Disable"));
            }
        }

        [Theory]
        [InlineData("101: ", "AG_ERR_DEF_002", "TargetIPs=127.0.0.1")]
        [InlineData("102: ", "AG_ERR_DEF_001", "TargetIPs=127.0.0.1", "Action=")]
        [InlineData("102: ", "AG_ERR_CIRC_021", "TargetIPs=127.0.0.1", "Action=Toggle")]
        [InlineData("102: ", "AG_ERR_INV_019", "TargetIPs=127.0.0.1", "Action=Enable", "AllowAddress=256.0.0.1")]
        [InlineData("102: ", "AG_ERR_REMO_012", "TargetIPs=127.0.0.1", "Action=Enable", "PolicyPrecedence=101")]
        [InlineData("201: ", null, "Action=Enable")]
        public void ParameterRulesFailTheTaskWithTheirPrefix(string prefix, string key, params string[] lines)
        {
            // No device is started; a free port is given and every row must fail in the parameter
            // checks. The prefix shows which check fired: 101 when Action is missing, 102 for a
            // present but invalid value (empty or unknown action, an address octet of 256,
            // precedence 101), and 201 with no text when TargetIPs is missing.
            string output = TestEnv.Run(new[] { "TaskID=62", "RemoteExecutionType=SystemDefence", "AMTPort=" + TestEnv.FreePort() }.Concat(lines).ToArray());

            Assert.Contains("result: task 62 status=Failed message=" + prefix + (key == null ? "" : NLocalMsg.Get_Exception_String(key)), output);
            Assert.DoesNotContain("submitted", output);
        }

        [Fact]
        public void MissingAmtCredentialsFailTheTaskWith201()
        {
            // Blanks the AMTPassword setting only inside the using block, which makes the task
            // fail with 201 and the AG_ERR_CIRC_019 text.
            using (TestEnv.Settings("AMTPassword", ""))
            {
                Assert.Contains("status=Failed message=201: " + NLocalMsg.Get_Exception_String("AG_ERR_CIRC_019"),
                    Defence(TestEnv.FreePort(), "Action=Enable"));
            }
        }
    }

    /// <summary>Issue 7: AMT wireless profiles and link policy.</summary>
    public class WirelessTests
    {
        /// <summary>
        /// Separates the fields of one profile line; profile templates write {0} for it and
        /// String.Format expands them.
        /// </summary>
        private const string Sep = "<@Dms2Agent@>";

        private static string Wireless(int state, params string[] profiles)
        {
            string[] lines = { "TaskID=71", "RemoteExecutionType=CentrinoWirelessUpdate", "TargetIPs=127.0.0.1", "TargetIP=127.0.0.1",
                "AMTWirelessManagementState=" + state, "AMTWirelessProfileCount=" + profiles.Length };
            // Each profile becomes AMTWirelessProfile_i, numbered from 0, and the count line says
            // how many there are.
            return TestEnv.Run(lines.Concat(profiles.Select((p, i) => "AMTWirelessProfile_" + i + "=" + String.Format(p, Sep))).ToArray());
        }

        [Fact]
        public void ProfilesAreReplacedAndTheLinkPolicySet()
        {
            using (AmtDevice device = new AmtDevice(AmtDevice.FixedPort, "--power", "off"))
            {
                // Reads each stored profile's name, SSID, security and encryption, plus the link
                // policy of interface '1'.
                const string profiles = "[(p['name'], p['ssid'], p['security'], p['encryption']) for p in s['profiles']], s['interfaces']['1']['link_policy']";
                // Installs a profile named Old first, so the next run shows that existing profiles
                // are replaced rather than added to.
                Wireless(17, "Old{0}old{0}1{0}WPA{0}TKIP{0}old-passphrase{0}{0}");

                // A profile has eight fields: name, SSID, priority, security, encryption,
                // pass-phrase and two empty trailing fields; the Lab profile has an empty SSID.
                string output = Wireless(17, "Office{0}office-net{0}1{0}RSN{0}CCMP{0}office-passphrase{0}{0}", "Lab{0}{0}2{0}WPA{0}TKIP{0}lab-passphrase{0}{0}");

                Assert.Contains("Status=Completed Message=" + NLocalMsg.Get_Exception_String("AG_ERR_AMT_428"), output);
                Assert.DoesNotContain("Status=Failed", output);
                // Both new profiles replace Old, in the order given, the encryption is stored with
                // a DataEncryption prefix, and the link policy becomes the requested 17.
                Assert.Equal("([('Office', 'b2ZmaWNlLW5ldA==', 'RSN', 'DataEncryptionCCMP'), ('Lab', 'TGFi', 'WPA', 'DataEncryptionTKIP')], 17)", device.State(profiles));

                // State 0 with no profiles keeps the stored profiles and only sets the link policy
                // to 0.
                Assert.Contains("Status=Completed", Wireless(0));
                Assert.Equal("(['Office', 'Lab'], 0)", device.State("[p['name'] for p in s['profiles']], s['interfaces']['1']['link_policy']"));
            }
        }

        [Theory]
        [InlineData("a{0}b{0}{0}c", "a|b||c")]
        [InlineData("{0}a{0}", "|a|")]
        [InlineData("{0}", "|")]
        [InlineData("abc", "abc")]
        [InlineData("", "")]
        public void SplitByStringKeepsEveryEmptyField(string text, string fields)
        {
            // SplitByString is a non-public instance method, reached through reflection and
            // invoked on a fresh task object.
            MethodInfo split = typeof(AMTWirelessManagementTask).GetMethod("SplitByString", BindingFlags.NonPublic | BindingFlags.Instance);

            // Empty fields are kept at both ends and between adjacent separators:
            // "a<sep>b<sep><sep>c" gives a, b, "" and c, and the empty text gives one empty field,
            // just as "".Split('|') does.
            Assert.Equal(fields.Split('|'), (string[])split.Invoke(new AMTWirelessManagementTask(), new object[] { String.Format(text, Sep), Sep }));
        }

        [Theory]
        [InlineData("Office{0}net{0}1{0}RSN{0}CCMP{0}passphrase{0}", "AG_ERR_INV_007", "")]
        [InlineData("{0}net{0}1{0}RSN{0}CCMP{0}passphrase{0}{0}", "AG_ERR_REMO_009", "profile name")]
        [InlineData("Office{0}net{0}{0}RSN{0}CCMP{0}passphrase{0}{0}", "AG_ERR_REMO_009", "Priority")]
        [InlineData("Office{0}net{0}256{0}RSN{0}CCMP{0}passphrase{0}{0}", null, "")]
        [InlineData("Office{0}net{0}1{0}RSN{0}CCMP{0}{0}{0}", "AG_ERR_REMO_009", "pass-phrase")]
        [InlineData("Office{0}net{0}1{0}RSN{0}WEP{0}passphrase{0}{0}", "AG_ERR_INV_008", ": Encryption")]
        [InlineData("Office{0}net{0}1{0}OPEN{0}CCMP{0}passphrase{0}{0}", "AG_ERR_INV_008", ": Security")]
        public void InvalidProfileFailsTheTaskBeforeTheDeviceIsAsked(string profile, string key, string field)
        {
            // No device is started; each row must fail in the profile checks. Seven fields give
            // AG_ERR_INV_007, an empty name, priority or pass-phrase gives AG_ERR_REMO_009 naming
            // the field, priority 256 fails with an empty message, and WEP or OPEN give
            // AG_ERR_INV_008 naming Encryption or Security.
            string output = Wireless(17, profile);

            Assert.Contains("result: task 71 status=Failed message=" + (key == null ? "" : NLocalMsg.Get_Exception_String(key)) + field, output);
            Assert.DoesNotContain("submitted", output);
        }

        [Theory]
        [InlineData("on", "3.2.1", "AG_REMO_AMTWIRELESS_NOS0")]
        [InlineData("off", "2.1.0", "AG_REMO_AMTWIRELESS_NOTSUPPORTED")]
        public void DeviceInS0OrWithOldFirmwareIsRefused(string power, string version, string key)
        {
            // A device that is powered on, or that reports core version 2.1.0, fails that device
            // with the matching catalog message, and the script's profile list stays empty.
            using (AmtDevice device = new AmtDevice(AmtDevice.FixedPort, "--power", power, "--core-version", version))
            {
                string output = Wireless(17, "Office{0}net{0}1{0}RSN{0}CCMP{0}passphrase{0}{0}");

                Assert.Contains("device DeviceURI=127.0.0.1 Status=Failed Message=" + NLocalMsg.Get_Exception_String(key), output);
                Assert.Equal("([], 17)", device.State("s['profiles'], s['interfaces']['1']['link_policy']"));
            }
        }
    }
}
