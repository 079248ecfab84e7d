/*
 * Starts the application, finds the installed DataFlex and DataFlex Reports versions, and then
 * takes one of two paths. With a command-line argument it does one launch and exits. Without one
 * it runs a single main window. The arguments come from the jump list tasks built here
 * ("--launch", "--reports", "--workspace") or are a file path, which is routed by its extension.
 * For workspaces and ordinary files, the DataFlex version is read from a .sws file in the folder
 * when one exists, with the primary version as the fallback. Settings and discovered lists are
 * fields shared by every handler, and BuildJumpList refreshes them.
 */
using DataFlexOpener.Models;
using DataFlexOpener.Services;
using DataFlexOpener.Views;
using System.IO;
using System.Windows;
using System.Windows.Shell;

namespace DataFlexOpener;

public partial class App : Application
{
    /// <summary>
    /// These services are created once and used by both the command-line path and the window path;
    /// the launcher and parser are also passed to MainWindow.
    /// </summary>
    private readonly RegistryDiscoveryService      _registryService  = new();
    private readonly ReportsDiscoveryService       _reportsService   = new();
    private readonly ProcessLauncherService        _launcherService  = new();
    private readonly SwsParserService              _swsParser        = new();

    /// <summary>
    /// Stays null in command-line mode, which is why OnExit disposes it with a null-conditional
    /// call.
    /// </summary>
    private SingleInstanceService? _singleInstance;
    private List<DataFlexVersion>  _versions = [];
    private List<DataFlexReports>  _reports  = [];
    /// <summary>
    /// Assigned first thing in OnStartup; every handler below reads it, so none may run before
    /// startup.
    /// </summary>
    private AppSettings            _settings = null!;

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        DispatcherUnhandledException += (_, ex) =>
        {
            MessageBox.Show(ex.Exception.ToString(), "DataFlex Opener Error");
            // Marking the exception handled keeps the app running after the message box instead of
            // letting WPF terminate it.
            ex.Handled = true;
        };

