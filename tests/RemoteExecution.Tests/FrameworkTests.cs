/*
 * Checks framework pieces the remote execution tasks rely on: how the start program reports an
 * unknown type, Execute's refusal of a task without TaskID, Utility.IsLocalHost, the round trip
 * from RemoteExecutionTaskTestUtil's task writer to TaskFile.Read, INIFileHelper's in-place
 * updates and NLocalMsg catalog lookups. WriteAndReadBack ties writer to reader: the writer puts
 * its file in the current folder, so the folder is switched to an empty one first and the single
 * file found there is read back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using dradaria.agent.framework;
using dradaria.agent.framework.util;
using dradaria.agent.module.RemoteExecutionModule;
using Xunit;

namespace RemoteExecution.Tests
{
    public class FrameworkTests
    {
        [Fact]
        public void UnknownExecutionTypeEndsInTheParsersFailedResult()
        {
            string output = TestEnv.Run("TaskID=7", "TargetIPs=127.0.0.1", "RemoteExecutionType=Teleport");

            Assert.Contains("result: task 7 status=Failed message=Unknown remote execution type: Teleport", output);
        }

        [Fact]
        public void TaskWithoutTaskIdMakesExecuteThrow()
        {
            DTORequest request = new DTORequest();
            request.AddParameter("RemoteExecutionType", "FileTransfer");

            // The request carries only RemoteExecutionType, with no TaskID at all.
            Assert.ThrowsAny<Exception>(() => new dradaria.agent.module.RemoteExecutionModule.RemoteExecution().Execute(request));
        }

        [Fact]
        public void IsLocalHostKnowsThisMachineOnly()
        {
            // The IPv4 and IPv6 loopback addresses, the name localhost and this machine's own host
            // name count as local; another address, another name and the empty string do not.
            Assert.True(Utility.IsLocalHost("127.0.0.1"));
            Assert.True(Utility.IsLocalHost("::1"));
            Assert.True(Utility.IsLocalHost("localhost"));
            Assert.True(Utility.IsLocalHost(Dns.GetHostName()));
            Assert.False(Utility.IsLocalHost("192.0.2.10"));
            Assert.False(Utility.IsLocalHost("host.example"));
            Assert.False(Utility.IsLocalHost(""));
        }

        [Fact]
        public void TaskFileReadsBackWhatTheTestUtilWrites()
        {
            Hashtable task = new Hashtable();
            task["TaskID"] = "12";
            task["Files"] = new ArrayList { new ExeFile("a.sh", "Script", 10, "ab12"), new ExeFile("b.txt", "", 3, "") };
            task["TargetConfigs"] = new Dictionary<string, Dictionary<string, string>>
            {
                { "127.0.0.1", new Dictionary<string, string> { { "taskUserName", "dXNlcg==" }, { "NetworkShareURL", "" } } },
                { "192.0.2.10", new Dictionary<string, string> { { "taskUserName", "admin" } } }
            };

            Hashtable read = WriteAndReadBack(task);

            Assert.Equal("12", read["TaskID"]);
            ArrayList files = (ArrayList)read["Files"];
            Assert.Equal(2, files.Count);
            ExeFile first = (ExeFile)files[0];
            // Length comes back as a long, so 10 is compared as 10L.
            Assert.Equal(new object[] { "a.sh", "Script", 10L, "ab12" }, new object[] { first.Name, first.FileType, first.Length, first.Digest });
            Assert.Equal("b.txt", ((ExeFile)files[1]).Name);
            var configs = (Dictionary<string, Dictionary<string, string>>)read["TargetConfigs"];
            // Setting values are read back exactly as written, and an empty value survives as an
            // empty string rather than being dropped.
            Assert.Equal("dXNlcg==", configs["127.0.0.1"]["taskUserName"]);
            Assert.Equal("", configs["127.0.0.1"]["NetworkShareURL"]);
            Assert.Equal("admin", configs["192.0.2.10"]["taskUserName"]);
        }

        [Fact]
        public void TestUtilWritesATargetWithNoSettingsAndTheParametersAfterIt()
        {
            Hashtable task = new Hashtable();
            task["TaskID"] = "13";
            task["TargetConfigs"] = new Dictionary<string, Dictionary<string, string>>
            {
                { "127.0.0.1", new Dictionary<string, string>() },
                { "192.0.2.10", new Dictionary<string, string> { { "taskUserName", "admin" } } }
            };
            task["TargetIPs"] = "127.0.0.1;192.0.2.10";

            Hashtable read = WriteAndReadBack(task);

            Assert.Equal(new object[] { "13", "127.0.0.1;192.0.2.10" }, new object[] { read["TaskID"], read["TargetIPs"] });
            var configs = (Dictionary<string, Dictionary<string, string>>)read["TargetConfigs"];
            // A target with no settings reads back as an empty dictionary, and TargetIPs is still
            // read correctly next to TargetConfigs.
            Assert.Empty(configs["127.0.0.1"]);
            Assert.Equal("admin", configs["192.0.2.10"]["taskUserName"]);
        }

        /// <summary>Writes the task with the test util in a folder of its own and reads it back.</summary>
        private static Hashtable WriteAndReadBack(Hashtable task)
        {
            string dir = TestEnv.TempDir();
            string cwd = Environment.CurrentDirectory;
            Environment.CurrentDirectory = dir;
            try
            {
                RemoteExecutionTaskTestUtil.extractTaskParametersIntoTestCase(task);
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
            }
            // GetFiles()[0] takes the only file in the fresh folder, which expects the writer to
            // produce exactly one file.
            return TaskFile.Read(Directory.GetFiles(dir)[0]);
        }

        [Fact]
        public void IniWriterAddsAndUpdatesEntriesAndKeepsTheRest()
        {
            string path = Path.Combine(TestEnv.TempDir(), "stub.ini");
            File.WriteAllLines(path, new[] { "; config", "[Stub]", "HostPort=1", "Keep=yes", "[Other]", "HostPort=2" });
            INIFileHelper ini = new INIFileHelper(path);

            // Section and key match without regard to case: "stub" and "hostport" update HostPort
            // under [Stub], the line is rewritten with the key as given, "hostport=5900", and
            // [Other]'s HostPort stays 2.
            ini.WriteValue("stub", "hostport", "5900");
            // A new key goes at the end of its existing section, before [Other], while a new
            // section is appended at the end of the file; the comment line and Keep=yes stay where
            // they were.
            ini.WriteValue("Stub", "RemotePort", "15900");
            ini.WriteValue("New", "Key", "value");

            Assert.Equal(new[] { "; config", "[Stub]", "hostport=5900", "Keep=yes", "RemotePort=15900", "[Other]", "HostPort=2", "[New]", "Key=value" },
                File.ReadAllLines(path));
        }

        [Fact]
        public void MessageCatalogGivesTheTextOrTheKey()
        {
            Assert.Equal("Unknown remote execution type: ", NLocalMsg.Get_Exception_String("AG_ERR_REMO_046"));
            // The extra argument 2 leaves the text unchanged, and an unknown key returns the key
            // itself.
            Assert.Equal("Invalid power control item: ", NLocalMsg.Get_Exception_String("AG_ERR_REMO_037", 2));
            Assert.Equal("NO_SUCH_KEY", NLocalMsg.Get_Exception_String("NO_SUCH_KEY", 2));
            // The two literal characters backslash and n become Environment.NewLine.
            Assert.Equal("line one" + Environment.NewLine + "line two", NLocalMsg.Get_MultilineException_String("line one\\nline two"));
        }
    }
}
