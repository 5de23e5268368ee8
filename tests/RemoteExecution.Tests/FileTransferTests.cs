using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using dradaria.agent.framework;
using dradaria.agent.module.RemoteExecutionModule;
using Xunit;

namespace RemoteExecution.Tests
{
    public class FileTransferTests : IDisposable
    {
        private const string REMOTE = "192.0.2.10";
        private readonly string m_files = TestEnv.TempDir();
        private readonly string m_url;
        private readonly string m_folder = "ft-" + Guid.NewGuid().ToString("N");

        public FileTransferTests()
        {
            File.WriteAllText(Path.Combine(m_files, "a.txt"), "first file\n");
            File.WriteAllText(Path.Combine(m_files, "b.txt"), "second file\n");
            // Serves m_files over HTTP; the returned URL becomes the task's download server path.
            m_url = TestEnv.Serve(m_files);
        }

        public void Dispose()
        {
            string share = "/" + REMOTE + "/C$/" + m_folder;
            if (Directory.Exists(share))
            {
                Directory.Delete(share, true);
            }
        }

        /// <summary>
        /// Several targets are given as "ip;ip", and each gets its own TargetConfigs entry, joined
        /// by " &amp; ". Lengths 11 and 12 are the byte counts of "first file\n" and "second
        /// file\n". Passing digestOfA replaces a.txt's computed digest, and targetPath replaces C:\
        /// plus the folder name.
        /// </summary>
        private string[] Task(int taskId, string target, string taskUser, string taskPassword, bool overwrite, string digestOfA = null, string targetPath = null)
        {
            return new string[]
            {
                "TaskID=" + taskId,
                "RemoteExecutionType=FileTransfer",
                "TargetIPs=" + target,
                "TargetConfigs=[" + string.Join(" & ", Array.ConvertAll(target.Split(';'), ip => ip
                    + "|NetworkShareURL=|networkShareUserName=|networkSharePassword=|taskUserName=" + taskUser + "|taskPassword=" + taskPassword)) + "]",
                "Files=[Digest=" + (digestOfA ?? TestEnv.Digest(Path.Combine(m_files, "a.txt"))) + "|FileType=Data|Length=11|Name=a.txt & Digest="
                    + TestEnv.Digest(Path.Combine(m_files, "b.txt")) + "|FileType=Data|Length=12|Name=b.txt]",
                "RemoteExecutionDownloadServerPath=" + m_url,
                "RemoteExecutionTimeout=60",
                "ScheduleType=RunOnce",
                "TargetPath=" + (targetPath ?? "C:\\" + m_folder),
                "FileOverwrite=" + overwrite,
                "FileReadOnly=True"
            };
        }

        [Fact]
        public void FilesArriveReadOnlyOnTheLocalTarget()
        {
            InScratchFolder(() =>
            {
                Directory.CreateDirectory("C:/" + m_folder);

                string output = TestEnv.Run(Task(41, "127.0.0.1", "agent", "agent-secret", true));

                Assert.Contains("DeviceURI=127.0.0.1 Status=0 Message=File transfer completed.", output);
                Assert.Equal("second file\n", File.ReadAllText("C:/" + m_folder + "/b.txt"));
                Assert.True(new FileInfo("C:/" + m_folder + "/a.txt").IsReadOnly);
            });
        }

        [Fact]
        public void SecondRunOfAReadOnlyCopyOverwritesTheFilesOfTheFirst()
        {
            InScratchFolder(() =>
            {
                Directory.CreateDirectory("C:/" + m_folder);
                string[] task = Task(48, "127.0.0.1", "agent", "agent-secret", true);
                // The same task runs twice with ScheduleType=Daily, so the second run meets the
                // read-only a.txt and b.txt left by the first.
                task[Array.IndexOf(task, "ScheduleType=RunOnce")] = "ScheduleType=Daily";

                Assert.Contains("DeviceURI=127.0.0.1 Status=0 Message=File transfer completed.", RunAsAgentAccount(task));
                Assert.Contains("DeviceURI=127.0.0.1 Status=0 Message=File transfer completed.", RunAsAgentAccount(task));
                Assert.True(new FileInfo("C:/" + m_folder + "/a.txt").IsReadOnly);
            });
        }

        [Fact]
        public void DriveOnlyTargetPathCopiesToTheDriveRootOfTheLocalTarget()
        {
            InScratchFolder(() =>
            {
                Directory.CreateDirectory("C:");

                string output = TestEnv.Run(Task(49, "127.0.0.1", "agent", "agent-secret", true, targetPath: "C:"));

                Assert.Contains("DeviceURI=127.0.0.1 Status=0 Message=File transfer completed.", output);
                Assert.Equal("first file\n", File.ReadAllText("C:/a.txt"));
            });
        }

