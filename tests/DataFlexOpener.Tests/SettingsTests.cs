/*
 * Exercises SettingsViewModel and AppSettings. It covers adding and removing workspaces, how
 * GetUpdatedSettings merges edits with fields the window does not edit, toggling file associations
 * in the registry, and a save and load round trip. The class joins the Registry collection because
 * the association test writes to the shared in-memory registry.
 */
using DataFlexOpener.Models;
using DataFlexOpener.Services;
using DataFlexOpener.ViewModels;
using Microsoft.Win32;

namespace DataFlexOpener.Tests;

[Collection("Registry")]
public class SettingsTests
{
    private static readonly List<DataFlexVersion> Versions =
    [
        new() { Name = "DataFlex 19.1", VersionKey = "19.1" },
        new() { Name = "DataFlex 2023", VersionKey = "23.0" }
    ];

    private static readonly List<DataFlexReports> Reports =
    [
        new() { Name = "DataFlex Reports 7", ExecutablePath = "/opt/DR7/DR7.exe" },
        new() { Name = "DataFlex Reports 8", ExecutablePath = "/opt/DR8/DR8.exe" }
    ];

    [Fact]
    public void WorkspaceIsAddedOnlyWithNameAndFolder()
    {
        var viewModel = new SettingsViewModel(new AppSettings(), Versions, Reports) { NewWorkspacePath = "/ws/Order" };

        // The name is still empty, so nothing is added and the typed path is kept.
        viewModel.AddWorkspaceCommand.Execute(null);
        Assert.Empty(viewModel.Workspaces);
        Assert.Equal("/ws/Order", viewModel.NewWorkspacePath);

        viewModel.NewWorkspaceName = "Order";
        viewModel.AddWorkspaceCommand.Execute(null);
        Assert.Equal("/ws/Order", Assert.Single(viewModel.Workspaces).Path);
        // A successful add clears both input fields.
        Assert.Equal(("", ""), (viewModel.NewWorkspaceName, viewModel.NewWorkspacePath));

        viewModel.SelectedWorkspace = viewModel.Workspaces[0];
        // Removal acts on SelectedWorkspace, and GetUpdatedSettings then shows the list empty.
        viewModel.RemoveWorkspaceCommand.Execute(null);
        Assert.Empty(viewModel.GetUpdatedSettings().Workspaces);
    }

    [Fact]
    public void UpdatedSettingsKeepWhatTheWindowDoesNotEdit()
    {
        var settings = new AppSettings
        {
            PrimaryVersionKey = "23.0",
            HiddenVersionKeys = ["19.1", "9.9"],
            DrVersionAssociations =
            [
                new() { FileVersion = 12, ReportsExecutablePath = "/opt/DR8/DR8.exe" },
                new() { FileVersion = 5, ReportsExecutablePath = "/opt/Gone/DR.exe" },
                new() { FileVersion = 9, ReportsExecutablePath = "/opt/DR7/DR7.exe" }
            ],
            WindowWidth = 500,
            WindowHeight = 600,
            DontAskAboutPinning = true
        };
        var viewModel = new SettingsViewModel(settings, Versions, Reports);

        // PrimaryVersionKey "23.0" selects the second version.
        Assert.Equal(Versions[1], viewModel.SelectedPrimaryVersion);
        // The rows come ordered by file version: 5, 9, 12. Version 5 points at an executable no
        // known Reports has, so it gets the "Missing" name. Version 9 maps to Reports 7 and
        // version 12 to Reports 8.
        Assert.Equal(["Missing DataFlex Reports version", "DataFlex Reports 7", "DataFlex Reports 8"],
            viewModel.DrVersionAssociations.Select(a => a.ReportsName));
        viewModel.SelectedPrimaryVersion = Versions[0];
        // This hides Reports 8. Index 1 follows the Reports list order.
        viewModel.ReportsVisibilities[1].IsHidden = true;
        viewModel.SelectedDrVersionAssociation = viewModel.DrVersionAssociations[1];
        // This removes the row for file version 9, index 1 in the sorted rows.
        viewModel.RemoveDrVersionAssociationCommand.Execute(null);

        var updated = viewModel.GetUpdatedSettings();

        Assert.Equal("19.1", updated.PrimaryVersionKey);
        // "9.9" matches no known version and is dropped, while "19.1" stays hidden.
        Assert.Equal(["19.1"], updated.HiddenVersionKeys);
        Assert.Equal(["/opt/DR8/DR8.exe"], updated.HiddenReportsPaths);
        // The association to the missing executable survives, and the removed one is gone.
        Assert.Equal([(5u, "/opt/Gone/DR.exe"), (12u, "/opt/DR8/DR8.exe")],
            updated.DrVersionAssociations.Select(a => (a.FileVersion, a.ReportsExecutablePath)));
        // Width, height and the pinning flag pass through unchanged.
        Assert.Equal((500.0, 600.0, true), (updated.WindowWidth, updated.WindowHeight, updated.DontAskAboutPinning));
    }

