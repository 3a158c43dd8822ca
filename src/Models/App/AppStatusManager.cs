/*
 * Works out the selected game's status from several sources and draws it on the Play button.
 * ApplyStatus marks the app entitled or not, copies the tier overlay onto the selected
 * environment, and clears a stale playing flag. It then keeps a download-owned status or asks the
 * AppInfo for a fresh one. If that app is the current one, the manager subscribes to it and
 * ShowStatus maps the status to text, enabled state, tooltip and icons on the UI thread. The
 * manager keeps two pieces of state: _shownStatus, the last status drawn, and _watchedApp, the
 * single app it listens to. Nothing is drawn until a main window is set.
 */
using System;
using System.ComponentModel;
using Avalonia.Threading;
using GameLauncher.Localization;
using GameLauncher.Models.App.Interfaces;
using GameLauncher.Models.Downloads;
using GameLauncher.Models.Patcher;
using GameLauncher.Services.App;
using GameLauncher.Services.Licensing;
using GameLauncher.Services.Tiers;
using GameLauncher.ViewModels;
using Microsoft.Extensions.DependencyInjection;

namespace GameLauncher.Models.App;

using App = global::GameLauncher.App;

/// <summary>
/// Works out the selected game's status (ownership and tier overlays included) and shows it on
/// the Play button and the progress widgets.
/// </summary>
public class AppStatusManager : IAppStatusManager
{
    private readonly IAppLibraryManager _libraryManager;
    private readonly IAppExecutionService _executionService;
    /// <summary>
    /// May be null from the constructor. SetMainWindow replaces it, and every environment lookup
    /// and UI update is skipped while it is null.
    /// </summary>
    private MainWindow? _mainWindow;
    /// <summary>
    /// Starts at checkingForUpdates, so a language refresh before any status is applied redraws the
    /// checking text.
    /// </summary>
    private AppStatus _shownStatus = AppStatus.checkingForUpdates;
    /// <summary>
    /// The one AppInfo whose PropertyChanged this manager currently listens to.
    /// </summary>
    private AppInfo? _watchedApp;

    public AppStatusManager(MainWindow? mainWindow, IAppLibraryManager libraryManager, IAppExecutionService executionService)
    {
        _mainWindow = mainWindow;
        _libraryManager = libraryManager;
        _executionService = executionService;
    }

    /// <summary>
    /// Only the window is kept; later calls reach the view models through it.
    /// </summary>
    public void SetMainWindow(MainWindow mainWindow, MainWindowViewModel viewModel) => _mainWindow = mainWindow;

    /// <summary>
    /// Only the button changes; no AppInfo's stored status is touched.
    /// </summary>
    public void ResetPlayButtonToChecking() => ShowStatus(AppStatus.checkingForUpdates);

    public void RestoreGameStatus(AppInfo appInfo)
    {
        ApplyStatus(appInfo);
        EnsureDownloadUIHiddenForOtherGames();
    }

    /// <summary>
    /// True when the selected environment is installed with an older build than the manifest
    /// names; the update then starts at once if the game updates automatically.
    /// </summary>
    public bool TryStartUpdateForNewerBuild(AppInfo appInfo)
    {
        var env = _mainWindow?.GameEnvironmentService?.CurrentSelectedEnvironment;
        var dir = _mainWindow?.GameEnvironmentService?.MainAppDirectory;
        // Any missing piece, such as no build id, an environment not installed or no main
        // directory, means there is nothing to compare, so it returns false.
        if (appInfo == null || env?.AppBuildId == null || !env.IsInstalled || string.IsNullOrEmpty(dir)) return false;
        if (appInfo.IsDownloading || appInfo.IsPlaying) return false;

        // The build read from the install folder is compared with the manifest's build. Installed
        // 41 against manifest 42 goes on to readyToUpdate; installed 42 or 43 returns false here.
        var installedBuild = InstalledVersionReader.GetInstalledBuild(dir).BuildId;
        if (installedBuild == null || installedBuild >= env.AppBuildId) return false;

        App.LogErrorToFile($"[AppStatusManager] '{appInfo.App.Title}' build {installedBuild} < {env.AppBuildId}: update available");
        appInfo.UpdateGameStatus(AppStatus.readyToUpdate);
        ShowStatus(AppStatus.readyToUpdate);

        // From here on, a false return still leaves the status at readyToUpdate, so false does not
        // mean no update. True needs automatic updates, no game downloading at all, and the patch
        // actually starting.
        if (!appInfo.AutomaticUpdates || DownloadStateManager.Instance.CurrentDownloadingGame != null) return false;
        // _mainWindow is not null here, because env was read through it and a null window would
        // have returned at the first check. A missing PatchingService makes the comparison false.
        return _mainWindow!.PatchingService?.StartMainAppPatch(true, DownloadOperationKind.Update) == true;
    }

