using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Microsoft.Win32;
using FENVOZO.EB.PlugIn.Capture;

// Does the installer's part for the custom action, and no more:
//   install <ProgramFilesDir> <ThirdPartyPath> [PlugInPath]   Install then Commit (Rollback if either throws)
//   uninstall                                                  Uninstall with the saved state
//   rollback                                                   Rollback with the saved state
// The state dictionary is kept in a file beside the custom action, as an installer keeps it.
static class Program
{
    const string SystemPathKey = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Session Manager\Environment";

    static int Main(string[] args)
    {
        string stateFile = Path.ChangeExtension(typeof(CMGuardianInstallerCustomAction).Assembly.Location, ".InstallState");
        var action = new CMGuardianInstallerCustomAction { Context = new InstallContext() };
        try
        {
            // Playing the operating system: a new machine's registry holds no system Path yet, and
            // the process environment names it PATH, where Windows names it Path.
            if (Registry.GetValue(SystemPathKey, "Path", null) == null)
                Registry.SetValue(SystemPathKey, "Path", Environment.GetEnvironmentVariable("PATH") ?? "");
            if (Environment.GetEnvironmentVariable("Path") == null)
                Environment.SetEnvironmentVariable("Path", Environment.GetEnvironmentVariable("PATH"));

            IDictionary state;
            switch (args.Length > 0 ? args[0] : "")
            {
                case "install" when args.Length >= 3:
                    action.Context.Parameters["ProgramFilesDirParam"] = args[1];
                    action.Context.Parameters["ThirdPartyPath"] = args[2];
                    if (args.Length > 3)
                        action.Context.Parameters["PlugInPath"] = args[3];
                    state = new Hashtable();
                    try
                    {
                        action.Install(state);
                        action.Commit(state);
                    }
                    catch
                    {
                        action.Rollback(state);
                        throw;
                    }
                    using (var file = File.Create(stateFile))
                        new BinaryFormatter().Serialize(file, state);
                    break;
                case "uninstall":
                case "rollback":
                    using (var file = File.OpenRead(stateFile))
                        state = (IDictionary)new BinaryFormatter().Deserialize(file);
                    if (args[0] == "uninstall")
                        action.Uninstall(state);
                    else
                        action.Rollback(state);
                    File.Delete(stateFile);
                    break;
                default:
                    Console.Error.WriteLine("usage: CaptureInstall install <ProgramFilesDir> <ThirdPartyPath> [PlugInPath] | uninstall | rollback");
                    return 2;
            }
            Console.WriteLine("{0} done; system Path: {1}", args[0], Registry.GetValue(SystemPathKey, "Path", null));
            return 0;
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine("{0}: {1}", args[0], ex.Message);
            return 1;
        }
    }
}
