/*
 * Adds, removes and checks per-user shell associations that open each listed extension with the
 * running executable. Register writes three keys for each extension: an extension-to-ProgId key, a
 * ProgId description and an open command. Unregister deletes the extension and ProgId trees. Both
 * then notify the shell, and IsRegistered reads one command back to compare it with this process.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace DataFlexOpener.Services;

public class FileAssociationService
{
    /// <summary>
    /// Each entry gets its own ProgId by prefixing the application name, e.g. ".vw" gives
    /// "DataFlexOpener.vw".
    /// </summary>
    private static readonly string[] Extensions = [".vw", ".rv", ".sws", ".ws", ".dd", ".pkg", ".dr"];
    private const int SHCNE_ASSOCCHANGED = 0x08000000;
    private const int SHCNF_IDLIST = 0x0000;

    [DllImport("shell32.dll")]
    private static extern void SHChangeNotify(int wEventId, int uFlags, nint dwItem1, nint dwItem2);

    public static void Register()
    {
        var exePath = Environment.ProcessPath;
        // ProcessPath can be null, and without it no command line can be written, so nothing is
        // registered.
        if (string.IsNullOrEmpty(exePath))
        {
            return;
        }

        foreach (var ext in Extensions)
        {
            var progId = "DataFlexOpener" + ext;

            // Register extension -> ProgId
            using (var key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Classes\" + ext))
            {
                key.SetValue("", progId);
            }

            // Register ProgId with description
            using (var key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Classes\" + progId))
            {
                key.SetValue("", "DataFlex " + ext.TrimStart('.') + " File");
            }

            // Register shell command
            using (var key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Classes\" + progId + @"\shell\open\command"))
            {
                // The shell replaces %1 with the opened file's path; both paths are quoted so
                // spaces in them survive.
                key.SetValue("", "\"" + exePath + "\" \"%1\"");
            }
        }

        SHChangeNotify(SHCNE_ASSOCCHANGED, SHCNF_IDLIST, 0, 0);
    }

    public static void Unregister()
    {
        foreach (var ext in Extensions)
        {
            var progId = "DataFlexOpener" + ext;

            try
            {
                // Passing false makes a missing key a no-op instead of an exception.
                Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\Classes\" + ext, false);
            }
            catch
            {
                // Ignore failures on individual keys
            }

            try
            {
                Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\Classes\" + progId, false);
            }
            catch
            {
                // Ignore failures on individual keys
            }
        }

        // SHCNE_ASSOCCHANGED tells the shell that associations changed, so icons and open commands
        // are refreshed without a restart.
        SHChangeNotify(SHCNE_ASSOCCHANGED, SHCNF_IDLIST, 0, 0);
    }

    public static bool IsRegistered()
    {
        var exePath = Environment.ProcessPath;
        if (string.IsNullOrEmpty(exePath))
        {
            return false;
        }

        // Only the .vw command is checked, and a case-insensitive substring match against this
        // process path counts as registered.
        using var key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Classes\DataFlexOpener.vw\shell\open\command");
        var value = key?.GetValue("") as string;
        return value?.Contains(exePath, StringComparison.OrdinalIgnoreCase) ?? false;
    }
}
