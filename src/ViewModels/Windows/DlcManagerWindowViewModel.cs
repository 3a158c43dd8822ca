/*
 * Drives a window that lists one app's downloadable content. It loads the DLC manifest and the
 * saved per-DLC state from the DLC service and merges them, with entitlement ownership, into
 * DlcInfo items. It then reacts to each item's IsEnabled toggle: switching it on asks for
 * confirmation, or opens the redeem dialog when the item is locked, then resolves an install
 * folder, reads the build's VersionInfo file and downloads through DownloadManager. Switching it
 * off deletes the install folder. Dialogs are reached only through the Interaction properties, so
 * the view must register handlers for them. LoadDlcAsync has to be called after construction, and
 * Cleanup before the window is dropped so the event subscriptions are removed.
 */
using Avalonia.Threading;
using GameLauncher.Models.App;
using GameLauncher.Models.Dlc;
using GameLauncher.Services.Analytics;
using GameLauncher.Services.Dlc;
using GameLauncher.Services.Licensing;
using GameLauncherCore;
using GameLauncherCore.DownloadMonitor.Models;
using GameLauncherCore.DownloadMonitor.Services;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace GameLauncher.ViewModels.Windows;
using App = global::GameLauncher.App;

public sealed class DlcManagerWindowViewModel : ReactiveObject
{
    /// <summary>
    /// Set only by the two-argument constructor; with the parameterless one it stays null, and
    /// every method that needs it returns early or sets IsEmpty.
    /// </summary>
    private readonly AppInfo _appInfo;
    private readonly IDlcService? _dlcService;
    /// <summary>
    /// Resolved from App.ServiceProvider and may stay null, in which case every item's IsOwned is
    /// false.
    /// </summary>
    private readonly IEntitlementService? _entitlementService;

    private bool _isLoading;
    public bool IsLoading
    {
        get => _isLoading;
        set => this.RaiseAndSetIfChanged(ref _isLoading, value);
    }

    /// <summary>
    /// Also set to true when loading throws, not only when the manifest has no entries.
    /// </summary>
    private bool _isEmpty;
    public bool IsEmpty
    {
        get => _isEmpty;
        set => this.RaiseAndSetIfChanged(ref _isEmpty, value);
    }

    private string _appTitle = string.Empty;
    public string AppTitle
    {
        get => _appTitle;
        set => this.RaiseAndSetIfChanged(ref _appTitle, value);
    }

    private string _dlcCountText = string.Empty;
    public string DlcCountText
    {
        get => _dlcCountText;
        set => this.RaiseAndSetIfChanged(ref _dlcCountText, value);
    }

    /// <summary>
    /// Every item added here has OnDlcItemPropertyChanged attached, which Cleanup detaches.
    /// </summary>
    public ObservableCollection<DlcInfo> DlcItems { get; } = [];

    /// <summary>
    /// The handler gets the prompt text; a false result makes the caller revert the toggle or abort
    /// the update.
    /// </summary>
    public Interaction<string, bool> ConfirmInteraction { get; } = new();
    /// <summary>
    /// The handler gets the DLC title and returns the chosen folder; a null or empty result is
    /// treated as a cancel.
    /// </summary>
    public Interaction<string, string?> ShowFolderPicker { get; } = new();

    /// <summary>
    /// Interaction to show a DLC key redemption dialog. The handler creates and shows the dialog,
    /// then returns <c>true</c> if the entitlement was derived (or already owned), <c>false</c> otherwise.
    /// </summary>
    public Interaction<DlcInfo, bool> ShowRedeemDialog { get; } = new();

    public ReactiveCommand<Unit, Unit> CloseCommand { get; }
    public ReactiveCommand<DlcInfo, Unit> UpdateDlcCommand { get; }
    public ReactiveCommand<DlcInfo, Unit> OpenInstallFolderCommand { get; }
    public ReactiveCommand<DlcInfo, Unit> OpenInteractionUrlCommand { get; }
    public ReactiveCommand<DlcInfo, Unit> RedeemDlcCommand { get; }

