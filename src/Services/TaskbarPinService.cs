using System;
using System.IO;
using System.Runtime.InteropServices;

namespace DataFlexOpener.Services;

/// <summary>
/// Pin state is read from the per-user pinned-shortcut folder, not from any shell API.
/// </summary>
public static class TaskbarPinService
{
    /// <summary>
    /// Determines if an application has been pinned to the Windows taskbar
    /// by inspecting the user's TaskBar folder to see if a shortcut points to our executable.
    /// </summary>
    public static bool IsAppPinned()
    {
        var exePath = Environment.ProcessPath;
        if (string.IsNullOrEmpty(exePath)) return false;

        var taskbarDir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "Microsoft", "Internet Explorer", "Quick Launch", "User Pinned", "TaskBar");

        if (!Directory.Exists(taskbarDir)) return false;

        // WScript.Shell is the COM object able to read .lnk targets; when it is not registered the
        // app is treated as not pinned.
        var shellType = Type.GetTypeFromProgID("WScript.Shell");
        if (shellType == null) return false;

        dynamic? shell = Activator.CreateInstance(shellType);
        if (shell == null) return false;

        try
        {
            foreach (var lnk in Directory.EnumerateFiles(taskbarDir, "*.lnk"))
            {
                dynamic? shortcut = null;
                try
                {
                    // Each shortcut is a separate COM object and is released in finally, even on
                    // early return.
                    shortcut = shell.CreateShortcut(lnk);
                    // We compare the shortcut's target path against our current process path
                    string? targetPath = shortcut.TargetPath;
                    // Only an exact path match counts, ignoring case; a shortcut to a copy
                    // elsewhere does not.
                    if (string.Equals(targetPath, exePath, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
                catch { /* Ignore broken or inaccessible shell links */ }
                finally
                {
                    if (shortcut != null)
                        Marshal.FinalReleaseComObject(shortcut);
                }
            }
        }
        finally
        {
            // The shell object is released after the loop whether a match returned early or not.
            Marshal.FinalReleaseComObject(shell);
        }

        return false;
    }
}
