/*
 * Finds DataFlex Reports executables from two sources and returns them as one list sorted by name.
 * ProgIDs under HKCR whose names start with "DataFlex Reports" are read first, taking the
 * executable from each shell\open\command default value. Then folders matching "DataFlex Reports*"
 * under both Program Files roots are searched for a Developer Edition exe. One case-insensitive
 * set of paths is shared by both steps, so an exe already found in the registry is not added
 * again, and that entry keeps its RegistryKeyName.
 */
using System.IO;
using DataFlexOpener.Models;
using Microsoft.Win32;

namespace DataFlexOpener.Services;

/// <summary>
/// Discovers installed DataFlex Reports. Sources: HKCR registry classes (ProgIDs)
/// and well-known install folders, where only Developer Edition executables are used.
/// </summary>
public class ReportsDiscoveryService
{
    /// <summary>
    /// Both entries can resolve to the same path, so DiscoverFolderReports applies Distinct before
    /// scanning.
    /// </summary>
    private static readonly string[] SearchRoots =
    [
        Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
        Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),
    ];

    public List<DataFlexReports> DiscoverReports()
    {
        var results = new List<DataFlexReports>();
        var seenPaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        DiscoverRegistryReports(results, seenPaths);
        DiscoverFolderReports(results, seenPaths);

        return results.OrderBy(r => r.Name).ToList();
    }

    private static void DiscoverFolderReports(List<DataFlexReports> results, HashSet<string> seenPaths)
    {
        foreach (var root in SearchRoots.Distinct(StringComparer.OrdinalIgnoreCase))
        {
            if (!Directory.Exists(root)) continue;
            foreach (var dir in Directory.GetDirectories(root, "DataFlex Reports*"))
            {
                var folderName = Path.GetFileName(dir);
                // Only Developer Edition executables are valid for Design mode.
                var developerExe = Directory.GetFiles(dir, "DataFlex Reports*Developer Edition.exe")
                    .FirstOrDefault();
                // Only the first matching exe per folder is used; a folder with none is skipped.
                if (developerExe is null) continue;
                if (!seenPaths.Add(developerExe)) continue;

                results.Add(new DataFlexReports
                {
                    Name = folderName,
                    ExecutablePath = developerExe,
                    InstallPath = dir
                });
            }
        }
    }

    // ── Registry ──────────────────────────────────────────────────────────────

    private static void DiscoverRegistryReports(List<DataFlexReports> results, HashSet<string> seenPaths)
    {
        foreach (var keyName in Registry.ClassesRoot.GetSubKeyNames()
            .Where(k => k.StartsWith("DataFlex Reports", StringComparison.OrdinalIgnoreCase)))
        {
            using var classKey = Registry.ClassesRoot.OpenSubKey(keyName);
            using var cmdKey = classKey?.OpenSubKey(@"shell\open\command");
            var exePath = ExtractExecutablePath(cmdKey?.GetValue("") as string);
            // Commands that point at a file no longer on disk are dropped.
            if (string.IsNullOrEmpty(exePath) || !File.Exists(exePath)) continue;
            if (!seenPaths.Add(exePath)) continue;

            results.Add(new DataFlexReports
            {
                Name = Path.GetFileName(Path.GetDirectoryName(exePath)) ?? keyName,
                ExecutablePath = exePath,
                InstallPath = Path.GetDirectoryName(exePath) ?? "",
                RegistryKeyName = keyName
            });
        }
    }

    /// <summary>
    /// Extracts the executable path from a registry command string like:
    /// "C:\Program Files\WorldProgram\DataFlex Reports 33\DataFlex Reports 33 64bit Developer Edition.exe" "%1"
    /// </summary>
    private static string? ExtractExecutablePath(string? command)
    {
        if (string.IsNullOrWhiteSpace(command)) return null;
        command = Environment.ExpandEnvironmentVariables(command.Trim());

        // Quoted form: the path is the text between the first two quotes. The check endQuote > 1
        // rejects an empty "" pair and a string with no closing quote.
        if (command.StartsWith('"'))
        {
            var endQuote = command.IndexOf('"', 1);
            return endQuote > 1 ? command[1..endQuote] : null;
        }

        // Unquoted form: the path is cut right after the first ".exe". For example, C:\R\r.exe /p
        // %1 gives C:\R\r.exe, and a command without ".exe" gives null.
        var exeIdx = command.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
        return exeIdx >= 0 ? command[..(exeIdx + 4)].Trim() : null;
    }
}