    public event EventHandler? CloseRequested;

    /// <summary>
    /// Builds only the commands, so an instance made this way has no services and LoadDlcAsync just
    /// reports an empty list.
    /// </summary>
    public DlcManagerWindowViewModel()
    {
        CloseCommand = ReactiveCommand.Create(OnClose);
        UpdateDlcCommand = ReactiveCommand.CreateFromTask<DlcInfo>(OnUpdateDlcAsync);
        OpenInstallFolderCommand = ReactiveCommand.Create<DlcInfo>(OnOpenInstallFolder);
        OpenInteractionUrlCommand = ReactiveCommand.Create<DlcInfo>(OnOpenInteractionUrl);
        RedeemDlcCommand = ReactiveCommand.CreateFromTask<DlcInfo>(OnRedeemDlcAsync);
    }

    public DlcManagerWindowViewModel(AppInfo appInfo, IDlcService dlcService)
        : this()
    {
        _appInfo = appInfo ?? throw new ArgumentNullException(nameof(appInfo));
        _dlcService = dlcService;

        AppTitle = appInfo.App?.Title ?? "Unknown App";

        // Resolve entitlement service for lock state
        if (App.ServiceProvider is not null)
        {
            // GetService returns null when no IEntitlementService is registered, which leaves
            // ownership checks at false.
            _entitlementService = App.ServiceProvider.GetService<IEntitlementService>();
            if (_entitlementService is not null)
            {
                // The service holds a reference to this view model through this handler until
                // Cleanup removes it.
                _entitlementService.EntitlementsChanged += OnEntitlementsChanged;
            }
        }
    }

