using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

// Runs the built program under Mono as a user does: from stubs/, with HOME a new
// folder that holds the apps' folders and Mono's registry; its name holds a server's
// name, as a profile's path may.
public class ProgramTests : IDisposable
{
    static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
    static string Uninstalled(string id) => Path.Combine(Root, "stubs/Microsoft Silverlight/5.1.50918.0/Silverlight.Configuration.exe -uninstallApp " + id + " -origin http://srv/");
    readonly string Home = Directory.CreateTempSubdirectory("srv1").FullName;

    public void Dispose() => Directory.Delete(Home, true);

    void App(string id, bool folder, bool entry, string quote = "")
    {
        if (folder) Directory.CreateDirectory(Path.Combine(Home, ".local/share/Microsoft/Silverlight/OutOfBrowser", id));
        if (!entry) return;
        string key = Directory.CreateDirectory(Path.Combine(Home, ".mono/registry/CurrentUser/software/microsoft/windows/currentversion/uninstall", id)).FullName;
        File.WriteAllText(Path.Combine(key, "values.xml"), "<values><value name=\"UninstallString\" type=\"string\">" + quote +
            @"C:\Program Files (x86)\Microsoft Silverlight\4.0.60831.0\Silverlight.Configuration.exe" + quote + " -uninstallApp " + id + " -origin http://srv/</value></values>");
    }

    // What the program and the uninstallers it starts print; with a dialog to wait
    // for, it is killed once xdotool has found a window titled ERROR.
    string[] Run(bool error, params string[] args)
    {
        var psi = new ProcessStartInfo("mono") { WorkingDirectory = Path.Combine(Root, "stubs"), RedirectStandardOutput = true };
        psi.ArgumentList.Add(Path.Combine(Root, "src/bin/Debug/net48/TWS_UninstallAllCaller.exe"));
        foreach (string a in args) psi.ArgumentList.Add(a);
        psi.Environment["HOME"] = Home;
        psi.Environment["MONO_IOMAP"] = "all";
        using var p = Process.Start(psi);
        var output = p.StandardOutput.ReadToEndAsync();
        using var search = error ? Process.Start("timeout", "60 xdotool search --sync --name ^ERROR$") : null;
        search?.WaitForExit();
        bool exited = p.WaitForExit(error ? 0 : 60000);
        if (!exited) p.Kill(true);
        Assert.Equal(0, search?.ExitCode ?? 0);
        Assert.Equal(!error, exited);
        return output.Result.Split('\n', StringSplitOptions.RemoveEmptyEntries).Order().ToArray();
    }

    [Fact]
    public void ServerUninstallsItsAppsThatHaveAnEntry()
    {
        App("111.srv1", true, true);
        App("222.srv1", false, true, "\"");
        App("333.srv2", true, true);
        Assert.Equal(new[] { Uninstalled("111.srv1"), Uninstalled("222.srv1") }, Run(false, "SRV1"));
    }

    [Fact]
    public void AllUninstallsEveryAppFolderThatHasAnEntry()
    {
        App("111.srv1", true, true);
        App("333.srv2", true, true);
        App("444.srv3", true, false);
        Assert.Equal(new[] { Uninstalled("111.srv1"), Uninstalled("333.srv2") }, Run(false, "all"));
    }

    [Fact]
    public void FailuresShowTheErrorDialog()
    {
        App("111.srv1", true, true);
        Assert.Empty(Run(true));
        Assert.Empty(Run(true, "srv9"));
    }
}
