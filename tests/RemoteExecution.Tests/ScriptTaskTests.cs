/*
 * Runs Script-type remote-execution tasks through the RemoteExecution module directly. Run writes
 * the task lines to a file, reads them with TaskFile.Read into a DTORequest, calls Execute and
 * then CleanUp, and returns the one device result. The constructor serves run.sh, data.txt and
 * RemoteExecStub.EXE, and moves the current directory so that the local folder C:\<folder> lands
 * in a temporary folder. It also creates the remote target's C$ share folder at the filesystem
 * root. Dispose restores the directory and deletes these folders.
 */
using System;
using System.IO;
using System.Linq;
using dradaria.agent.framework;
using dradaria.agent.framework.serverproxy;
using dradaria.agent.module.RemoteExecutionModule;
using Ionic.Zip;
using Xunit;

namespace RemoteExecution.Tests
{
    public class ScriptTaskTests : IDisposable
    {
        private const string REMOTE = "192.0.2.10";
        private readonly string m_files = TestEnv.TempDir();
        private readonly string m_cwd = TestEnv.TempDir();
        private readonly string m_oldCwd = Environment.CurrentDirectory;
        private readonly string m_folder = "script-" + Guid.NewGuid().ToString("N");
        private readonly string m_url;

        public ScriptTaskTests()
        {
            // run.sh echoes its arguments, prints data.txt, writes one line to stderr, and exits
            // with its first argument, or 0 when there is none.
            File.WriteAllText(Path.Combine(m_files, "run.sh"), "echo \"run.sh $*\"\ncat data.txt\necho \"to stderr\" >&2\nexit ${1:-0}\n");
            File.WriteAllText(Path.Combine(m_files, "data.txt"), "some data\n");
            File.Copy(Path.Combine(TestEnv.StandIns(), "RemoteExecStub.EXE"), Path.Combine(m_files, "RemoteExecStub.EXE"));
            m_url = TestEnv.Serve(m_files);
            // The local working directory C:\<folder> is the folder C:/<folder> under the current
            // one; made beforehand, as the task waits 5 s after creating a folder.
            Environment.CurrentDirectory = m_cwd;
            Directory.CreateDirectory("C:/" + m_folder);
            // The remote target's share is the folder /<address>/C$/<folder>, which the remote
            // test checks is emptied.
            Directory.CreateDirectory("/" + REMOTE + "/C$/" + m_folder);
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = m_oldCwd;
            Directory.Delete(m_files, true);
            Directory.Delete(m_cwd, true);
            Directory.Delete("/" + REMOTE + "/C$/" + m_folder, true);
        }

        /// <summary>
        /// When digestOfRun is given, it replaces the digest of run.sh. Each run sets
        /// RemoteCleanUp=True, and the tests check that the working folders are empty afterwards.
        /// </summary>
        private T_ActivityResult3 Run(string target, string user, string password, string command, int timeout, string digestOfRun = null)
        {
            string taskFile = Path.Combine(m_files, "task.txt");
            File.WriteAllLines(taskFile, new string[]
            {
                "TaskID=31",
                "RemoteExecutionType=Script",
                "TargetIPs=" + target,
                "TargetConfigs=[" + target + "|NetworkShareURL=|networkShareUserName=|networkSharePassword=|taskUserName=" + user + "|taskPassword=" + password + "]",
                "Files=[Digest=" + (digestOfRun ?? TestEnv.Digest(Path.Combine(m_files, "run.sh"))) + "|FileType=Script|Length=0|Name=run.sh & Digest="
                    + TestEnv.Digest(Path.Combine(m_files, "data.txt")) + "|FileType=Data|Length=0|Name=data.txt]",
                "RemoteExecutionDownloadServerPath=" + m_url,
                "RemoteExecutionWorkingDirectory=C:\\" + m_folder,
                "CommandLine=" + command,
                "RemoteExecutionTimeout=" + timeout,
                "RemoteCleanUp=True"
            });
            DTORequest request = new DTORequest(TaskFile.Read(taskFile));
            dradaria.agent.module.RemoteExecutionModule.RemoteExecution module = new dradaria.agent.module.RemoteExecutionModule.RemoteExecution();
            DTOResponse response = module.Execute(request);
            module.CleanUp(request);
            // Single throws unless there is exactly one device result, and the cast requires a
            // T_ActivityResult3.
            return (T_ActivityResult3)response.Results[0].DeviceResults.Single();
        }