    public async Task LoadDlcAsync()
    {
        if (_appInfo?.App is null || _dlcService is null)
        {
            IsEmpty = true;
            return;
        }

        IsLoading = true;
        IsEmpty = false;

        try
        {
            var dlcs = await _dlcService.GetDlcManifestAsync(_appInfo.App.Id);

            var savedStates = await _dlcService.LoadDlcStateAsync(_appInfo.App.Id);

            // Cleared only after both service calls have returned, so the previous list stays in
            // place if either of them throws.
            DlcItems.Clear();

            // The Production environment is matched by name, ignoring case; if the app has none,
            // currentEnv is null.
            var currentEnv = _appInfo.App.Environments?.FirstOrDefault(e =>
                e.Name.Equals("Production", StringComparison.OrdinalIgnoreCase));

            foreach (var dlc in dlcs)
            {
                var item = new DlcInfo
                {
                    Dlc = dlc
                };

                // Prefers the DLC environment whose EnvironmentId equals the Production
                // environment's Id, otherwise takes the DLC's first environment. A DLC with no
                // environments gets no BuildBaseUrl, so a later install stops at the missing-URL
                // check.
                var envData = dlc.Environments?.FirstOrDefault(e =>
                    currentEnv != null && e.EnvironmentId == currentEnv.Id)
                    ?? dlc.Environments?.FirstOrDefault();

                if (envData != null)
                {
                    item.BuildBaseUrl = envData.BuildBaseUrl;
                    item.FileSizeInBytes = envData.UncompressedFileSizeInBytes;
                    item.ServerPatchVersion = envData.PatchVersion;
                    App.LogErrorToFile(
                        $"[DlcManagerVM] DLC '{dlc.Title}' size: {envData.UncompressedFileSizeInBytes} bytes, ServerPV: {item.ServerPatchVersion}, SizeText: {item.SizeText}, InstallMode: {dlc.InstallMode}");
                }

                // Saved state is matched by DLC Id. Saved entries for DLCs no longer in the
                // manifest are never added, so the next SaveStateAsync writes the list without
                // them.
                var saved = savedStates.FirstOrDefault(s => s.Dlc.Id == dlc.Id);
                if (saved != null)
                {
                    item.IsEnabled = saved.IsEnabled;
                    item.IsInstalled = saved.IsInstalled;
                    item.InstallPath = saved.InstallPath;
                    item.InstalledPatchVersion = saved.InstalledPatchVersion;
                }

                item.IsOwned = _entitlementService?.IsDlcOwned(dlc.Id) ?? false;

                // Attached only after the saved IsEnabled has been copied in, so restoring state
                // does not fire the install or uninstall prompts.
                item.PropertyChanged += OnDlcItemPropertyChanged;
                DlcItems.Add(item);
            }

            // For example, 1 item gives "1 DLC", 0 gives "0 DLCs" and 3 gives "3 DLCs".
            DlcCountText = DlcItems.Count == 1 ? "1 DLC" : $"{DlcItems.Count} DLCs";
            IsEmpty = DlcItems.Count == 0;
        }
        catch (Exception ex)
        {
            App.LogErrorToFile($"[DlcManagerVM] LoadDlcAsync error: {ex.Message}");
            IsEmpty = true;
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Only IsEnabled changes are handled; every other property change on an item, such as progress
    /// or ownership, returns at once.
    /// </summary>
    private async void OnDlcItemPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(DlcInfo.IsEnabled) || sender is not DlcInfo dlcInfo) return;

        // A locked item switched on is turned back off and the redeem dialog opens instead; a
        // successful redemption only updates IsOwned, so the user must switch the item on again.
        if (dlcInfo.IsEnabled && dlcInfo.IsLocked)
        {
            // Posted: a change made while the switch is still writing IsEnabled does not reach the switch.
            Dispatcher.UIThread.Post(() => RevertToggle(dlcInfo, false));
            await OnRedeemDlcAsync(dlcInfo);
            return;
        }

        // User toggled the checkbox
        if (dlcInfo.IsEnabled)
        {
            // Enabling: show update confirmation first, then trigger download
            var message = dlcInfo.HasUpdate
                ? $"An update is available for '{dlcInfo.Dlc.Title}'. Do you want to update?"
                : $"Do you want to download and install '{dlcInfo.Dlc.Title}'?";

            // Declining puts the switch back off through RevertToggle, so no install starts.
            var confirmed = await ConfirmInteraction.Handle(message);
            if (!confirmed)
            {
                RevertToggle(dlcInfo, false);
                return;
            }

            await InstallDlcAsync(dlcInfo);
        }
        else
        {
            // Disabling: show confirmation, then delete files if installed
            var message = $"Do you want to uninstall '{dlcInfo.Dlc.Title}'? This will delete all downloaded files.";
            var confirmed = await ConfirmInteraction.Handle(message);
            if (!confirmed)
            {
                // Declining the uninstall puts the switch back on, and the files stay in place.
                RevertToggle(dlcInfo, true);
                return;
            }

            await UninstallDlcAsync(dlcInfo);
        }
    }

    /// <summary>
    /// Unhooks the handler around the write, so this programmatic change does not re-enter
    /// OnDlcItemPropertyChanged and raise a second prompt.
    /// </summary>
    private void RevertToggle(DlcInfo dlcInfo, bool value)
    {
        dlcInfo.PropertyChanged -= OnDlcItemPropertyChanged;
        dlcInfo.IsEnabled = value;
        dlcInfo.PropertyChanged += OnDlcItemPropertyChanged;
    }

