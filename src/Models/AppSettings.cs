/*
 * Holds user preferences and saves them as indented JSON in a "DataFlexOpener\settings.json" file
 * under the roaming application-data folder. Load returns a default instance when the file is
 * missing or deserializes to null. Save writes the current object over the file.
 */
using System.IO;
using System.Text.Json;

namespace DataFlexOpener.Models;

public class AppSettings
{
    private static readonly string SettingsDir = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DataFlexOpener");
    private static readonly string SettingsPath = Path.Combine(SettingsDir, "settings.json");

    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true
    };

    public bool ShowDataFlex { get; set; } = true;
    public bool ShowReports { get; set; } = true;
    public bool ShowWorkspaces { get; set; } = true;

    public List<Workspace> Workspaces { get; set; } = [];
    public List<string> HiddenVersionKeys { get; set; } = [];
    public List<string> HiddenReportsPaths { get; set; } = [];

    public List<DrVersionAssociation> DrVersionAssociations { get; set; } = [];

    public string? PrimaryVersionKey { get; set; }

    // Window size persistence
    public double WindowWidth { get; set; } = 340;
    public double WindowHeight { get; set; } = 400;

    public bool DontAskAboutPinning { get; set; }

    /// <summary>
    /// Properties missing from the JSON keep their initializer defaults, so adding a property here
    /// keeps older settings files loadable.
    /// </summary>
    public static AppSettings Load()
    {
        if (!File.Exists(SettingsPath))
            return new AppSettings();
        var json = File.ReadAllText(SettingsPath);
        return JsonSerializer.Deserialize<AppSettings>(json, JsonOptions) ?? new AppSettings();
    }

    public void Save()
    {
        // CreateDirectory does nothing when the folder already exists, so Save also works on first
        // run before any file is written.
        Directory.CreateDirectory(SettingsDir);
        var json = JsonSerializer.Serialize(this, JsonOptions);
        File.WriteAllText(SettingsPath, json);
    }
}