    /// <summary>
    /// Hides both the main and the bottom-panel copy of each progress widget, on the UI thread.
    /// </summary>
    public void HideDownloadProgressUI() => OnUi(() =>
    {
        var window = _mainWindow;
        if (window == null) return;
        window.ProgressIndicatorVM?.HideProgress();
        window.BottomPanelProgressIndicatorVM?.HideProgress();
        window.StatusTextVM?.HideStatus();
        window.BottomPanelStatusTextVM?.HideStatus();
        if (window.HorizontalProgressBarVM != null) window.HorizontalProgressBarVM.IsVisible = false;
        if (window.BottomPanelProgressBarVM != null) window.BottomPanelProgressBarVM.IsVisible = false;
    });

    public void EnsureDownloadUIHiddenForOtherGames()
    {
        var downloading = DownloadStateManager.Instance.CurrentDownloadingGame;
        var current = _libraryManager.CurrentApp;
        // Progress stays visible only when the downloading game and the selected game share an
        // App.Id. No download or no selection also hides it.
        if (downloading == null || current == null || downloading.App.Id != current.App.Id)
            HideDownloadProgressUI();
    }

    public void UpdateGameStatus()
    {
        var current = _libraryManager.CurrentApp;
        // Does nothing when no game is selected.
        if (current?.App != null) ApplyStatus(current);
    }

    /// <summary>
    /// Redraws the last shown status, so the same state picks up the new language's text.
    /// </summary>
    public void RefreshPlayButtonLanguage() => ShowStatus(_shownStatus);

    /// <summary>
    /// Feeds the buy-to-play gate: a buy-to-play app counts as entitled only when the entitlement
    /// service says it is owned (no service, no ownership).
    /// </summary>
    public static void ApplyEntitlement(AppInfo appInfo, IEntitlementService? entitlements)
    {
        // Apps that are not buy-to-play are always entitled, including those with no App or no
        // MonetizationSettings. Because of short-circuiting, appInfo.App.Id is read only when App
        // is known to be buy-to-play. A buy-to-play app needs IsAppOwned to return true.
        appInfo.IsEntitled = appInfo.App?.MonetizationSettings?.IsBuyToPlay != true
            || entitlements?.IsAppOwned(appInfo.App.Id) == true;
    }

    private void ApplyStatus(AppInfo appInfo)
    {
        // With no service provider, entitlement is judged with a null service and no tier overlay
        // is applied.
        var services = App.ServiceProvider;
        ApplyEntitlement(appInfo, services?.GetService<IEntitlementService>());

        var env = _mainWindow?.GameEnvironmentService?.CurrentSelectedEnvironment;
        // The overlay is asked for by the selected environment's id and overwrites the tier fields
        // that the manifest merge set on that environment.
        var overlay = env != null ? services?.GetService<IPlayerTierService>()?.GetOverlay(env.Id) : null;
        if (overlay != null)
        {
            env!.IsTierLocked = overlay.IsTierLocked;
            env.RequiredTierNames = overlay.RequiredTierNames;
            env.TierLockReason = overlay.TierLockReason;
        }

        // IsPlaying is cleared only when neither executable is running, checked once with each
        // value of the flag.
        if (appInfo.IsPlaying && !_executionService.IsExecutableRunning(appInfo.App.Id, false)
            && !_executionService.IsExecutableRunning(appInfo.App.Id, true))
            appInfo.IsPlaying = false;

        // A game that is the current download or waits in the queue keeps its own status (queued, downloading, paused).
        var status = IsInDownload(appInfo) ? appInfo.CurrentStatus : appInfo.GetAppropriateStatus(env);
        // The update is made only on a real change, and it passes the current progress and status
        // text so they survive.
        if (status != appInfo.CurrentStatus)
            appInfo.UpdateGameStatus(status, appInfo.OverallProgress, appInfo.StatusText);

        // Draws when no game is selected or appInfo is the selected one; for any other game, the
        // status is stored on its AppInfo but not shown.
        if (_libraryManager.CurrentApp == null || _libraryManager.CurrentApp.App.Id == appInfo.App.Id)
        {
            WatchStatus(appInfo);
            ShowStatus(status);
        }
    }

    private static bool IsInDownload(AppInfo appInfo)
    {
        var downloads = DownloadStateManager.Instance;
        // Matches by App.Id, either against the active download or against any item waiting in the
        // queue.
        return (downloads.HasActiveDownload() && downloads.GetCurrentDownload()?.GameInfo?.App?.Id == appInfo.App.Id)
            || downloads.GetQueueItems().Any(item => item.GameInfo?.App?.Id == appInfo.App.Id);
    }

    /// <summary>The button is redrawn whenever the shown game's status changes (the download's progress events among them).</summary>
    private void WatchStatus(AppInfo appInfo)
    {
        // The same object is ignored, so no second handler is attached.
        if (ReferenceEquals(_watchedApp, appInfo)) return;
        // Detaching the previous app first keeps exactly one subscription; a new AppInfo object
        // with the same id still gets a fresh one.
        if (_watchedApp != null) _watchedApp.PropertyChanged -= OnWatchedAppChanged;
        _watchedApp = appInfo;
        appInfo.PropertyChanged += OnWatchedAppChanged;
    }