    private async Task InstallDlcAsync(DlcInfo dlcInfo)
    {
        if (_appInfo?.App is null || _dlcService is null) return;

        // Store whether this was a new install or an update (for analytics)
        var wasInstalled = dlcInfo.IsInstalled;

        // Without a build URL nothing can be fetched, so the toggle is reverted and nothing is
        // saved.
        if (string.IsNullOrEmpty(dlcInfo.BuildBaseUrl))
        {
            LogMessage($"No BuildBaseUrl for DLC '{dlcInfo.Dlc.Title}'");
            RevertToggle(dlcInfo, false);
            return;
        }

        LogMessage($"DLC '{dlcInfo.Dlc.Title}' InstallMode: {dlcInfo.Dlc.InstallMode}, InstallPath: '{dlcInfo.InstallPath}'");

        // For Independent mode: if InstallPath is empty OR matches the Subfolder default,
        // prompt the user to pick a custom folder. This handles cases where InstallPath was
        // incorrectly saved as the Subfolder path.
        if (dlcInfo.Dlc.InstallMode == DlcInstallMode.Independent)
        {
            bool needsFolderPicker = string.IsNullOrEmpty(dlcInfo.InstallPath);

            if (!needsFolderPicker)
            {
                var defaultSubfolderPath = GetDefaultSubfolderPath(dlcInfo);
                if (!string.IsNullOrEmpty(defaultSubfolderPath) &&
                    string.Equals(dlcInfo.InstallPath, defaultSubfolderPath, StringComparison.OrdinalIgnoreCase))
                {
                    LogMessage($"Saved path matches Subfolder default — clearing for Independent mode");
                    dlcInfo.InstallPath = null;
                    needsFolderPicker = true;
                }
            }

            if (needsFolderPicker)
            {
                var selectedPath = await ShowFolderPicker.Handle(dlcInfo.Dlc.Title);
                if (string.IsNullOrEmpty(selectedPath))
                {
                    LogMessage($"User cancelled folder selection for DLC '{dlcInfo.Dlc.Title}'");
                    RevertToggle(dlcInfo, false);
                    return;
                }

                // For example, picking a folder "Games" for a DLC with slug "soundtrack" gives
                // "Games/soundtrack"; with an empty slug and Id 42 it gives "Games/42".
                var dlcFolderName = !string.IsNullOrEmpty(dlcInfo.Dlc.Slug)
                    ? dlcInfo.Dlc.Slug
                    : dlcInfo.Dlc.Id.ToString(System.Globalization.CultureInfo.InvariantCulture);

                dlcInfo.InstallPath = System.IO.Path.Combine(selectedPath, dlcFolderName);
            }
        }

        // For Subfolder mode, always use base game install path + subfolder
        var dlcInstallDir = GetDlcInstallPath(dlcInfo);

        // The trailing slash is trimmed first, so exactly one slash comes before VersionInfo.info.
        var versionInfoUrl = dlcInfo.BuildBaseUrl.TrimEnd('/') + "/VersionInfo.info";

        LogMessage($"Installing DLC '{dlcInfo.Dlc.Title}' to '{dlcInstallDir}'");
        LogMessage($"BuildBaseUrl: '{dlcInfo.BuildBaseUrl}'");
        LogMessage($"VersionInfoUrl: '{versionInfoUrl}'");

        // Set before the try block so the finally block clears it on both success and failure.
        dlcInfo.IsDownloading = true;
        dlcInfo.DownloadProgress = 0;

        // Always save the actual install location
        dlcInfo.InstallPath = dlcInstallDir;

        try
        {
            Directory.CreateDirectory(dlcInstallDir);

            // This client is used only for the VersionInfo request; the 30-second timeout does not
            // reach DownloadManager.
            using var httpClient = new HttpClient();
            httpClient.Timeout = TimeSpan.FromSeconds(30);
            httpClient.DefaultRequestHeaders.UserAgent.ParseAdd("GameLauncherClient/1.0");

            var versionInfoJson = await httpClient.GetStringAsync(versionInfoUrl);
            // A parse result of null is turned into an exception, which the catch below handles by
            // reverting the toggle.
            var versionInfo = PatchUtils.DeserializeXMLToVersionInfo(versionInfoJson)
                ?? throw new InvalidOperationException($"Failed to parse VersionInfo for DLC '{dlcInfo.Dlc.Title}'");

            LogMessage($"VersionInfo.BaseDownloadURL: '{versionInfo.BaseDownloadURL}'");
            // Whatever base URL VersionInfo holds, files are fetched relative to the DLC's
            // BuildBaseUrl, ending in a single slash.
            versionInfo.BaseDownloadURL = dlcInfo.BuildBaseUrl.TrimEnd('/') + "/";
            LogMessage($"Overridden BaseDownloadURL: '{versionInfo.BaseDownloadURL}'");

            // Checksums are cached per DLC Id under the app-data cache, for example
            // "DLC/42/checksums.json" inside it.
            var cacheDir = System.IO.Path.Combine(
                Models.Utility.GetAppDataCacheDirectory(),
                "DLC",
                dlcInfo.Dlc.Id.ToString(System.Globalization.CultureInfo.InvariantCulture));
            Directory.CreateDirectory(cacheDir);
            var checksumsPath = System.IO.Path.Combine(cacheDir, "checksums.json");

            var downloadManager = new DownloadManager(LogMessage);
            // Progress is posted to the UI thread before it touches the bound DownloadProgress
            // property.
            downloadManager.ProgressChanged += (_, progress) =>
            {
                Avalonia.Threading.Dispatcher.UIThread.Post(() =>
                {
                    dlcInfo.DownloadProgress = progress.OverallProgressPercentage;
                });
            };

            await downloadManager.StartDownloadFromVersionInfoAsync(
                $"dlc_{dlcInfo.Dlc.Id}",
                dlcInfo.Dlc.Title,
                dlcInstallDir,
                versionInfo,
                checksumsPath);

            // The installed version is set to the server version read at load time, and progress
            // is pinned to 100.
            dlcInfo.IsInstalled = true;
            dlcInfo.InstalledPatchVersion = dlcInfo.ServerPatchVersion;
            dlcInfo.DownloadProgress = 100;

            LogMessage($"DLC '{dlcInfo.Dlc.Title}' installed successfully (PV: {dlcInfo.InstalledPatchVersion})");
            await SaveStateAsync();
            TrackDlcEvent(dlcInfo, wasInstalled ? 11 : 9); // DlcUpdated or DlcInstalled
        }
        catch (Exception ex)
        {
            // A failure only reverts the toggle; IsInstalled and the saved state stay as they
            // were.
            LogMessage($"DLC '{dlcInfo.Dlc.Title}' install failed: {ex.Message}");
            RevertToggle(dlcInfo, false);
        }
        finally
        {
            dlcInfo.IsDownloading = false;
        }
    }

