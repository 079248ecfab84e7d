namespace DataFlexOpener.Models;

/// <summary>
/// Stores a user's association between a .DR file version
/// and the DataFlex Reports executable they want to use to open files of that version.
/// </summary>
public class DrVersionAssociation
{
    /// <summary>
    /// Version number read from a .DR file; the executable path chosen for it is stored alongside.
    /// </summary>
    public uint FileVersion { get; set; }
    public string ReportsExecutablePath { get; set; } = "";
}
