/*
 * Shows three lists (DataFlex versions, Reports installs and saved workspaces) and opens the
 * chosen entry through ProcessLauncherService. The settings decide which list groups are visible
 * and which versions and Reports are left out. Double-click or Enter routes the selected item
 * through Open by its type. The Settings button edits a SettingsViewModel in a modal
 * SettingsWindow; on OK it replaces the settings, saves them, rebuilds the lists and raises
 * JumpListRefreshRequested. Closing the window stores its size in the settings and saves them.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DataFlexOpener.Models;
using DataFlexOpener.Services;
using DataFlexOpener.ViewModels;

namespace DataFlexOpener.Views;

public partial class MainWindow : Window
{
    private readonly List<DataFlexVersion> _versions;
    private readonly List<DataFlexReports> _reports;
    private readonly ProcessLauncherService _launcherService;
    private readonly SwsParserService _swsParser;
    /// <summary>
    /// Not readonly: Settings_Click swaps in the dialog's updated settings object, and later reads
    /// such as ShowLists and Window_Closing use the new one.
    /// </summary>
    private AppSettings _settings;

    /// <summary>
    /// Raised after the settings were changed and saved, so App rebuilds the jump list.
    /// </summary>
    public event Action? JumpListRefreshRequested;

    public MainWindow(List<DataFlexVersion> versions, List<DataFlexReports> reports, AppSettings settings,
        ProcessLauncherService launcherService, SwsParserService swsParser)
    {
        InitializeComponent();
        _versions = versions;
        _reports = reports;
        _settings = settings;
        _launcherService = launcherService;
        _swsParser = swsParser;

        // The size comes from the settings here, and Window_Closing writes it back.
        Width = settings.WindowWidth;
        Height = settings.WindowHeight;
        ShowLists();
    }

    private void ShowLists()
    {
        VersionsGroup.Visibility = _settings.ShowDataFlex ? Visibility.Visible : Visibility.Collapsed;
        ReportsGroup.Visibility = _settings.ShowReports ? Visibility.Visible : Visibility.Collapsed;
        WorkspacesGroup.Visibility = _settings.ShowWorkspaces ? Visibility.Visible : Visibility.Collapsed;

        // Hidden versions are matched by VersionKey and hidden Reports by ExecutablePath. A fresh
        // list is built on each call, so running ShowLists again after a settings change rebinds
        // the filtered result. Workspaces are bound unfiltered.
        VersionsList.ItemsSource = _versions.Where(v => !_settings.HiddenVersionKeys.Contains(v.VersionKey)).ToList();
        ReportsList.ItemsSource = _reports.Where(r => !_settings.HiddenReportsPaths.Contains(r.ExecutablePath)).ToList();
        WorkspacesList.ItemsSource = _settings.Workspaces;
    }

    /// <summary>
    /// Open switches on the item's type, so this handler serves any list it is wired to. With
    /// nothing selected the item is null and nothing opens.
    /// </summary>
    private void List_MouseDoubleClick(object sender, MouseButtonEventArgs e) => Open(((ListBox)sender).SelectedItem);

    private void List_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
            Open(((ListBox)sender).SelectedItem);
    }

    /// <summary>
    /// Passing null as the file launches the program with no document. An item of any other type,
    /// or null, matches no case and is ignored.
    /// </summary>
    private void Open(object? item)
    {
        switch (item)
        {
            case DataFlexVersion version:
                _launcherService.LaunchVersion(version, null);
                break;
            case DataFlexReports reports:
                _launcherService.LaunchReports(reports, null);
                break;
            case Workspace workspace:
                OpenWorkspace(workspace);
                break;
        }
    }

    /// <summary>
    /// Picks the version as "--workspace N" does: the one the workspace's .sws names, else the
    /// primary version; with no version installed nothing is launched.
    /// </summary>
    private void OpenWorkspace(Workspace workspace)
    {
        var swsFile = SwsParserService.FindSwsFile(workspace.Path);
        var key = swsFile is null ? null : _swsParser.GetDataFlexVersion(swsFile);

        // An empty key skips both lookups. The key is first compared with VersionKey, then looked
        // for inside Name, both ignoring case. For example, ".sws" key "2023" matches no
        // VersionKey "23.0", but it is found in Name "DataFlex 2023".
        var version = string.IsNullOrEmpty(key) ? null
            : _versions.FirstOrDefault(v => v.VersionKey.Equals(key, StringComparison.OrdinalIgnoreCase))
              ?? _versions.FirstOrDefault(v => v.Name.Contains(key, StringComparison.OrdinalIgnoreCase));
        // With no match, the fallback is the version whose key equals PrimaryVersionKey, then the
        // first version in the list.
        version ??= _versions.FirstOrDefault(v => v.VersionKey == _settings.PrimaryVersionKey) ?? _versions.FirstOrDefault();

        if (version is not null)
            _launcherService.LaunchWorkspace(version, workspace.Path);
    }

    private void Settings_Click(object sender, RoutedEventArgs e)
    {
        var viewModel = new SettingsViewModel(_settings, _versions, _reports);
        var window = new SettingsWindow(viewModel) { Owner = this };
        // Cancel or closing the dialog leaves _settings and the lists as they were.
        if (window.ShowDialog() != true) return;

        // The lists are rebuilt from the new settings only after they are saved, and only then is
        // the jump-list refresh requested.
        _settings = viewModel.GetUpdatedSettings();
        _settings.Save();
        ShowLists();
        JumpListRefreshRequested?.Invoke();
    }

    private void Window_Closing(object? sender, CancelEventArgs e)
    {
        // The size is saved on every close, together with everything else in _settings.
        _settings.WindowWidth = Width;
        _settings.WindowHeight = Height;
        _settings.Save();
    }
}