    private async Task UninstallDlcAsync(DlcInfo dlcInfo)
    {
        if (_dlcService is null || _appInfo?.App is null) return;

        // Prefers the stored InstallPath and falls back to the computed path only when none is
        // stored.
        var installDir = dlcInfo.InstallPath ?? GetDlcInstallPath(dlcInfo);

        // With no folder on disk the item is just marked uninstalled and saved; no analytics event
        // is sent.
        if (!Directory.Exists(installDir))
        {
            dlcInfo.IsInstalled = false;
            await SaveStateAsync();
            return;
        }

        dlcInfo.IsUninstalling = true;

        try
        {
            // Deletion runs on the thread pool to keep the UI responsive. Errors are logged inside
            // and not rethrown, so the item is still marked uninstalled and saved afterwards.
            await Task.Run(() =>
            {
                try
                {
                    Directory.Delete(installDir, true);
                }
                catch (Exception ex)
                {
                    LogMessage($"Failed to delete DLC directory '{installDir}': {ex.Message}");
                }
            });

            dlcInfo.IsInstalled = false;
            dlcInfo.InstalledPatchVersion = null;
            dlcInfo.DownloadProgress = 0;

            LogMessage($"DLC '{dlcInfo.Dlc.Title}' uninstalled from '{installDir}'");
            await SaveStateAsync();
            TrackDlcEvent(dlcInfo, 10); // DlcUninstalled
        }
        catch (Exception ex)
        {
            LogMessage($"UninstallDlcAsync error: {ex.Message}");
        }
        finally
        {
            dlcInfo.IsUninstalling = false;
        }
    }

