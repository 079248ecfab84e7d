/*
 * Starts the editor or the reports executable through the shell, choosing arguments and the
 * working directory from what is on disk. For a file, LaunchVersion looks for exactly one .sws
 * file in the file's folder, then in its parent, and passes it with -x. LaunchWorkspace does the
 * same for a chosen folder but shows an error and stops when several .sws files exist. Every path
 * ends in Launch.
 */
using System.Diagnostics;
using System.IO;
using System.Windows;
using DataFlexOpener.Models;

namespace DataFlexOpener.Services;

public class ProcessLauncherService
{
    public void LaunchVersion(DataFlexVersion version, string? filePath = null)
    {
        if (filePath != null)
        {
            var fileDirectory = Path.GetDirectoryName(filePath) ?? "";

            // First, check for a single .sws in the file's own directory (workspace case)
            var swsPath = FindSingleSws(fileDirectory);

            // Example: for C:\App\AppSrc\Order.vw, C:\App\AppSrc is tried first, then C:\App; zero
            // or several matches in a folder count as none.
            if (swsPath == null)
            {
                // Fallback: check one level up
                var parentDirectory = Path.GetDirectoryName(fileDirectory) ?? "";
                swsPath = FindSingleSws(parentDirectory);
            }

            if (swsPath != null)
            {
                // The working directory becomes the folder holding the .sws, not the opened file's
                // folder.
                Launch(version.ExecutablePath, $"-x\"{swsPath}\" \"{filePath}\"", Path.GetDirectoryName(swsPath) ?? "");
            }
            else
            {
                Launch(version.ExecutablePath, $"\"{filePath}\"", version.InstallPath);
            }
        }
        else
        {
            Launch(version.ExecutablePath, null, version.InstallPath);
        }
    }

    public void LaunchReports(DataFlexReports reports, string? filePath = null)
    {
        if (filePath != null)
        {
            Launch(reports.ExecutablePath, $"-report \"{filePath}\"", reports.InstallPath);
        }
        else
        {
            Launch(reports.ExecutablePath, null, reports.InstallPath);
        }
    }

    public void LaunchWorkspace(DataFlexVersion version, string workspacePath)
    {
        // GetFiles throws DirectoryNotFoundException when workspacePath does not exist, so callers
        // must pass an existing folder.
        var swsFiles = Directory.GetFiles(workspacePath, "*.sws");
        if (swsFiles.Length > 1)
        {
            MessageBox.Show("Multiple .sws files found in:\n" + workspacePath +
                "\n\nPlease ensure only one .sws file exists in the workspace folder.",
                "DataFlex Opener", MessageBoxButton.OK, MessageBoxImage.Error);
            return;
        }

        if (swsFiles.Length == 1)
        {
            Launch(version.ExecutablePath, "-x\"" + swsFiles[0] + "\"", workspacePath);
        }
        else
        {
            Launch(version.ExecutablePath, null, workspacePath);
        }
    }

    private static string? FindSingleSws(string directory)
    {
        // A root directory has no parent name, so the empty string lands here and ends the search.
        if (string.IsNullOrEmpty(directory) || !Directory.Exists(directory))
        {
            return null;
        }

        var swsFiles = Directory.GetFiles(directory, "*.sws");
        // Several .sws files are treated the same as none, and the caller falls back to the next
        // folder or to a plain launch.
        if (swsFiles.Length != 1)
        {
            return null;
        }
        return swsFiles[0];
    }

    private static void Launch(string executablePath, string? arguments, string? workingDirectory)
    {
        // UseShellExecute lets the shell start the program; an empty working directory leaves the
        // calling process's current directory in effect.
        var startInfo = new ProcessStartInfo
        {
            FileName = executablePath,
            UseShellExecute = true,
            WorkingDirectory = workingDirectory ?? ""
        };

        if (!string.IsNullOrEmpty(arguments))
        {
            startInfo.Arguments = arguments;
        }

        Process.Start(startInfo);
    }
}
