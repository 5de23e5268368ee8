/*
 * These tests cover the power-control task from two sides. The end-to-end tests write a task file,
 * run the start program through TestEnv.Run and read what it printed; the script they fetch is
 * served over HTTP from a temporary folder. The other tests call the task's helpers directly,
 * reaching the private ones by reflection, and check macro replacement in a script file. Each test
 * instance gets its own folder and script name, and Dispose removes both the folder and the copy
 * of the script left in the cache.
 */
using System;
using System.IO;
using System.Reflection;
using dradaria.agent.framework;
using dradaria.agent.module.RemoteExecutionModule.ScriptableAMTPowerControl;
using Xunit;

namespace RemoteExecution.Tests
{
    public class ScriptableAMTPowerControlTests : IDisposable
    {
        /// <summary>
        /// The share fields are empty and only the task account is set; this string goes after each
        /// target address in TargetConfigs, and targets are separated by " &amp; ".
        /// </summary>
        private const string ACCOUNT = "|NetworkShareURL=|networkShareUserName=|networkSharePassword=|taskUserName=agent|taskPassword=agent-secret";
        /// <summary>
        /// This account names a share and a share account, and the test expects access to that
        /// share to be denied.
        /// </summary>
        private const string SHARE = "|NetworkShareURL=\\\\192.0.2.10\\scripts|networkShareUserName=agent|networkSharePassword=wrong|taskUserName=agent|taskPassword=agent-secret";
        private readonly string m_files = TestEnv.TempDir();
        /// <summary>
        /// The name is unique, so Dispose deletes only this instance's cached copy.
        /// </summary>
        private readonly string m_name = "amt-" + Guid.NewGuid().ToString("N") + ".sh";

        public void Dispose()
        {
            Directory.Delete(m_files, true);
            // The task keeps the downloaded script in the cache.
            string cached = Path.Combine(new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.FullName, "cache", m_name);
            if (File.Exists(cached))
            {
                File.Delete(cached);
            }
        }