        /// <summary>
        /// Runs the test in a scratch current folder, where the local drive path C:\x is the
        /// folder C:/x.
        /// </summary>
        private static void InScratchFolder(Action test)
        {
            string cwd = Environment.CurrentDirectory;
            // Paths such as C:/x are relative, so they resolve inside this scratch folder; the
            // previous folder is restored in finally even when the test fails.
            Environment.CurrentDirectory = TestEnv.TempDir();
            try
            {
                test();
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
            }
        }

        [Fact]
        public void RemoteTargetRefusesToOverwriteAnExistingFile()
        {
            Assert.Contains("DeviceURI=192.0.2.10 Status=0 Message=File transfer completed.",
                TestEnv.Run(Task(42, REMOTE, "administrator", "admin-secret", false)));
            // The share is a plain folder here, so the copy can be checked directly on disk.
            Assert.True(File.Exists("/" + REMOTE + "/C$/" + m_folder + "/a.txt"));

            // The same task with FileOverwrite=False now finds a.txt already there, so the target
            // fails with status 1.
            Assert.Contains("Status=1 Message=The file already exists on the target and may not be overwritten.",
                TestEnv.Run(Task(43, REMOTE, "administrator", "admin-secret", false)));
        }

        [Fact]
        public void RemoteTargetWithWrongCredentialsFails()
        {
            // Only the administrator account is known to the target: the task's wrong password
            // and the agent's own account, tried next, are both refused.
            using (TestEnv.Settings("StubAccounts", "administrator:admin-secret"))
            {
                string output = TestEnv.Run(Task(44, REMOTE, "administrator", "wrong", true));

                Assert.Contains("DeviceURI=192.0.2.10 Status=1 Message=Access to \\\\192.0.2.10\\C$ denied", output);
            }
        }

        [Fact]
        public void WrongDigestFailsEveryTargetWithTheDownloadError()
        {
            // One local and one remote target in a ';' list; the fixed digest passed for a.txt
            // fails the download for both targets alike.
            string output = TestEnv.Run(Task(45, "127.0.0.1;" + REMOTE, "agent", "agent-secret", true, "0000000000000000000000000000000000000000"));

            Assert.Contains("DeviceURI=127.0.0.1 Status=1 Message=Downloaded file checksum does not match:", output);
            Assert.Contains("DeviceURI=192.0.2.10 Status=1 Message=Downloaded file checksum does not match:", output);
        }

        [Fact]
        public void CachedFileIsRemovedWhenItsLastTaskReleasesIt()
        {
            // Runs the module in this process so one instance can execute both requests and then
            // release them one at a time.
            dradaria.agent.module.RemoteExecutionModule.RemoteExecution module = new dradaria.agent.module.RemoteExecutionModule.RemoteExecution();
            DTORequest first = new DTORequest(TaskFile.Read(WriteTask(Task(46, REMOTE, "administrator", "admin-secret", true))));
            DTORequest second = new DTORequest(TaskFile.Read(WriteTask(Task(47, REMOTE, "administrator", "admin-secret", true))));
            // The cache folder is "cache" beside the folder that holds the test binaries.
            string cached = Path.Combine(new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.FullName, "cache", "b.txt");

            module.Execute(first);
            module.Execute(second);
            Assert.True(File.Exists(cached));

            // The first CleanUp leaves b.txt because the second task still holds it; only the last
            // release deletes it.
            module.CleanUp(first);
            Assert.True(File.Exists(cached));
            module.CleanUp(second);
            Assert.False(File.Exists(cached));
        }

        /// <summary>
        /// Runs the start program on the task in a process of its own in the current folder. Root
        /// may write read-only files, which an agent's account may not: under root the process
        /// runs without that right.
        /// </summary>
        private static string RunAsAgentAccount(string[] task)
        {
            string program = "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RemoteExecution.exe") + "\" \"" + WriteTask(task) + "\"";
            // Under root, setpriv drops dac_override from the bounding and inheritable capability
            // sets, so the mono child can no longer write read-only files; other users run mono
            // directly. The child inherits the current folder, which is the scratch folder.
            ProcessStartInfo start = Environment.UserName == "root"
                ? new ProcessStartInfo("setpriv", "--bounding-set=-dac_override --inh-caps=-dac_override mono " + program)
                : new ProcessStartInfo("mono", program);
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            using (Process process = Process.Start(start))
            {
                // Output is read to the end before WaitForExit, so the child cannot block on a
                // full pipe.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        private static string WriteTask(string[] lines)
        {
            string path = Path.Combine(TestEnv.TempDir(), "task.txt");
            File.WriteAllLines(path, lines);
            return path;
        }
    }
}
