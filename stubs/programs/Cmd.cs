// Stand-in for cmd.exe, the Windows command interpreter, as far as the remote-control tasks use it:
// "cmd.exe /C <stage> | <stage> …" runs the stages in turn, each one's output being the next one's
// input; a stage is "ECHO <text>" or a program with its arguments (looked up in the current folder,
// then on PATH). Ending cmd.exe ends the programs it started: it names itself to them in the
// environment variable CMD_STANDIN_PID, and a stand-in program so started ends itself once that
// parent is gone (EndWithCaller, called by Program.Main; Mono ends a process with SIGKILL, so cmd.exe
// cannot do it).
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

static class Cmd
{
    const string CALLER = "CMD_STANDIN_PID";

    public static int Run(string[] args)
    {
        if (args.Length < 2 || !args[0].Equals("/C", StringComparison.OrdinalIgnoreCase))
        {
            Console.Error.WriteLine("usage: cmd.exe /C <command> [| <command> …]");
            return 1;
        }
        string input = null;
        int code = 0;
        string[] stages = String.Join(" ", args, 1, args.Length - 1).Split('|');
        for (int i = 0; i < stages.Length; i++)
        {
            string stage = stages[i].Trim();
            bool last = i == stages.Length - 1;
            if (stage.StartsWith("ECHO ", StringComparison.OrdinalIgnoreCase))
            {
                input = stage.Substring(5) + "\r\n";
                code = 0;
                continue;
            }
            int space = stage.IndexOf(' ');
            string program = Find(space < 0 ? stage : stage.Substring(0, space));
            if (program == null)
            {
                Console.Error.WriteLine("'" + stage + "' is not recognized as an internal or external command.");
                input = null;
                code = 9009;
                continue;
            }
            ProcessStartInfo start = new ProcessStartInfo(program, space < 0 ? "" : stage.Substring(space + 1));
            start.UseShellExecute = false;
            start.RedirectStandardInput = true;
            start.RedirectStandardOutput = !last;
            start.EnvironmentVariables[CALLER] = Process.GetCurrentProcess().Id.ToString();
            using (Process p = Process.Start(start))
            {
                p.StandardInput.Write(input ?? "");
                p.StandardInput.Close();
                input = last ? null : p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                code = p.ExitCode;
            }
        }
        if (input != null)
        {
            Console.Out.Write(input);
        }
        return code;
    }

    /// <summary>Ends this process once the cmd.exe stand-in that started it is gone.</summary>
    public static void EndWithCaller()
    {
        string caller = Environment.GetEnvironmentVariable(CALLER);
        if (String.IsNullOrEmpty(caller) || Environment.OSVersion.Platform != PlatformID.Unix || caller != getppid().ToString())
        {
            return;
        }
        Thread watch = new Thread(() =>
        {
            while (getppid().ToString() == caller)
            {
                Thread.Sleep(200);
            }
            Process.GetCurrentProcess().Kill();
        });
        watch.IsBackground = true;
        watch.Start();
    }

    static string Find(string name)
    {
        foreach (string folder in (Environment.CurrentDirectory + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH")).Split(Path.PathSeparator))
        {
            string path = Path.Combine(folder, name);
            if (folder.Length > 0 && File.Exists(path))
            {
                return path;
            }
        }
        return null;
    }

    [DllImport("libc")]
    static extern int getppid();
}