    /// <summary>
    /// Subfolder mode always uses the computed subfolder. Independent mode uses the saved
    /// InstallPath and falls back to the subfolder when that path is empty.
    /// </summary>
    private string GetDlcInstallPath(DlcInfo dlcInfo)
    {
        // Subfolder mode: always install into base game folder + subfolder
        // The subfolder comes from SubfolderPath in the manifest
        if (dlcInfo.Dlc.InstallMode == DlcInstallMode.Subfolder)
        {
            return GetDefaultSubfolderPath(dlcInfo);
        }

        // Independent mode: use saved InstallPath (user-chosen location)
        if (!string.IsNullOrEmpty(dlcInfo.InstallPath))
        {
            return dlcInfo.InstallPath;
        }

        // Fallback: use default subfolder path
        return GetDefaultSubfolderPath(dlcInfo);
    }

    /// <summary>
    /// Builds the base game path for the Production environment plus either the manifest's
    /// SubfolderPath or DLC/&lt;slug or Id&gt;. It returns an empty string when no app is loaded.
    /// </summary>
    private string GetDefaultSubfolderPath(DlcInfo dlcInfo)
    {
        if (_appInfo?.App is null) return string.Empty;

        var currentEnv = _appInfo.App.Environments?.FirstOrDefault(e =>
            e.Name.Equals("Production", StringComparison.OrdinalIgnoreCase));

        // When the environment has no install path, the base is an empty string and the result is
        // a relative path.
        var baseGamePath = _appInfo.GetFullInstallPathForEnvironment(currentEnv)
            ?? string.Empty;

        if (!string.IsNullOrWhiteSpace(dlcInfo.Dlc.SubfolderPath))
        {
            // Normalises separators and strips leading ones so Combine does not treat the value as
            // rooted. For example, " /Content\Extra " becomes "Content/Extra" with platform
            // separators.
            var relativePath = dlcInfo.Dlc.SubfolderPath
                .Trim()
                .Replace('\\', System.IO.Path.DirectorySeparatorChar)
                .Replace('/', System.IO.Path.DirectorySeparatorChar)
                .TrimStart(System.IO.Path.DirectorySeparatorChar);

            // A relative path containing ".." is rejected here and falls through to the DLC/<slug>
            // default.
            if (!relativePath.Contains("..", StringComparison.Ordinal))
            {
                return System.IO.Path.Combine(baseGamePath, relativePath);
            }
        }

        // Fallback: <BaseGamePath>/DLC/<DlcSlug>
        var dlcFolderName = !string.IsNullOrEmpty(dlcInfo.Dlc.Slug)
            ? dlcInfo.Dlc.Slug
            : dlcInfo.Dlc.Id.ToString(System.Globalization.CultureInfo.InvariantCulture);

        return System.IO.Path.Combine(baseGamePath, "DLC", dlcFolderName);
    }

    private void OnOpenInstallFolder(DlcInfo dlcInfo)
    {
        // Track folder open
        AnalyticsService.TrackUiClick("action-app", "dlc-open-install-folder", $"Open DLC Folder: {dlcInfo.Dlc.Title}", appId: _appInfo?.App?.Id);

        var installDir = GetDlcInstallPath(dlcInfo);

        if (string.IsNullOrEmpty(installDir) || !Directory.Exists(installDir))
        {
            LogMessage($"Install folder does not exist: '{installDir}'");
            return;
        }

        try
        {
            // With UseShellExecute the operating system opens the directory in its file browser.
            Process.Start(new ProcessStartInfo { FileName = installDir, UseShellExecute = true });
        }
        catch (Exception ex)
        {
            LogMessage($"Failed to open install folder: {ex.Message}");
        }
    }

