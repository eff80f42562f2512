using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using Microsoft.Win32;
using Xunit;
using FENVOZO.EB.PlugIn.Capture;

// The installer custom action, run as an installer runs it, against the RegSVR32.EXE stand-in.
public class CaptureInstallerTests : IDisposable
{
    const string KeyPath = @"SYSTEM\CurrentControlSet\Control\Session Manager\Environment";
    const string Key = @"HKEY_LOCAL_MACHINE\" + KeyPath;
    /// <summary>
    /// This is read once per test instance, before anything changes Path, so Dispose can restore
    /// it. Null means the value did not exist, and Dispose then deletes it instead.
    /// </summary>
    readonly object savedPath = Registry.GetValue(Key, "Path", null);
    readonly string log = Path.GetTempFileName();
    /// <summary>
    /// The name ends in a slash because the tests join names onto it by plain concatenation, as in
    /// dir + "Plug.dll" and dir + "LScan".
    /// </summary>
    readonly string dir = Path.Combine(Path.GetTempPath(), "capture-test-" + Guid.NewGuid().ToString("N")) + "/";

    public CaptureInstallerTests()
    {
        string stubs = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(CaptureInstallerTests).Assembly.Location), "..", "stubs"));
        string path = Environment.GetEnvironmentVariable("PATH");
        // A new instance is built for each test, so without this check the stubs folder would be
        // added again every time.
        if (!path.StartsWith(stubs))
            Environment.SetEnvironmentVariable("PATH", stubs + ":" + path);
        // Path gets the same value as PATH because environment names differ by case on a host
        // where ':' separates path entries.
        Environment.SetEnvironmentVariable("Path", Environment.GetEnvironmentVariable("PATH"));
        Environment.SetEnvironmentVariable("REGSVR32_LOG", log);
        Directory.CreateDirectory(dir);
        // An empty file is enough here. The failing-registration test passes Missing.dll instead,
        // which does not exist in this folder.
        File.WriteAllText(dir + "Plug.dll", "");
    }

    public void Dispose()
    {
        if (savedPath == null)
            Registry.LocalMachine.OpenSubKey(KeyPath, true).DeleteValue("Path", false);
        else
            Registry.SetValue(Key, "Path", savedPath);
        File.Delete(log);
        Directory.Delete(dir, true);
    }

    static string SystemPath => (string)Registry.GetValue(Key, "Path", null);

    /// <summary>
    /// Install and Commit run on one action with one state object, as an installer runs them.
    /// Passing null for plugIn leaves out PlugInPath, and the rollback test relies on this to show
    /// that no registration is made.
    /// </summary>
    Hashtable Install(string plugIn = "Plug.dll")
    {
        var action = new CMGuardianInstallerCustomAction { Context = new InstallContext() };
        action.Context.Parameters["ProgramFilesDirParam"] = dir;
        action.Context.Parameters["ThirdPartyPath"] = "LScan";
        if (plugIn != null)
            action.Context.Parameters["PlugInPath"] = plugIn;
        var state = new Hashtable();
        action.Install(state);
        action.Commit(state);
        return state;
    }

    /// <summary>
    /// A new action with an empty context stands for a later installer run, so only the saved state
    /// carries over.
    /// </summary>
    static CMGuardianInstallerCustomAction Action() => new CMGuardianInstallerCustomAction { Context = new InstallContext() };

    [Fact]
    public void InstallPutsTheFolderInFrontAndRegistersThenUninstallUndoesBoth()
    {
        Registry.SetValue(Key, "Path", "/usr/bin;/bin");
        var state = Install();
        // The folder is put ahead of the existing entries.
        Assert.Equal(dir + "LScan;/usr/bin;/bin", SystemPath);
        Assert.Equal(new[] { "/S " + dir + "Plug.dll" }, File.ReadAllLines(log));

        // Before uninstalling, Path is given the folder twice, once in upper case, plus an empty
        // entry. All three are removed, which shows that matching ignores case and that empty
        // entries are dropped.
        Registry.SetValue(Key, "Path", "/usr/bin;;" + dir.ToUpper() + "LSCAN;/bin;" + dir + "LScan");
        Action().Uninstall(state);
        Assert.Equal("/usr/bin;/bin", SystemPath);
        Assert.Equal("/S /U " + dir + "Plug.dll", File.ReadAllLines(log)[1]);
    }

    [Fact]
    public void PathKeepsItsVariableReferencesThroughInstallAndUninstall()
    {
        // An ExpandString value holding an unexpanded %HOME% checks that both the value's kind and
        // its variable reference survive the install and the uninstall.
        Registry.SetValue(Key, "Path", "%HOME%/bin;/bin", RegistryValueKind.ExpandString);
        Action().Uninstall(Install());
        using (var key = Registry.LocalMachine.OpenSubKey(KeyPath))
        {
            Assert.Equal("%HOME%/bin;/bin", key.GetValue("Path", null, RegistryValueOptions.DoNotExpandEnvironmentNames));
            Assert.Equal(RegistryValueKind.ExpandString, key.GetValueKind("Path"));
        }
    }

    [Fact]
    public void FolderAlreadyOnPathStaysThroughInstallAndUninstall()
    {
        Registry.SetValue(Key, "Path", "/bin;" + dir.ToUpper() + "LSCAN");
        var state = Install();
        // When the folder is already on Path in any case, Install leaves Path untouched and
        // Uninstall leaves it too, so only a folder the install added is taken off. The single log
        // line shows that registration still ran once.
        Assert.Equal("/bin;" + dir.ToUpper() + "LSCAN", SystemPath);
        Assert.Single(File.ReadAllLines(log));

        Action().Uninstall(state);
        Assert.Equal("/bin;" + dir.ToUpper() + "LSCAN", SystemPath);
    }

    [Fact]
    public void RollbackTakesTheFolderOffPathWithoutRegsvr()
    {
        Registry.SetValue(Key, "Path", "/bin");
        var state = Install(null);
        Assert.Equal(dir + "LScan;/bin", SystemPath);
        Action().Rollback(state);
        Assert.Equal("/bin", SystemPath);
        // Rollback restores Path without calling regsvr, and an install without PlugInPath made no
        // call either, so the log stays empty.
        Assert.Empty(File.ReadAllLines(log));
    }

    [Fact]
    public void RegsvrFailureIsAnInstallException()
    {
        Registry.SetValue(Key, "Path", "/bin");
        Assert.Throws<InstallException>(() => Install("Missing.dll"));
    }
}
