/*
 * Checks version and Reports discovery against the in-memory registry. Each test writes keys,
 * creates empty files in its own temporary folder, runs discovery, then checks which installs
 * survive, in what order, and their names and paths. Dispose deletes the keys the tests write so
 * the next test in the Registry collection starts clean.
 */
using DataFlexOpener.Services;
using Microsoft.Win32;

namespace DataFlexOpener.Tests;

[Collection("Registry")]
public sealed class DiscoveryTests : IDisposable
{
    private const string DataFlexKey = @"SOFTWARE\Data Access Worldwide\DataFlex";
    /// <summary>
    /// xUnit builds a new instance per test, so each test gets its own folder.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory().FullName;

    public void Dispose()
    {
        // throwOnMissingSubKey is false because a test may not have created all of these keys.
        Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Data Access Worldwide", false);
        Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\WOW6432Node", false);
        // ClassesRoot's names are copied into an array before any deletion, so removing keys while
        // looping does not disturb the enumeration.
        foreach (var name in Registry.ClassesRoot.GetSubKeyNames().Where(n => n.StartsWith("DataFlex Reports")))
            Registry.ClassesRoot.DeleteSubKeyTree(name, false);
    }

    private string CreateFile(params string[] parts) => TestEnvironment.CreateEmptyFile([_dir, .. parts]);

    private static void AddInstall(string registryPath, string key, string? rootDir, string? description = null)
    {
        // CreateSubKey makes any missing intermediate keys. The description and the
        // Defaults\VDFRootDir value are written only when given, so a test can leave either out.
        using var versionKey = Registry.LocalMachine.CreateSubKey(registryPath + @"\" + key);
        if (description is not null) versionKey.SetValue("CurrentVersionDescription", description);
        using var defaults = versionKey.CreateSubKey("Defaults");
        if (rootDir is not null) defaults.SetValue("VDFRootDir", rootDir);
    }

    [Fact]
    public void DataFlexVersionsAreFoundWithTheirStudioOnce()
    {
        var bin64 = CreateFile("DF23", "Bin64", "Studio.exe");
        CreateFile("DF23", "Bin", "Studio.exe");
        AddInstall(DataFlexKey, "23.0", Path.Combine(_dir, "DF23"), "DataFlex 2023");
        // The same 23.0 install is also registered under WOW6432Node, and the assertions below
        // expect it just once.
        AddInstall(@"SOFTWARE\WOW6432Node\Data Access Worldwide\DataFlex", "23.0", Path.Combine(_dir, "DF23"));
        var bin = CreateFile("DF19", "Bin", "Studio.exe");
        CreateFile("DF19", "Studio.exe");
        AddInstall(DataFlexKey, "19.1", Path.Combine(_dir, "DF19"), "DataFlex 19.1");
        var root = CreateFile("DF18", "Studio.exe");
        AddInstall(DataFlexKey, "18.2", Path.Combine(_dir, "DF18"));
        Directory.CreateDirectory(Path.Combine(_dir, "DF17"));
        AddInstall(DataFlexKey, "17.0", Path.Combine(_dir, "DF17"));
        AddInstall(DataFlexKey, "20.0", null, "No root folder");

        var versions = new RegistryDiscoveryService().DiscoverVersions();

        // 17.0 has a folder but no Studio.exe, and 20.0 has no root folder, so both are dropped.
        // The rest come sorted by key, and 18.2, which has no description, is named "DataFlex
        // 18.2".
        Assert.Equal(["18.2", "19.1", "23.0"], versions.Select(v => v.VersionKey));
        Assert.Equal(["DataFlex 18.2", "DataFlex 19.1", "DataFlex 2023"], versions.Select(v => v.Name));
        // Bin64 wins over Bin (DF23), and Bin wins over the install folder itself (DF19). DF18 has
        // only the root Studio.exe.
        Assert.Equal([root, bin, bin64], versions.Select(v => v.ExecutablePath));
        Assert.Equal(Path.Combine(_dir, "DF23"), versions[2].InstallPath);
    }

    private static void AddReportsClass(string name, string command)
    {
        // The open command is the key's default value, so it is written under the empty name.
        using var key = Registry.ClassesRoot.CreateSubKey(name + @"\shell\open\command");
        key.SetValue("", command);
    }

    [Fact]
    public void DataFlexReportsAreFoundFromTheirOpenCommand()
    {
        var quoted = CreateFile("DataFlex Reports 8", "DataFlex Reports 8 Developer Edition.exe");
        AddReportsClass("DataFlex Reports 8.Report", "\"" + quoted + "\" \"%1\"");
        var unquoted = CreateFile("DataFlex Reports 7", "DR7.exe");
        AddReportsClass("DataFlex Reports 7.Report", unquoted + " %1");
        // This class points at an executable that was never created, so it must not be discovered.
        AddReportsClass("DataFlex Reports 6.Report", "\"" + Path.Combine(_dir, "gone.exe") + "\" \"%1\"");

        var reports = new ReportsDiscoveryService().DiscoverReports();

        // Names drop the ".Report" suffix and come sorted. Quoted and unquoted command lines both
        // yield the bare executable path without "%1". InstallPath is the executable's folder.
        Assert.Equal(["DataFlex Reports 7", "DataFlex Reports 8"], reports.Select(r => r.Name));
        Assert.Equal([unquoted, quoted], reports.Select(r => r.ExecutablePath));
        Assert.Equal(Path.GetDirectoryName(quoted), reports[1].InstallPath);
        Assert.Equal("DataFlex Reports 8.Report", reports[1].RegistryKeyName);
    }
}
