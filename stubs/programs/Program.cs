// Entry of the stand-in programs (see StandIns.csproj): acts as the program whose file name it
// runs under.
using System;
using System.IO;
using System.Reflection;

/// <summary>
/// Calls EndWithCaller before dispatching on the lowercased file name; an unrecognized name exits
/// with code 2.
/// </summary>
static class Program
{
    static int Main(string[] args)
    {
        string name = Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location).ToLowerInvariant();
        Cmd.EndWithCaller();
        switch (name)
        {
            case "cmd":
                return Cmd.Run(args);
            case "plink":
                return Plink.Run(args);
            case "remotecontrolstub":
                return RemoteControlStub.Run(args);
            case "remoteexecstub":
                return RemoteExecStub.Run(args);
            case "rsmsetup":
                return RSMSetup.Run(args);
            case "rsmuninstall":
                return RSMSetup.RunUninstall(args);
            default:
                Console.Error.WriteLine("no stand-in program is named " + name);
                return 2;
        }
    }
}