        [Fact]
        public void LocalTargetRunsTheCommandAndReturnsItsZippedOutput()
        {
            // The quoted argument reaches the script as a single argument, which echo prints as
            // two words.
            T_ActivityResult3 result = Run("127.0.0.1", "agent", "agent-secret", "sh run.sh 0 \"two words\"", 20);

            Assert.Equal("0", result.Status);
            Assert.Equal(0, result.return_code);
            Assert.Equal("The command ended with exit code 0.", result.Message);
            // limited_output holds stdout followed by stderr, while the zipped XML below keeps the
            // two apart.
            Assert.Equal("run.sh 0 two words\nsome data\nto stderr\n", result.limited_output);
            // start_time must fall within the last minute and must not be after finish_time.
            Assert.True(result.start_time > DateTime.UtcNow.AddMinutes(-1) && result.start_time <= result.finish_time);
            // output_capture_file is a zip with a single entry that holds the XML result.
            using (ZipFile zip = ZipFile.Read(new MemoryStream(result.output_capture_file)))
            using (StreamReader entry = new StreamReader(zip.Entries.Single().OpenReader()))
            {
                string xml = entry.ReadToEnd();
                Assert.Contains("<ExitCode>0</ExitCode>", xml);
                Assert.Contains("<ConsoleOutput>run.sh 0 two words\nsome data\n</ConsoleOutput>", xml);
                Assert.Contains("<ErrorOutput>to stderr\n</ErrorOutput>", xml);
            }
            // run.sh is gone from the working folder once the run ends.
            Assert.False(File.Exists("C:/" + m_folder + "/run.sh"));
        }

        [Fact]
        public void CommandPastTheTimeoutIsStoppedAndFails()
        {
            // exec replaces the shell with sleep, so stopping the command at the 1 s timeout ends
            // the sleep too. started is printed first to show that output produced before the stop
            // is kept.
            T_ActivityResult3 result = Run("127.0.0.1", "agent", "agent-secret", "echo started; exec sleep 10", 1);

            Assert.Equal("1", result.Status);
            Assert.Equal("The command ran past the timeout of 1 seconds and was stopped.", result.Message);
            Assert.Equal("started\n", result.limited_output);
            // Finishing in under 5 s shows the command was stopped rather than left to run for its
            // 10 s.
            Assert.True(result.finish_time - result.start_time < TimeSpan.FromSeconds(5));
        }

        [Fact]
        public void RemoteTargetRunsTheCommandThroughTheStubAndReportsItsNonZeroExit()
        {
            // A domain user on a target that is not this machine; the exit code 3 comes from
            // run.sh's argument.
            T_ActivityResult3 result = Run(REMOTE, "TESTDOMAIN\\admin", "secret", "sh run.sh 3", 20);

            Assert.Equal("1", result.Status);
            Assert.Equal(3, result.return_code);
            Assert.Equal("The command ended with exit code 3.", result.Message);
            Assert.Equal("TESTDOMAIN\\admin", result.Username);
            Assert.Equal("run.sh 3\nsome data\nto stderr\n", result.limited_output);
            // The remote share folder is left empty after the run.
            Assert.Empty(Directory.GetFiles("/" + REMOTE + "/C$/" + m_folder));
        }

        [Fact]
        public void WrongDigestFailsTheTargetWithoutRunningTheCommand()
        {
            // The digest passed for run.sh is not its own, so the downloaded script fails its
            // check.
            T_ActivityResult3 result = Run("127.0.0.1", "agent", "agent-secret", "sh run.sh 0", 20, "0000000000000000000000000000000000000000");

            Assert.Equal("1", result.Status);
            Assert.StartsWith("Downloaded file checksum does not match:", result.Message);
            // The working folder holds no files, since the command never ran.
            Assert.Empty(Directory.GetFiles("C:/" + m_folder));
        }
    }
}