    private void OnWatchedAppChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Redraws only for CurrentStatus, and only while the sender is still the selected app by
        // reference.
        if (e.PropertyName == nameof(AppInfo.CurrentStatus) && sender is AppInfo app && ReferenceEquals(app, _libraryManager.CurrentApp))
            ShowStatus(app.CurrentStatus);
    }

    private void ShowStatus(AppStatus status) => OnUi(() =>
    {
        // Set inside the UI action, so a posted call records the status only when it runs.
        _shownStatus = status;
        // "Locate the game" is offered while the button shows INSTALL (not installed, not downloading).
        if (_mainWindow?.LeftPanelVM is { } leftPanel) leftPanel.AlreadyInstalledContentVisible = status == AppStatus.requireInstall;
        var vm = _mainWindow?.PlayButtonVM;
        // Without a play button view model, only _shownStatus and the left panel change.
        if (vm == null) return;

        // Each status maps to a text id, an enabled flag and an optional tooltip id. For example,
        // locked gives RedeemKey, enabled, with the locked hint, and tierLocked gives a disabled
        // button with its hint. Statuses not listed fall back to the Downloading text, enabled.
        var (textId, enabled, tooltipId) = status switch
        {
            AppStatus.checkingForUpdates => (DesktopLocalizationID.Desktop_PlayButton_Checking, false, (DesktopLocalizationID?)null),
            AppStatus.play => (DesktopLocalizationID.Desktop_PlayButton_Play, true, null),
            AppStatus.failed => (DesktopLocalizationID.Desktop_PlayButton_Retry, true, null),
            AppStatus.downloadingUpdate => (DesktopLocalizationID.Desktop_PlayButton_Downloading, true, null),
            AppStatus.downloadingPaused => (DesktopLocalizationID.Desktop_PlayButton_Resume, true, null),
            AppStatus.patching => (DesktopLocalizationID.Desktop_PlayButton_Patching, false, null),
            AppStatus.readyToUpdate => (DesktopLocalizationID.Desktop_PlayButton_ReadyToUpdate, true, null),
            AppStatus.requireInstall => (DesktopLocalizationID.Desktop_PlayButton_Install, true, null),
            AppStatus.isLinkOnly => (DesktopLocalizationID.Desktop_PlayButton_IsLinkOnly, true, null),
            AppStatus.verifyingFiles => (DesktopLocalizationID.Desktop_PlayButton_Verifying, false, null),
            AppStatus.playing => (DesktopLocalizationID.Desktop_PlayButton_Playing, false, null),
            AppStatus.disabled => (DesktopLocalizationID.Desktop_PlayButton_Disabled, false, null),
            AppStatus.maintenanceMode => (DesktopLocalizationID.Desktop_PlayButton_Maintenance, false, null),
            AppStatus.locked => (DesktopLocalizationID.Desktop_PlayButton_RedeemKey, true, DesktopLocalizationID.Desktop_PlayButton_LockedHint),
            AppStatus.tierLocked => (DesktopLocalizationID.Desktop_PlayButton_TierLocked, false, DesktopLocalizationID.Desktop_PlayButton_TierLockedHint),
            _ => (DesktopLocalizationID.Desktop_PlayButton_Downloading, true, null)
        };

        var text = DesktopLocalization.Get(textId);
        vm.PlayButtonText = text;
        vm.PlayPrimaryButtonText = text;
        vm.PlayButtonEnabled = enabled;
        vm.PlayPrimaryButtonEnabled = enabled;
        // The secondary button is enabled only in the play state.
        vm.PlaySecondaryButtonEnabled = enabled && status == AppStatus.play;
        // An empty string clears a hint left from an earlier locked state.
        vm.PlayButtonTooltip = tooltipId.HasValue ? DesktopLocalization.Get(tooltipId.Value) : string.Empty;
        // The loading, pause and play icons are set the same on the single and the primary button.
        // The loading icon shows for checkingForUpdates, patching and verifyingFiles, and the play
        // icon for play and downloadingPaused.
        vm.PlayButtonLoadingIconVisible = vm.PlayPrimaryButtonLoadingIconVisible = status is AppStatus.checkingForUpdates or AppStatus.patching or AppStatus.verifyingFiles;
        vm.PlayButtonPauseIconVisible = vm.PlayPrimaryButtonPauseIconVisible = status == AppStatus.downloadingUpdate;
        vm.PlayButtonPlayIconVisible = vm.PlayPrimaryButtonPlayIconVisible = status is AppStatus.play or AppStatus.downloadingPaused;
    });

    private static void OnUi(Action action)
    {
        // On the UI thread the action runs inline, before the caller continues. From any other
        // thread it is queued, and the caller returns before anything is drawn.
        if (Dispatcher.UIThread.CheckAccess()) action();
        else Dispatcher.UIThread.Post(action);
    }
}