    [Fact]
    public void FileAssociationToggleRegistersEachExtensionForThisProgram()
    {
        var viewModel = new SettingsViewModel(new AppSettings(), Versions, Reports);
        // A fresh AppSettings starts unregistered in this run's registry.
        Assert.False(viewModel.IsFileAssociationRegistered);

        viewModel.ToggleFileAssociationCommand.Execute(null);

        Assert.True(FileAssociationService.IsRegistered());
        // Each extension's default value names a "DataFlexOpener" + extension class. That class's
        // open command is the quoted process path followed by "%1".
        foreach (var ext in new[] { ".vw", ".rv", ".sws", ".ws", ".dd", ".pkg", ".dr" })
        {
            using var extKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Classes\" + ext);
            Assert.Equal("DataFlexOpener" + ext, extKey?.GetValue(""));
            using var command = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Classes\DataFlexOpener" + ext + @"\shell\open\command");
            Assert.Equal($"\"{Environment.ProcessPath}\" \"%1\"", command?.GetValue(""));
        }

        // A second toggle unregisters. The .dr key below shows the extension keys themselves are
        // removed, not just emptied.
        viewModel.ToggleFileAssociationCommand.Execute(null);

        Assert.False(viewModel.IsFileAssociationRegistered);
        Assert.False(FileAssociationService.IsRegistered());
        Assert.Null(Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Classes\.dr"));
    }

    [Fact]
    public void SavedSettingsLoadBack()
    {
        // The application-data folder is a fresh one (TestEnvironment), so no file is there yet.
        var defaults = AppSettings.Load();
        // With no settings file, Load returns defaults: Reports shown, width 340, no workspaces.
        Assert.Equal((true, 340.0, 0), (defaults.ShowReports, defaults.WindowWidth, defaults.Workspaces.Count));

        new AppSettings
        {
            ShowReports = false,
            Workspaces = [new() { Name = "Order", Path = "/ws/Order" }],
            HiddenVersionKeys = ["19.1"],
            HiddenReportsPaths = ["/opt/DR7/DR7.exe"],
            DrVersionAssociations = [new() { FileVersion = 12, ReportsExecutablePath = "/opt/DR8/DR8.exe" }]
        }.Save();
        // Each field set above must come back from the file written by Save.
        var loaded = AppSettings.Load();

        Assert.False(loaded.ShowReports);
        Assert.Equal(("Order", "/ws/Order"), (loaded.Workspaces[0].Name, loaded.Workspaces[0].Path));
        Assert.Equal(["19.1"], loaded.HiddenVersionKeys);
        Assert.Equal(["/opt/DR7/DR7.exe"], loaded.HiddenReportsPaths);
        Assert.Equal((12u, "/opt/DR8/DR8.exe"), (loaded.DrVersionAssociations[0].FileVersion, loaded.DrVersionAssociations[0].ReportsExecutablePath));
    }
}
