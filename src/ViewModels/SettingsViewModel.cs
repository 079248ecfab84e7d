/*
 * Holds an editable copy of the application settings for a settings view and turns it back into a
 * new settings object. The constructor spreads the settings, the discovered versions and the
 * reports into observable collections and toolkit-generated properties. Commands add and remove
 * workspaces and association rows, pick a folder and toggle the shell registration directly
 * through FileAssociationService. GetUpdatedSettings then rebuilds settings from the current
 * state, copying the window size and pin choice through unchanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DataFlexOpener.Models;
using DataFlexOpener.Services;
using Microsoft.Win32;

namespace DataFlexOpener.ViewModels;

public partial class SettingsViewModel : ObservableObject
{
    /// <summary>
    /// Window size and the pin prompt choice are not edited in this view, so they are held here
    /// only to be written back unchanged by GetUpdatedSettings.
    /// </summary>
    private readonly double _windowWidth;
    private readonly double _windowHeight;
    private readonly bool _dontAskAboutPinning;

    public ObservableCollection<DataFlexVersion> AvailableVersions { get; }
    public ObservableCollection<Workspace> Workspaces { get; }
    /// <summary>
    /// Holds one row per discovered version with its hidden flag; GetUpdatedSettings reads the
    /// flags back into HiddenVersionKeys.
    /// </summary>
    public ObservableCollection<VersionVisibility> VersionVisibilities { get; }
    public ObservableCollection<ReportsVisibility> ReportsVisibilities { get; }
    /// <summary>
    /// These are display rows for the stored file-version-to-reports mappings; a row removed here
    /// is missing from GetUpdatedSettings' result.
    /// </summary>
    public ObservableCollection<DrVersionAssociationView> DrVersionAssociations { get; }

    /// <summary>
    /// The ObservableProperty attribute generates a public SelectedPrimaryVersion property with
    /// change notification from this field, and the fields below get properties the same way.
    /// </summary>
    [ObservableProperty]
    private DataFlexVersion? _selectedPrimaryVersion;

    [ObservableProperty]
    private bool _showDataFlex;

    [ObservableProperty]
    private bool _showReports;

    [ObservableProperty]
    private bool _showWorkspaces;

    [ObservableProperty]
    private bool _isFileAssociationRegistered;

    [ObservableProperty]
    private string _newWorkspaceName = "";

    [ObservableProperty]
    private string _newWorkspacePath = "";

    [ObservableProperty]
    private Workspace? _selectedWorkspace;

    [ObservableProperty]
    private DrVersionAssociationView? _selectedDrVersionAssociation;

    public SettingsViewModel(AppSettings settings, List<DataFlexVersion> versions, List<DataFlexReports> reports)
    {
        _windowWidth = settings.WindowWidth;
        _windowHeight = settings.WindowHeight;
        _dontAskAboutPinning = settings.DontAskAboutPinning;

        AvailableVersions = new ObservableCollection<DataFlexVersion>(versions);

        Workspaces = new ObservableCollection<Workspace>(settings.Workspaces);

        // Hidden state is built only for versions discovered now, so stored keys for versions not
        // in this list are not carried into GetUpdatedSettings.
        VersionVisibilities = new ObservableCollection<VersionVisibility>(
            versions.Select(v => new VersionVisibility(v, settings.HiddenVersionKeys.Contains(v.VersionKey))));

        ReportsVisibilities = new ObservableCollection<ReportsVisibility>(
            reports.Select(r => new ReportsVisibility(r, settings.HiddenReportsPaths.Contains(r.ExecutablePath))));

        DrVersionAssociations = new ObservableCollection<DrVersionAssociationView>(
            settings.DrVersionAssociations.OrderBy(a => a.FileVersion).Select(a =>
            {
                // Reports are matched by executable path, ignoring case. An association whose
                // executable was not found still gets a row with a placeholder name, so it is kept
                // when settings are rebuilt.
                var matchingReports = reports.FirstOrDefault(r => r.ExecutablePath.Equals(a.ReportsExecutablePath, StringComparison.OrdinalIgnoreCase));
                return new DrVersionAssociationView(
                    a.FileVersion,
                    matchingReports?.Name ?? "Missing DataFlex Reports version",
                    a.ReportsExecutablePath);
            }));

        ShowDataFlex = settings.ShowDataFlex;
        ShowReports = settings.ShowReports;
        ShowWorkspaces = settings.ShowWorkspaces;

        // If the stored key matches no version, the first discovered version is used; with no
        // versions at all the selection is null.
        SelectedPrimaryVersion = versions.FirstOrDefault(v => v.VersionKey == settings.PrimaryVersionKey) ?? versions.FirstOrDefault();

        // Registration state is read once here and afterwards only tracked by
        // ToggleFileAssociation.
        IsFileAssociationRegistered = FileAssociationService.IsRegistered();
    }

    [RelayCommand]
    private void AddWorkspace()
    {
        // Both fields must hold non-whitespace text; otherwise nothing is added and the inputs
        // stay as typed.
        if (string.IsNullOrWhiteSpace(NewWorkspaceName) || string.IsNullOrWhiteSpace(NewWorkspacePath))
        {
            return;
        }

        Workspaces.Add(new Workspace
        {
            Name = NewWorkspaceName,
            Path = NewWorkspacePath
        });

        NewWorkspaceName = "";
        NewWorkspacePath = "";
    }

    [RelayCommand]
    private void RemoveWorkspace()
    {
        if (SelectedWorkspace != null)
        {
            Workspaces.Remove(SelectedWorkspace);
        }
    }

    [RelayCommand]
    private void BrowseWorkspacePath()
    {
        var dialog = new OpenFolderDialog
        {
            Title = "Select Workspace Folder"
        };

        if (dialog.ShowDialog() == true)
        {
            NewWorkspacePath = dialog.FolderName;
        }
    }

    [RelayCommand]
    private void ToggleFileAssociation()
    {
        // The flag is set from the action taken, not re-read from the registry.
        if (IsFileAssociationRegistered)
        {
            FileAssociationService.Unregister();
            IsFileAssociationRegistered = false;
        }
        else
        {
            FileAssociationService.Register();
            IsFileAssociationRegistered = true;
        }
    }

    [RelayCommand]
    private void RemoveDrVersionAssociation()
    {
        if (SelectedDrVersionAssociation != null)
        {
            DrVersionAssociations.Remove(SelectedDrVersionAssociation);
        }
    }

    /// <summary>
    /// Returns a new object rather than changing the one passed in; associations come out in row
    /// order, which the constructor sorted by FileVersion.
    /// </summary>
    public AppSettings GetUpdatedSettings() => new()
    {
        PrimaryVersionKey = SelectedPrimaryVersion?.VersionKey,
        ShowDataFlex = ShowDataFlex,
        ShowReports = ShowReports,
        ShowWorkspaces = ShowWorkspaces,
        Workspaces = Workspaces.ToList(),
        HiddenVersionKeys = VersionVisibilities.Where(v => v.IsHidden).Select(v => v.Version.VersionKey).ToList(),
        HiddenReportsPaths = ReportsVisibilities.Where(r => r.IsHidden).Select(r => r.Reports.ExecutablePath).ToList(),
        DrVersionAssociations = DrVersionAssociations.Select(a => new DrVersionAssociation
        {
            FileVersion = a.FileVersion,
            ReportsExecutablePath = a.ReportsExecutablePath
        }).ToList(),
        WindowWidth = _windowWidth,
        WindowHeight = _windowHeight,
        DontAskAboutPinning = _dontAskAboutPinning
    };
}
