using System.IO;

namespace DataFlexOpener.Services;

/// <summary>
/// Parses DataFlex Studio .sws workspace files to extract the DataFlex version
/// associated with a workspace.
/// </summary>
public class SwsParserService
{
    /// <summary>
    /// Reads the SWS file and returns a dictionary of key-value pairs.
    /// Returns an empty dictionary if the file is missing.
    /// </summary>
    public Dictionary<string, string> Parse(string swsFilePath)
    {
        // Keys match ignoring case, so "dfversion" finds "DFVersion".
        var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        if (!File.Exists(swsFilePath))
            return result;

        // SWS is a text file; each line is key=value.
        foreach (var line in File.ReadLines(swsFilePath))
        {
            var trimmed = line.Trim();
            // Lines starting with '#' or ';' are comments.
            if (string.IsNullOrEmpty(trimmed) || trimmed.StartsWith('#') || trimmed.StartsWith(';'))
                continue;

            var eqIdx = trimmed.IndexOf('=');
            // A line with no '=' or an empty key (leading '=') is ignored.
            if (eqIdx <= 0) continue;

            var key   = trimmed[..eqIdx].Trim();
            var value = trimmed[(eqIdx + 1)..].Trim();
            // A repeated key keeps its last value.
            result[key] = value;
        }

        return result;
    }

    /// <summary>
    /// Tries to extract a DataFlex version key like "17.2" from the .sws file.
    /// </summary>
    public string? GetDataFlexVersion(string swsFilePath)
    {
        var values = Parse(swsFilePath);

        // Common SWS keys that hint at version:
        // e.g. DFVersion=17.2  or  DataFlexVersion=17.2
        string[] versionKeys = ["DFVersion", "DataFlexVersion", "Version", "VDFVersion", "CompilerVersion"];
        // Keys are tried in this order; the first non-empty value wins, so "DFVersion" outranks
        // "Version".
        foreach (var key in versionKeys)
        {
            if (values.TryGetValue(key, out var ver) && !string.IsNullOrEmpty(ver))
                return ver;
        }

        return null;
    }

    /// <summary>
    /// Looks for an .sws file in the given directory or its parent.
    /// </summary>
    public static string? FindSwsFile(string startPath)
    {
        // Check start directory itself
        var hit = Directory.GetFiles(startPath, "*.sws").FirstOrDefault();
        // With several .sws files the first returned by the file system is used, with no defined
        // order.
        if (hit != null) return hit;

        // Check parent directory
        var parent = Directory.GetParent(startPath)?.FullName;
        if (parent != null)
        {
            // Only one level up is searched; a workspace deeper than that is not found.
            hit = Directory.GetFiles(parent, "*.sws").FirstOrDefault();
            if (hit != null) return hit;
        }

        return null;
    }
}
