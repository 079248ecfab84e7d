/*
 * Replaces Studio and Reports with a shell script that writes its working folder and arguments to
 * a log, then checks the folder and command line ProcessLauncherService starts each file with. The
 * script and SetUnixFileMode need a Unix-like system.
 */
using DataFlexOpener.Models;
using DataFlexOpener.Services;

namespace DataFlexOpener.Tests;

public class LauncherTests
{
    private readonly string _dir = Directory.CreateTempSubdirectory().FullName;
    private readonly string _exe;
    private readonly string _log;

    /// <summary>
    /// An executable script stands in for Studio and Reports: it records its working folder and
    /// arguments, one a line.
    /// </summary>
    public LauncherTests()
    {
        _exe = Path.Combine(_dir, "Install", "Studio.exe");
        _log = Path.Combine(_dir, "launch.log");
        Directory.CreateDirectory(Path.GetDirectoryName(_exe)!);
        // The script writes to a .tmp file and then renames it, so WaitForLaunch sees the log only
        // once it is complete. The first line is $PWD, then one line per argument.
        File.WriteAllText(_exe, $"#!/bin/sh\nprintf '%s\\n' \"$PWD\" \"$@\" > '{_log}.tmp' && mv '{_log}.tmp' '{_log}'\n");
        File.SetUnixFileMode(_exe, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
    }

    private string[] WaitForLaunch()
    {
        // Polls at most 200 × 50 ms, that is 10 seconds. If the log never appears, ReadAllLines
        // throws and the test fails.
        for (var i = 0; i < 200 && !File.Exists(_log); i++) Thread.Sleep(50);
        return File.ReadAllLines(_log);
    }

    private string CreateFile(params string[] parts) => TestEnvironment.CreateEmptyFile([_dir, .. parts]);

    private DataFlexVersion Version => new() { ExecutablePath = _exe, InstallPath = Path.GetDirectoryName(_exe)! };

    [Fact]
    public void SourceFileOpensWithTheWorkspaceOneFolderUp()
    {
        var sws = CreateFile("Ws", "App.sws");
        var file = CreateFile("Ws", "AppSrc", "Order.vw");

        new ProcessLauncherService().LaunchVersion(Version, file);

        // App.sws sits one folder above AppSrc, so Studio starts in Ws with "-x" plus the .sws
        // path, then the file.
        Assert.Equal([Path.Combine(_dir, "Ws"), "-x" + sws, file], WaitForLaunch());
    }

    [Fact]
    public void SourceFileBesideTwoWorkspacesOpensAloneFromTheInstallFolder()
    {
        CreateFile("Ws", "AppSrc", "A.sws");
        CreateFile("Ws", "AppSrc", "B.sws");
        var file = CreateFile("Ws", "AppSrc", "Order.vw");

        new ProcessLauncherService().LaunchVersion(Version, file);

        // Two .sws files leave the workspace undecided, so none is passed. Studio starts in the
        // install folder with only the file.
        Assert.Equal([Version.InstallPath, file], WaitForLaunch());
    }

    [Fact]
    public void ReportOpensInDataFlexReports()
    {
        var report = CreateFile("Reports", "Orders.dr");
        var reports = new DataFlexReports { ExecutablePath = _exe, InstallPath = _dir };

        new ProcessLauncherService().LaunchReports(reports, report);

        // Reports starts in its InstallPath with "-report" followed by the report path.
        Assert.Equal([_dir, "-report", report], WaitForLaunch());
    }
}