    private void OnOpenInteractionUrl(DlcInfo dlcInfo)
    {
        // Items without an interaction URL do nothing.
        if (!dlcInfo.HasInteractionUrl) return;

        try
        {
            Models.Utility.OpenURL(dlcInfo.Dlc.InteractionUrl, "link-dlc", $"dlc-{dlcInfo.Dlc.Id}", dlcInfo.Dlc.Title, _appInfo?.App?.Id);
        }
        catch (Exception ex)
        {
            LogMessage($"Failed to open interaction URL: {ex.Message}");
        }
    }

    /// <summary>
    /// Writes every item in the list, not only the one that changed, so the saved state mirrors the
    /// whole window.
    /// </summary>
    private async Task SaveStateAsync()
    {
        if (_dlcService is null || _appInfo?.App is null) return;
        await _dlcService.SaveDlcStateAsync(_appInfo.App.Id, DlcItems.ToList());
    }

    /// <summary>
    /// The dialog's bool result is not used here.
    /// </summary>
    private async Task OnRedeemDlcAsync(DlcInfo dlcInfo)
    {
        AnalyticsService.TrackUiClick("action-app", "dlc-redeem-key", $"Redeem DLC Key: {dlcInfo.Dlc.Title}", appId: _appInfo?.App?.Id);

        await ShowRedeemDialog.Handle(dlcInfo);
        // Entitlement update is handled by OnEntitlementsChanged.
    }

    /// <summary>
    /// Marshals to the UI thread and recomputes ownership for every item, whatever thread raised
    /// the event.
    /// </summary>
    private void OnEntitlementsChanged(object? sender, EventArgs e)
    {
        Dispatcher.UIThread.Post(() =>
        {
            foreach (var item in DlcItems)
            {
                item.IsOwned = _entitlementService?.IsDlcOwned(item.Dlc.Id) ?? false;
            }
        });
    }

    /// <summary>
    /// Detaches all handlers this view model attached; items are left in DlcItems.
    /// </summary>
    public void Cleanup()
    {
        foreach (var item in DlcItems)
        {
            item.PropertyChanged -= OnDlcItemPropertyChanged;
        }

        if (_entitlementService is not null)
        {
            _entitlementService.EntitlementsChanged -= OnEntitlementsChanged;
        }
    }

    private void OnClose()
    {
        CloseRequested?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Runs only when HasUpdate is true and leaves IsEnabled untouched, so the toggle handler is
    /// not triggered.
    /// </summary>
    private async Task OnUpdateDlcAsync(DlcInfo dlcInfo)
    {
        if (!dlcInfo.HasUpdate) return;

        AnalyticsService.TrackUiClick("action-app", "dlc-update", $"Update DLC: {dlcInfo.Dlc.Title}", appId: _appInfo?.App?.Id);

        var message = $"An update is available for '{dlcInfo.Dlc.Title}'. Do you want to update?";
        var confirmed = await ConfirmInteraction.Handle(message);
        if (!confirmed) return;

        await InstallDlcAsync(dlcInfo);
    }

    /// <summary>
    /// Sends nothing when no app is loaded; the DLC Id is passed as the entity id.
    /// </summary>
    private void TrackDlcEvent(DlcInfo dlcInfo, int eventType)
    {
        if (_appInfo?.App is null) return;

        AnalyticsService.TrackAppEvent(
            _appInfo.App.Id,
            eventType,
            dlcInfo.Dlc.Title,
            entityId: dlcInfo.Dlc.Id);
    }

    /// <summary>
    /// Prefixes each message with the view-model tag so these lines can be told apart in the shared
    /// log file.
    /// </summary>
    private static void LogMessage(string message)
    {
        App.LogErrorToFile($"[DlcManagerVM] {message}");
    }
}
