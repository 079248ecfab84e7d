namespace DataFlexOpener.ViewModels;

/// <summary>
/// A remembered .DR association as the settings window shows it, with the Reports name to display.
/// </summary>
public class DrVersionAssociationView(uint fileVersion, string reportsName, string reportsExecutablePath)
{
    public uint FileVersion { get; } = fileVersion;
    public string ReportsName { get; } = reportsName;
    public string ReportsExecutablePath { get; } = reportsExecutablePath;
}
