/*
 * Builds the list of installed editor versions from the local machine registry, reading both the
 * native vendor key and its 32-bit WOW6432Node counterpart. Each version subkey supplies an
 * install root from Defaults\VDFRootDir, a display name and a located Studio.exe. Entries with no
 * root, a root already seen or no executable are skipped, and the result is sorted by version key
 * name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DataFlexOpener.Models;
using Microsoft.Win32;

namespace DataFlexOpener.Services;

public class RegistryDiscoveryService
{
    private static readonly string[] RegistryPaths =
    [
        @"SOFTWARE\Data Access Worldwide\DataFlex",
        @"SOFTWARE\WOW6432Node\Data Access Worldwide\DataFlex"
    ];

    public List<DataFlexVersion> DiscoverVersions()
    {
        var versions = new List<DataFlexVersion>();
        // Duplicates across both keys are found by install root, ignoring case, so the key listed
        // first in RegistryPaths wins.
        var seenPaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (var registryPath in RegistryPaths)
        {
            using var baseKey = Registry.LocalMachine.OpenSubKey(registryPath);
            if (baseKey is null)
            {
                continue;
            }

            foreach (var versionKeyName in baseKey.GetSubKeyNames())
            {
                using var versionKey = baseKey.OpenSubKey(versionKeyName);
                if (versionKey is null)
                {
                    continue;
                }

                using var defaultsKey = versionKey.OpenSubKey("Defaults");
                var installPath = defaultsKey?.GetValue("VDFRootDir") as string;

                if (string.IsNullOrEmpty(installPath) || !seenPaths.Add(installPath))
                {
                    continue;
                }

                // When no description is stored, a name is built from the version key name.
                var name = versionKey.GetValue("CurrentVersionDescription") as string
                    ?? $"DataFlex {versionKeyName}";

                var dataFlexVersion = new DataFlexVersion
                {
                    Name = name,
                    VersionKey = versionKeyName,
                    InstallPath = installPath,
                    ExecutablePath = FindExecutable(installPath, "Studio.exe")
                };

                if (!string.IsNullOrEmpty(dataFlexVersion.ExecutablePath))
                {
                    versions.Add(dataFlexVersion);
                }
            }
        }

        // Sorting is by the key name as a string, not as a number.
        return versions.OrderBy(v => v.VersionKey).ToList();
    }

    private static string FindExecutable(string installPath, string exeName)
    {
        // The probe order is Bin64, then Bin, then the root. The first file that exists wins, and
        // an empty string means none was found.
        var paths = new[]
        {
            Path.Combine(installPath, "Bin64", exeName),
            Path.Combine(installPath, "Bin", exeName),
            Path.Combine(installPath, exeName)
        };

        foreach (var path in paths)
        {
            if (File.Exists(path))
            {
                return path;
            }
        }

        return "";
    }
}
