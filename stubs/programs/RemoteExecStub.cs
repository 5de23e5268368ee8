// Stand-in for RemoteExecStub.EXE, the program the Script/SoftwareDistribution task starts (through
// ProcessCommand) in the working directory of a remote Windows target.
// Usage: RemoteExecStub.EXE <name> <timeout-seconds>
// Runs the command line held in <name>.cmd beside this program, in this program's folder, through
// the system shell (cmd.exe /c; /bin/sh -c off Windows), stops it at the timeout, writes its
// standard output to <name>.out and standard error to <name>.err and, last, <name>.result with the
// lines ExitCode=<n>, StartTime=<UTC, ISO 8601>, FinishTime=<UTC, ISO 8601>, TimedOut=<true|false>.
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;

static class RemoteExecStub
{
    public static int Run(string[] args)
    {
        string folder = AppDomain.CurrentDomain.BaseDirectory;
        string name = Path.Combine(folder, args[0]);
        string command = File.ReadAllText(name + ".cmd");
        bool unix = Environment.OSVersion.Platform == PlatformID.Unix;
        ProcessStartInfo start = unix
            ? new ProcessStartInfo("/bin/sh", "-c \"" + command.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"")
            : new ProcessStartInfo("cmd.exe", "/c " + command);
        start.WorkingDirectory = folder;
        start.UseShellExecute = false;
        start.RedirectStandardOutput = true;
        start.RedirectStandardError = true;
        DateTime started = DateTime.UtcNow;
        using (Process p = Process.Start(start))
        {
            StringBuilder stdout = new StringBuilder(), stderr = new StringBuilder();
            Task[] readers = { Read(p.StandardOutput, stdout), Read(p.StandardError, stderr) };
            bool exited = p.WaitForExit(int.Parse(args[1]) * 1000);
            if (!exited)
            {
                p.Kill();
            }
            DateTime finished = DateTime.UtcNow;
            Task.WaitAll(readers, 2000);
            lock (stdout) File.WriteAllText(name + ".out", stdout.ToString());
            lock (stderr) File.WriteAllText(name + ".err", stderr.ToString());
            File.WriteAllText(name + ".result.tmp", String.Format("ExitCode={0}\nStartTime={1:o}\nFinishTime={2:o}\nTimedOut={3}\n",
                exited ? p.ExitCode : -1, started, finished, exited ? "false" : "true"));
            File.Delete(name + ".result");
            File.Move(name + ".result.tmp", name + ".result");
            return 0;
        }
    }

    // Keeps what the command wrote so far, also when a child it left running holds the output open.
    static Task Read(StreamReader reader, StringBuilder text)
    {
        return Task.Run(() =>
        {
            char[] buffer = new char[4096];
            int count;
            while ((count = reader.Read(buffer, 0, buffer.Length)) > 0)
            {
                lock (text) text.Append(buffer, 0, count);
            }
        });
    }
}
