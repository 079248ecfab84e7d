using System.Runtime.CompilerServices;

namespace DataFlexOpener.Tests;

internal static class TestEnvironment
{
    /// <summary>
    /// Points the application-data folder at a fresh temporary one before AppSettings first reads
    /// it, so no test touches a real user's settings.
    /// </summary>
    [ModuleInitializer]
    internal static void UseTemporaryApplicationData() =>
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory().FullName);

    /// <summary>
    /// Creates an empty file at the joined path, with its folders, and returns the path.
    /// </summary>
    internal static string CreateEmptyFile(string[] parts)
    {
        var path = Path.Combine(parts);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, "");
        return path;
    }
}

/// <summary>
/// The registry stand-in is one per process, so the tests that use it run one at a time.
/// </summary>
[CollectionDefinition("Registry")]
public class RegistryCollection;
