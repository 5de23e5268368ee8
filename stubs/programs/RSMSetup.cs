// Stand-in for the Remote Support Manager installer (RSMSetup.exe) and uninstaller
// (RSMUninstall.exe) that the Solute agent's InstScriptLogic / UnInstScriptLogic task runs.
// They do the part the agent sees: the product's uninstall entry in the registry of this machine
// (Microsoft.Win32.Registry; Mono keeps it in files). As a 32-bit installer on a 64-bit system
// the entry goes under Software\Wow6432Node\..., otherwise under Software\Microsoft\....
// Usage: RSMSetup.exe [version]  (default 9.8.1.0) writes DisplayName "Remote Support Manager"
// and DisplayVersion; RSMUninstall.exe removes every entry of that name in both views and exits
// 1 when there was none. Both exit 0 on success.
using System;
using Microsoft.Win32;

static class RSMSetup
{
    private const string DISPLAY_NAME = "Remote Support Manager";
    private const string PRODUCT_KEY = "RemoteSupportManager";
    private const string UNINSTALL_KEY_X86 = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";
    private const string UNINSTALL_KEY_X64 = @"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall";

    public static int Run(string[] args)
    {
        string version = args.Length > 0 ? args[0] : "9.8.1.0";
        Version parsed;
        if (!Version.TryParse(version, out parsed))
        {
            Console.Error.WriteLine("usage: RSMSetup.exe [version]");
            return 87;
        }
        string path = (Environment.Is64BitOperatingSystem ? UNINSTALL_KEY_X64 : UNINSTALL_KEY_X86) + @"\" + PRODUCT_KEY;
        using (RegistryKey product = Registry.LocalMachine.CreateSubKey(path))
        {
            product.SetValue("DisplayName", DISPLAY_NAME);
            product.SetValue("DisplayVersion", version);
        }
        return 0;
    }

    public static int RunUninstall(string[] args)
    {
        int removed = 0;
        foreach (string path in new[] { UNINSTALL_KEY_X86, UNINSTALL_KEY_X64 })
        {
            using (RegistryKey uninstall = Registry.LocalMachine.OpenSubKey(path, true))
            {
                if (uninstall == null)
                {
                    continue;
                }
                foreach (string name in uninstall.GetSubKeyNames())
                {
                    using (RegistryKey product = uninstall.OpenSubKey(name))
                    {
                        if (product == null || !DISPLAY_NAME.Equals(product.GetValue("DisplayName")))
                        {
                            continue;
                        }
                    }
                    uninstall.DeleteSubKeyTree(name);
                    removed++;
                }
            }
        }
        if (removed == 0)
        {
            Console.Error.WriteLine(DISPLAY_NAME + " is not installed.");
            return 1;
        }
        return 0;
    }
}