        try
        {
            _settings = AppSettings.Load();

            // Discover installed versions
            _versions = _registryService.DiscoverVersions();
            _reports  = _reportsService.DiscoverReports();

            // Any argument at all takes the command-line path: no single-instance check and no
            // window, and HandleArguments ends with Shutdown.
            if (e.Args.Length > 0)
            {
                HandleArguments(e.Args);
                return; // app will self-shutdown
            }

            // Normal UI mode — single instance
            _singleInstance = new SingleInstanceService();
            // If another instance already holds the lock, this process exits without showing
            // anything.
            if (!_singleInstance.TryAcquire())
            {
                Shutdown();
                return;
            }

            _singleInstance.FileRequested += OnFileRequested;

            BuildJumpList();

            var mainWindow = new MainWindow(_versions, _reports, _settings, _launcherService, _swsParser);
            mainWindow.JumpListRefreshRequested += () => BuildJumpList();
            MainWindow = mainWindow;

            // Waiting for Loaded lets the prompt be owned by a visible window. It is skipped when
            // the user opted out or the app is already pinned, and settings are saved only when
            // "don't ask again" was ticked.
            mainWindow.Loaded += (_, _) =>
            {
                if (_settings.DontAskAboutPinning) return;
                if (TaskbarPinService.IsAppPinned()) return;

                var win = new PinPromptWindow { Owner = mainWindow };
                win.ShowDialog();

                if (win.DontAskAgain)
                {
                    _settings.DontAskAboutPinning = true;
                    _settings.Save();
                }
            };

            mainWindow.Show();
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.ToString(), "DataFlex Opener Startup Error");
            // Exit code 1 marks a failed start.
            Shutdown(1);
        }
    }

    // ── CLI argument handling ──
    private void HandleArguments(string[] args)
    {
        var arg = args[0];

        switch (arg)
        {
            // The when-guards mean a switch with no value, such as "--launch" alone, falls to
            // default and is treated as a file path.
            case "--launch" when args.Length > 1:
            {
                // Launch a specific version by key
                var version = _versions.FirstOrDefault(v => v.VersionKey == args[1]);
                if (version is not null)
                    _launcherService.LaunchVersion(version, null);
                break;
            }
            case "--reports" when args.Length > 1:
            {
                // A non-numeric value makes int.Parse throw, which the catch in OnStartup reports
                // before calling Shutdown(1).
                var idx = int.Parse(args[1]);
                // The index refers to a position in the discovered reports list, so it only
                // matches the jump list entry if discovery returns the same order in this new
                // process.
                if (idx >= 0 && idx < _reports.Count)
                    _launcherService.LaunchReports(_reports[idx], null);
                break;
            }
            case "--workspace" when args.Length > 1:
            {
                var wsIndex = int.Parse(args[1]);
                if (wsIndex >= 0 && wsIndex < _settings.Workspaces.Count)
                {
                    var ws = _settings.Workspaces[wsIndex];
                    HandleWorkspaceOpen(ws);
                }
                break;
            }
            default:
                // Treat as a file path — route by file type
                HandleFileOpen(arg);
                break;
        }

        // Runs after every case, including those that launched nothing.
        Shutdown();
    }

    private void HandleWorkspaceOpen(Workspace workspace)
    {
        var swsFile = SwsParserService.FindSwsFile(workspace.Path);
        DataFlexVersion? version = null;

        if (swsFile is not null)
        {
            var migratedKey = _swsParser.GetDataFlexVersion(swsFile);
            version = FindVersionByKey(migratedKey);
        }

        // Covers both a missing .sws file and a key that matches no installed version; with no
        // versions installed, nothing is launched.
        version ??= GetPrimaryVersion();
        if (version is not null)
            _launcherService.LaunchWorkspace(version, workspace.Path);
    }

    private void HandleFileOpen(string filePath)
    {
        if (!File.Exists(filePath)) return;

        var ext = Path.GetExtension(filePath);

        if (ext.Equals(".dr", StringComparison.OrdinalIgnoreCase))
        {
            HandleReportsFileOpen(filePath);
            return;
        }

        if (ext.Equals(".ws", StringComparison.OrdinalIgnoreCase)
         || ext.Equals(".sws", StringComparison.OrdinalIgnoreCase))
        {
            // A workspace file stands for its folder. For example, C:\Apps\Order\Order.sws gives
            // Path C:\Apps\Order and Name Order.
            var dir = Path.GetDirectoryName(filePath) ?? "";
            var ws = new Workspace { Name = Path.GetFileName(dir), Path = dir };
            HandleWorkspaceOpen(ws);
            return;
        }

        // Other files look for a .sws next to them and use the same version fallback as
        // workspaces.
        var swsFile = SwsParserService.FindSwsFile(Path.GetDirectoryName(filePath) ?? "");
        DataFlexVersion? version = null;

        if (swsFile is not null)
        {
            var migratedKey = _swsParser.GetDataFlexVersion(swsFile);
            version = FindVersionByKey(migratedKey);
        }

        version ??= GetPrimaryVersion();
        if (version is null) return;

        _launcherService.LaunchVersion(version, filePath);
    }

    private void HandleReportsFileOpen(string filePath)
    {
        if (_reports.Count == 0)
        {
            MessageBox.Show("No DataFlex Reports versions were found.", "DataFlex Opener",
                MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        // When the file's version can't be read, no stored association is used or saved, but the
        // picker is still offered.
        var fileVersion = DrFileVersionService.ReadVersion(filePath);
        var reports = fileVersion.HasValue ? FindAssociatedReportsVersion(fileVersion.Value) : null;
        // The picker appears only when there is no stored association or its executable is no
        // longer among the discovered versions.
        reports ??= PromptForReportsVersion(fileVersion);

        if (reports is null) return;

        // Remembering the choice lets later files with the same version skip the picker.
        if (fileVersion.HasValue)
            SaveReportsVersionAssociation(fileVersion.Value, reports);

        _launcherService.LaunchReports(reports, filePath);
    }

    private DataFlexReports? PromptForReportsVersion(uint? fileVersion)
    {
        var picker = new ReportsVersionPickerWindow(_reports, fileVersion);
        // WPF makes the first window created the MainWindow when none is set, so in command-line
        // mode that can be the picker itself, and a window can't own itself.
        if (MainWindow is not null && MainWindow != picker)
            picker.Owner = MainWindow;

        // Cancel or close returns false or null, which both become null here.
        return picker.ShowDialog() == true ? picker.SelectedReports : null;
    }

    private DataFlexReports? FindAssociatedReportsVersion(uint fileVersion)
    {
        var associatedPath = _settings.DrVersionAssociations
            .FirstOrDefault(a => a.FileVersion == fileVersion)?.ReportsExecutablePath;

        if (string.IsNullOrWhiteSpace(associatedPath))
            return null;

        // The stored path is compared case-insensitively, as is done when saving.
        return _reports.FirstOrDefault(r =>
            r.ExecutablePath.Equals(associatedPath, StringComparison.OrdinalIgnoreCase));
    }

    private void SaveReportsVersionAssociation(uint fileVersion, DataFlexReports reports)
    {
        var existing = _settings.DrVersionAssociations
            .FirstOrDefault(a => a.FileVersion == fileVersion);

        // An unchanged association returns early so the settings file isn't rewritten.
        if (existing is not null &&
            existing.ReportsExecutablePath.Equals(reports.ExecutablePath, StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        if (existing is null)
        {
            _settings.DrVersionAssociations.Add(new DrVersionAssociation
            {
                FileVersion = fileVersion,
                ReportsExecutablePath = reports.ExecutablePath
            });
        }
        else
        {
            existing.ReportsExecutablePath = reports.ExecutablePath;
        }

        _settings.Save();
    }

    // ── Another instance requested a file ──
    private void OnFileRequested(string message)
    {
        // Invoke runs the open on the UI thread, which it needs for dialogs, and the calling
        // thread waits until it finishes.
        Dispatcher.Invoke(() => HandleFileOpen(message));
    }

    // ── Jump List (called on startup and when the main window requests a refresh) ──
    public void BuildJumpList()
    {
        // Reloading from disk picks up changes made in the main window before the items are
        // rebuilt.
        _settings = AppSettings.Load();
        _versions = _registryService.DiscoverVersions();
        _reports  = _reportsService.DiscoverReports();

        var jumpList = new JumpList();
        var appPath  = Environment.ProcessPath ?? "";

        if (_settings.ShowDataFlex)
        {
            foreach (var v in _versions.Where(v => !_settings.HiddenVersionKeys.Contains(v.VersionKey)))
            {
                jumpList.JumpItems.Add(new JumpTask
                {
                    Title            = v.Name,
                    Arguments        = $"--launch {v.VersionKey}",
                    ApplicationPath  = appPath,
                    CustomCategory   = "DataFlex"
                });
            }
        }

        if (_settings.ShowReports)
        {
            for (int i = 0; i < _reports.Count; i++)
            {
                // Hidden reports are skipped, but i still counts the full list, so "--reports i"
                // stays a valid index into the discovered list.
                if (_settings.HiddenReportsPaths.Contains(_reports[i].ExecutablePath)) continue;
                jumpList.JumpItems.Add(new JumpTask
                {
                    Title           = _reports[i].Name,
                    Arguments       = $"--reports {i}",
                    ApplicationPath = appPath,
                    CustomCategory  = "Reports"
                });
            }
        }

        if (_settings.ShowWorkspaces)
        {
            // Workspaces have no hidden filter; the argument indexes the saved workspace list
            // directly.
            for (int i = 0; i < _settings.Workspaces.Count; i++)
            {
                var ws = _settings.Workspaces[i];
                jumpList.JumpItems.Add(new JumpTask
                {
                    Title           = ws.Name,
                    Description     = ws.Path,
                    Arguments       = $"--workspace {i}",
                    ApplicationPath = appPath,
                    CustomCategory  = "Workspaces"
                });
            }
        }

        JumpList.SetJumpList(this, jumpList);
    }

    // ── Helpers ──
    private DataFlexVersion? GetPrimaryVersion()
    {
        // Prefers the configured primary key, then the first discovered version, and returns null
        // when none are installed.
        return _versions.FirstOrDefault(v => v.VersionKey == _settings.PrimaryVersionKey)
               ?? _versions.FirstOrDefault();
    }

    private DataFlexVersion? FindVersionByKey(string? versionKey)
    {
        if (string.IsNullOrEmpty(versionKey)) return null;
        // Tries an exact key match ignoring case, then any version whose name contains the key.
        // For example, a key "20.0" would match a version named "DataFlex 20.0".
        return _versions.FirstOrDefault(v => v.VersionKey.Equals(versionKey, StringComparison.OrdinalIgnoreCase))
            ?? _versions.FirstOrDefault(v => v.Name.Contains(versionKey, StringComparison.OrdinalIgnoreCase));
    }

    protected override void OnExit(ExitEventArgs e)
    {
        // Releases the single-instance hold so a later start can acquire it.
        _singleInstance?.Dispose();
        base.OnExit(e);
    }
}