        [Fact]
        public void ScriptRunsOncePerTargetWithItsAddressAndTheCommandLine()
        {
            string script = Path.Combine(m_files, m_name);
            string record = Path.Combine(m_files, "runs.txt");
            File.WriteAllText(script, "#!/bin/sh\necho \"$* %TIMEOUT%\" >> " + record + "\nexit $2\n");

            string output = TestEnv.Run(
                "TaskID=81",
                "RemoteExecutionType=PowerControl",
                "TargetIPs=127.0.0.1;localhost",
                "TargetConfigs=[127.0.0.1" + ACCOUNT + " & localhost" + ACCOUNT + "]",
                "Files=[Digest=" + TestEnv.Digest(script) + "|FileType=IntelScript|Length=0|Name=" + m_name + "]",
                "RemoteExecutionDownloadServerPath=" + TestEnv.Serve(m_files),
                "RemoteExecutionTimeout=10",
                "CommandLine=0");

            Assert.Contains("DeviceURI=127.0.0.1 Status=Completed Message=Stopped - Duration: 00:00:", output);
            Assert.Contains("DeviceURI=localhost Status=Completed Message=Stopped - Duration: 00:00:", output);
            Assert.Contains("- Exit code: 0", output);
            string[] runs = File.ReadAllLines(record);
            // The targets may run in any order, so the lines are sorted before they are compared.
            Array.Sort(runs);
            Assert.Equal(new[] { "127.0.0.1 0 10", "localhost 0 10" }, runs);
            // The task's temporary copy, named with the task id, must be gone after the run.
            Assert.False(File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ScriptableAMTPowerControlTask.GetTempLocalName(m_name, "81"))));
        }

        // The script is not in the download folder, or the share refuses the account.
        [Theory]
        [InlineData(82, "zip", ACCOUNT, "device Username= DeviceURI={0} Status=Failed Message=The remote server returned an error: (404)")]
        [InlineData(83, "network", SHARE, "device Username=agent DeviceURI={0} Status=1 Message=Access to \\\\192.0.2.10\\scripts denied")]
        public void ScriptThatCannotBeFetchedFailsEveryTargetWithTheCause(int taskId, string packageType, string account, string expected)
        {
            // The digest is empty and packageType picks the source. With "zip" the script is
            // fetched from the HTTP folder, which lacks it, so the fetch gives a 404. With
            // "network" it comes from the share named in SHARE, which denies the account.
            string output = TestEnv.Run(
                "TaskID=" + taskId,
                "RemoteExecutionType=PowerControl",
                "TargetIPs=127.0.0.1;localhost",
                "TargetConfigs=[127.0.0.1" + account + " & localhost" + account + "]",
                "Files=[Digest=|FileType=IntelScript|Length=0|Name=" + m_name + "]",
                "packageType=" + packageType,
                "networkShareFile=" + m_name,
                "useCustomNetworkShare=false",
                "RemoteExecutionDownloadServerPath=" + TestEnv.Serve(m_files),
                "RemoteExecutionTimeout=10");

            // The expected text is filled in with each target's address in turn.
            Assert.Contains(String.Format(expected, "127.0.0.1"), output);
            Assert.Contains(String.Format(expected, "localhost"), output);
        }

        [Fact]
        public void OnlyKnownExitCodesFailAndEachGetsItsText()
        {
            MethodInfo mask = typeof(ScriptableAMTPowerControlTask).GetMethod("MaskOutProcessIDs", BindingFlags.NonPublic | BindingFlags.Static);
            MethodInfo text = typeof(ScriptableAMTPowerControlTask).GetMethod("GetExitCodeString", BindingFlags.NonPublic | BindingFlags.Instance);
            ScriptableAMTPowerControlTask task = new ScriptableAMTPowerControlTask();

            // Per these checks, 5 and -2147024894 pass through unchanged while 3 becomes 0.
            Assert.Equal(5, mask.Invoke(null, new object[] { 5 }));
            Assert.Equal(-2147024894, mask.Invoke(null, new object[] { -2147024894 }));
            Assert.Equal(0, mask.Invoke(null, new object[] { 3 }));
            // Known codes get a text that starts with the code, except -2147024894, whose text has
            // no number; 0 gives back just "0".
            Assert.Equal("5 Access is denied or the logon failed.", text.Invoke(task, new object[] { 5 }));
            Assert.Equal("740 The requested operation requires elevation.", text.Invoke(task, new object[] { 740 }));
            Assert.Equal("The script interpreter was not found.", text.Invoke(task, new object[] { -2147024894 }));
            Assert.Equal("0", text.Invoke(task, new object[] { 0 }));
        }

        [Fact]
        public void TempLocalNamePutsTheTaskIdBeforeTheExtension()
        {
            Assert.Equal("power.81.sh", ScriptableAMTPowerControlTask.GetTempLocalName("power.sh", "81"));
            // A name without an extension just gets ".81" appended, and its folder part is kept.
            Assert.Equal(Path.Combine("dir", "power.81"), ScriptableAMTPowerControlTask.GetTempLocalName(Path.Combine("dir", "power"), "81"));
            // An empty name gives null.
            Assert.Null(ScriptableAMTPowerControlTask.GetTempLocalName("", "81"));
        }

        [Fact]
        public void MacrosAreFilledInTheCopyAndTheOriginalIsKeptAsBak()
        {
            string script = Path.Combine(m_files, "power.sh");
            string original = "amt %AMTUSER% %AMTPASSWORD% %TIMEOUT%\r\n";
            File.WriteAllText(script, original);

            // ReplaceMacros rewrites the script in place and keeps the unchanged text in a ".bak"
            // file.
            Assert.Equal(AMTPowerControlScript.ScriptFileErrorType.OK, new AMTPowerControlScript(script, 30).ReplaceMacros());

            Assert.Equal("amt " + CredentialsConfig.Instance.AMTUserName + " " + CredentialsConfig.Instance.AMTPassword + " 30\r\n", File.ReadAllText(script));
            Assert.Equal(original, File.ReadAllText(script + ".bak"));
            // A file holding only whitespace counts as empty.
            File.WriteAllText(script, " \n");
            Assert.Equal(AMTPowerControlScript.ScriptFileErrorType.EmptyFile, new AMTPowerControlScript(script, 30).ReplaceMacros());
            Assert.Equal(AMTPowerControlScript.ScriptFileErrorType.FileNotFound, new AMTPowerControlScript(script + ".none", 30).ReplaceMacros());
        }
    }
}
