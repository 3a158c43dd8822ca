/*
 * Drives the install window for one app in one environment. It shows the app's artwork,
 * environment badge, install path and download size, and lets the user pick a folder and start the
 * install. The constructor ties CurrentState to the install command, the status visibility and the
 * button's enabled flag, then starts InitializeAsync without awaiting it. InitializeAsync resolves
 * the path, reads version info from the first URL that answers, sums its compressed file sizes
 * into _downloadSize and calls ValidateDiskSpace, the only step that sets Ready. An install click
 * passes an entitlement gate and path, protected-path, disk-space and admin checks before the
 * installation service takes over and the window is asked to close.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Media;
using GameLauncher.Localization;
using GameLauncher.Models.App;
using GameLauncher.Models;
using GameLauncher.Models.App.Interfaces;
using GameLauncher.Models.Dlc;
using GameLauncher.Models.Security;
using GameLauncher.Services.App;
using GameLauncher.Services.Dialog;
using GameLauncher.Services.Dlc;
using GameLauncher.Services.Licensing;
using GameLauncherCore;
using ReactiveUI;
using GameLauncher.Services.Analytics;

namespace GameLauncher.ViewModels.Windows;
using App = global::GameLauncher.App;

/// <summary>
/// State moves Loading → Ready, Error or NoBuild, and install is possible only in Ready.
/// _downloadSize, LocationPath and CurrentState are read and written from the init path, the
/// location handlers and the install command alike.
/// </summary>
public class InstallWindowViewModel : ReactiveObject
{
    /// <summary>
    /// Mutated in place (AutomaticUpdates, InstallDate) just before SaveGamesInfo is called on the
    /// library manager's AvailableGames.
    /// </summary>
    private readonly AppInfo _gameInfo;
    /// <summary>
    /// Stored without a null check; every use goes through ?. and falls back to "Production" for
    /// names.
    /// </summary>
    private readonly AppEnvironmentDto? _currentEnvironment;
    /// <summary>
    /// Tried in list order; an empty list puts the window straight into NoBuild.
    /// </summary>
    private readonly IReadOnlyList<string> _versionInfoUrls;
    private readonly IAppInstallationService _installationService;
    private readonly IDialogService _dialogService;
    private readonly IAppLibraryManager _gameLibraryService;

    // Buy-to-play entitlement state.
    private readonly IEntitlementService? _entitlementService;

    // Internal state
    private InstallState _currentState = InstallState.Loading;
    /// <summary>
    /// Used as the byte count for both disk-space checks and for StartGameInstallationAsync;
    /// ValidateDiskSpace returns early while it is still negative.
    /// </summary>
    private long _downloadSize = -1; // -1 until a build's VersionInfo has been read

    // Title driven by the app's title.
    private string _displayTitle = "Title";
    private string _coverUrl = string.Empty;
    private string _logoUrl = string.Empty;
    private string _iconUrl = string.Empty;
    private string _subtitle = string.Empty;
    private string _environmentName = string.Empty;
    private bool _isEnvironmentBadgeVisible;
    private string _locationPath = string.Empty;
    /// <summary>
    /// Placeholder only; UpdateVersionInfoAsync replaces it with a localized string before any
    /// fetch starts.
    /// </summary>
    private string _requiredDiskSpace = "0 MB required";
    private string _statusText = "Available";
    private string _statusIconValue = "fa-check";
    /// <summary>
    /// Same green as SetStatusSuccess, so the window starts looking "available" until a status call
    /// overwrites it.
    /// </summary>
    private IBrush _statusIconForeground = new SolidColorBrush(Color.FromRgb(76, 217, 100));
    private IBrush _statusTextForeground = new SolidColorBrush(Color.FromRgb(76, 217, 100));
    private IBrush _installButtonBackground = new SolidColorBrush(Color.FromRgb(76, 217, 100));
    /// <summary>
    /// Defaults to true; InitializeAsync copies the app's own setting over it.
    /// </summary>
    private bool _automaticUpdatesChecked = true;
    private bool _createDesktopIconChecked = false;
    private bool _isLicenseRequired = false;

    // Localized UI Strings
    private string _installLocationText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_InstallLocation);
    private string _changeLocationText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_ChangeLocation);
    private string _storageRequirementsText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Install_StorageRequirements);
    private string _installButtonText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_Install);
    private string _automaticUpdatesText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Install_AutomaticallyCheckForUpdates);
    private string _createDesktopIconText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Install_CreateDesktopIcon);
    private string _environmentLabelText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Install_EnvironmentLabel);
    private string _licenseRequiredText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_PlayButton_LockedHint);
    private bool _hasDlc = false;
    private string _dlcCountText = string.Empty;

    // DLC items shown read-only in the install window
    public ObservableCollection<DlcInfo> DlcItems { get; } = new();

    // === PROPERTIES ===

    public InstallState CurrentState
    {
        // Read by the command's canExecute and by all three derived visibility and enabled
        // properties.
        get => _currentState;
        set => this.RaiseAndSetIfChanged(ref _currentState, value);
    }

    public string DisplayTitle
    {
        get => _displayTitle;
        set => this.RaiseAndSetIfChanged(ref _displayTitle, value);
    }

    public string CoverUrl
    {
        get => _coverUrl;
        set => this.RaiseAndSetIfChanged(ref _coverUrl, value);
    }

    public string LogoUrl
    {
        get => _logoUrl;
        set => this.RaiseAndSetIfChanged(ref _logoUrl, value);
    }

    public string IconUrl
    {
        get => _iconUrl;
        set => this.RaiseAndSetIfChanged(ref _iconUrl, value);
    }

    public string Subtitle
    {
        get => _subtitle;
        set => this.RaiseAndSetIfChanged(ref _subtitle, value);
    }

    public string EnvironmentName
    {
        get => _environmentName;
        set => this.RaiseAndSetIfChanged(ref _environmentName, value);
    }

    public bool IsEnvironmentBadgeVisible
    {
        get => _isEnvironmentBadgeVisible;
        set => this.RaiseAndSetIfChanged(ref _isEnvironmentBadgeVisible, value);
    }

    // The single source of truth for install paths
    public string LocationPath
    {
        // Setting a different value re-runs ValidateDiskSpace through the constructor's
        // subscription; RaiseAndSetIfChanged means an equal value raises nothing and triggers no
        // check.
        get => _locationPath;
        set => this.RaiseAndSetIfChanged(ref _locationPath, value);
    }

    public string RequiredDiskSpace
    {
        get => _requiredDiskSpace;
        set => this.RaiseAndSetIfChanged(ref _requiredDiskSpace, value);
    }

    public string StatusText
    {
        get => _statusText;
        set => this.RaiseAndSetIfChanged(ref _statusText, value);
    }

    public string StatusIconValue
    {
        get => _statusIconValue;
        set => this.RaiseAndSetIfChanged(ref _statusIconValue, value);
    }

    public IBrush StatusIconForeground
    {
        get => _statusIconForeground;
        set => this.RaiseAndSetIfChanged(ref _statusIconForeground, value);
    }

    public IBrush StatusTextForeground
    {
        get => _statusTextForeground;
        set => this.RaiseAndSetIfChanged(ref _statusTextForeground, value);
    }

    public IBrush InstallButtonBackground
    {
        get => _installButtonBackground;
        set => this.RaiseAndSetIfChanged(ref _installButtonBackground, value);
    }

    public bool AutomaticUpdatesChecked
    {
        get => _automaticUpdatesChecked;
        set => this.RaiseAndSetIfChanged(ref _automaticUpdatesChecked, value);
    }

    public bool CreateDesktopIconChecked
    {
        get => _createDesktopIconChecked;
        set => this.RaiseAndSetIfChanged(ref _createDesktopIconChecked, value);
    }

    public bool IsLicenseRequired
    {
        get => _isLicenseRequired;
        set => this.RaiseAndSetIfChanged(ref _isLicenseRequired, value);
    }

    // Localized UI Strings Properties
    public string InstallLocationText
    {
        get => _installLocationText;
        set => this.RaiseAndSetIfChanged(ref _installLocationText, value);
    }

    public string ChangeLocationText
    {
        get => _changeLocationText;
        set => this.RaiseAndSetIfChanged(ref _changeLocationText, value);
    }

    public string StorageRequirementsText
    {
        get => _storageRequirementsText;
        set => this.RaiseAndSetIfChanged(ref _storageRequirementsText, value);
    }

    public string InstallButtonText
    {
        get => _installButtonText;
        set => this.RaiseAndSetIfChanged(ref _installButtonText, value);
    }

    public string AutomaticUpdatesText
    {
        get => _automaticUpdatesText;
        set => this.RaiseAndSetIfChanged(ref _automaticUpdatesText, value);
    }

    public string CreateDesktopIconText
    {
        get => _createDesktopIconText;
        set => this.RaiseAndSetIfChanged(ref _createDesktopIconText, value);
    }

    public string EnvironmentLabelText
    {
        get => _environmentLabelText;
        set => this.RaiseAndSetIfChanged(ref _environmentLabelText, value);
    }

    public string LicenseRequiredText
    {
        get => _licenseRequiredText;
        set => this.RaiseAndSetIfChanged(ref _licenseRequiredText, value);
    }

    public bool HasDlc
    {
        get => _hasDlc;
        set => this.RaiseAndSetIfChanged(ref _hasDlc, value);
    }

    public string DlcCountText
    {
        get => _dlcCountText;
        set => this.RaiseAndSetIfChanged(ref _dlcCountText, value);
    }

    // Status icon and text visibility driven by CurrentState; hidden while loading.
    private readonly ObservableAsPropertyHelper<bool> _statusIconVisible;
    /// <summary>
    /// Backed by a helper built in the constructor; false only while CurrentState is Loading.
    /// </summary>
    public bool StatusIconVisible => _statusIconVisible.Value;

    private readonly ObservableAsPropertyHelper<bool> _statusTextVisible;
    public bool StatusTextVisible => _statusTextVisible.Value;

    // Enabled when Ready and no install is in flight.
    private readonly ObservableAsPropertyHelper<bool> _installButtonEnabled;
    /// <summary>
    /// Combines CurrentState == Ready with the command's IsExecuting, so a second click cannot
    /// start while an install is running.
    /// </summary>
    public bool InstallButtonEnabled => _installButtonEnabled.Value;

    // === COMMANDS ===
    public ReactiveCommand<Unit, Unit> InstallCommand { get; }
    /// <summary>
    /// Created without a canExecute, so the location can be changed in any state, including Loading
    /// and Error.
    /// </summary>
    public ReactiveCommand<Unit, Unit> ChangeLocationCommand { get; }

    // === INTERACTIONS ===
    public Interaction<Unit, string?> ShowFolderPicker { get; } = new();
    /// <summary>
    /// Interaction raised when the user tries to install a buy-to-play app without an
    /// entitlement. The view opens the key-redeem dialog; returns true when the key was
    /// redeemed so the VM can re-check entitlements before proceeding.
    /// </summary>
    public Interaction<Unit, bool> ShowRedeemDialog { get; } = new();
    /// <summary>
    /// Awaited after a successful handoff or elevation; the view's handler is expected to close the
    /// window.
    /// </summary>
    public Interaction<Unit, Unit> RequestClose { get; } = new();

    /// <summary>
    /// Only currentEnvironment may be null; every other dependency throws ArgumentNullException.
    /// </summary>
    public InstallWindowViewModel(
        AppInfo gameInfo,
        AppEnvironmentDto currentEnvironment,
        IReadOnlyList<string> versionInfoUrls,
        IAppLibraryManager gameLibraryService,
        IAppInstallationService installationService,
        IDialogService dialogService)
    {
        _gameInfo = gameInfo ?? throw new ArgumentNullException(nameof(gameInfo));
        _currentEnvironment = currentEnvironment;
        _versionInfoUrls = versionInfoUrls ?? throw new ArgumentNullException(nameof(versionInfoUrls));
        _gameLibraryService = gameLibraryService ?? throw new ArgumentNullException(nameof(gameLibraryService));
        _installationService = installationService ?? throw new ArgumentNullException(nameof(installationService));
        _dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));

        // Entitlements may not be registered in minimal/test contexts; degrade to "not gated".
        _entitlementService = App.ServiceProvider?.GetService(typeof(IEntitlementService)) as IEntitlementService;
        // Subscribing here means Cleanup must detach the handler, or the service's event keeps
        // this instance alive.
        if (_entitlementService != null)
        {
            _entitlementService.EntitlementsChanged += OnEntitlementsChanged;
        }

        // Runs before the commands exist, so IsLicenseRequired already has its value when the view
        // first binds.
        RefreshLicenseRequirement();

        // Setup reactive commands
        var canInstall = this.WhenAnyValue(x => x.CurrentState)
            .Select(state => state == InstallState.Ready);

        // canInstall ignores IsLicenseRequired; an unlicensed buy-to-play app can still be clicked
        // and is handled inside ExecuteInstallAsync.
        InstallCommand = ReactiveCommand.CreateFromTask(ExecuteInstallAsync, canInstall);
        ChangeLocationCommand = ReactiveCommand.CreateFromTask(ExecuteChangeLocationAsync);

        // Status visibility — one signal (CurrentState) drives all three.
        _statusIconVisible = this.WhenAnyValue(x => x.CurrentState)
            .Select(state => state != InstallState.Loading)
            .ToProperty(this, x => x.StatusIconVisible);
        // Same rule as the icon: hidden only in Loading, visible in Ready, Error and NoBuild.
        _statusTextVisible = this.WhenAnyValue(x => x.CurrentState)
            .Select(state => state != InstallState.Loading)
            .ToProperty(this, x => x.StatusTextVisible);
        // Enabled whenever Ready; the in-flight guard is the command's IsExecuting.
        _installButtonEnabled = this.WhenAnyValue(x => x.CurrentState)
            .Select(state => state == InstallState.Ready)
            .CombineLatest(InstallCommand.IsExecuting, (ready, executing) => ready && !executing)
            .ToProperty(this, x => x.InstallButtonEnabled);

        // Subscribe to property changes
        this.WhenAnyValue(x => x.LocationPath)
            .Skip(1) // Skip initial value
            .Subscribe(_ => ValidateDiskSpace());

        // Skip(1) drops the value WhenAnyValue emits at subscription. When InitializeAsync copies
        // a false app setting over the default true, this fires once and saves false back, which
        // is harmless.
        this.WhenAnyValue(x => x.AutomaticUpdatesChecked)
            .Skip(1) // Skip initial value
            .Subscribe(value =>
            {
                // Update the game info when setting changes
                _gameInfo.AutomaticUpdates = value;
                // Persists the whole library list, not only this app, on every toggle.
                SettingsManager.SaveGamesInfo(_gameLibraryService.AvailableGames);
            });

        // Initialize - fire and forget with proper async handling
        _ = InitializeAsync();
    }

    /// <summary>
    /// Order matters: the path is set while _downloadSize is still -1, so the LocationPath
    /// subscription's ValidateDiskSpace returns early and the real check waits for the version
    /// fetch. UpdateVersionInfoAsync and LoadDlcAsync catch their own errors, so this catch mainly
    /// covers the display and path steps; it sets only the error status and leaves CurrentState as
    /// it was.
    /// </summary>
    private async Task InitializeAsync()
    {
        try
        {
            // Update display properties
            DisplayTitle = _gameInfo.App.Title;
            CoverUrl = _gameInfo.App.AppearanceSettings.CoverUrl;
            LogoUrl = _gameInfo.App.AppearanceSettings.LogoUrl;
            IconUrl = _gameInfo.App.AppearanceSettings.IconUrl;
            Subtitle = _gameInfo.App.SubTitle;

            // Update environment info
            var environmentName = string.IsNullOrEmpty(_currentEnvironment?.Alias)
                ? _currentEnvironment?.Name ?? "Production"
                : _currentEnvironment.Alias;

            // Alias wins when non-empty, then Name, then "Production"; e.g. Name "Staging" with
            // Alias "QA" shows "QA".
            EnvironmentName = environmentName;
            // Badge is hidden only when Name equals "Production" ignoring case; with no
            // environment, Name is null, so the badge shows even though the label reads
            // "Production".
            IsEnvironmentBadgeVisible = !string.Equals(_currentEnvironment?.Name, "Production", StringComparison.OrdinalIgnoreCase);

            // Determine installation path - use environment path if available
            var installPath = DetermineInstallPath();
            // Triggers the LocationPath subscription, but ValidateDiskSpace returns at once
            // because no size has been read yet.
            LocationPath = installPath; // Set the single source of truth

            // Set automatic updates based on game setting
            AutomaticUpdatesChecked = _gameInfo.AutomaticUpdates;

            // Fetch version information
            await UpdateVersionInfoAsync();

            // Load DLC items
            await LoadDlcAsync();
        }
        catch (Exception ex)
        {
            App.LogErrorToFile("[InstallWindowViewModel] Error during initialization: " + ex.Message);
            // Does not change CurrentState, so the state stays at whatever the failed step had
            // set, typically Loading.
            SetStatusError(DesktopLocalization.Get(DesktopLocalizationID.Desktop_Install_CannotFetchBuildInfo));
        }
    }

    // Parameterless constructor for design-time support
    public InstallWindowViewModel()
    {
        // Design-time setup
        _statusIconVisible = Observable.Return(true)
            .ToProperty(this, x => x.StatusIconVisible);
        // Design-time values are fixed constants; no services are resolved and no subscriptions
        // are made.
        _statusTextVisible = Observable.Return(false)
            .ToProperty(this, x => x.StatusTextVisible);
        _installButtonEnabled = Observable.Return(false)
            .ToProperty(this, x => x.InstallButtonEnabled);
        // InstallCommand and ChangeLocationCommand stay null in this constructor, so this instance
        // only serves previews.
        LogoUrl = string.Empty;
        Subtitle = "Loading...";
        LocationPath = string.Empty;
        DisplayTitle = "Install";
        CoverUrl = string.Empty;
    }

    /// <summary>
    /// Entitlement changed (e.g. a redeemed key synced) — re-evaluate the gate.
    /// </summary>
    private void OnEntitlementsChanged(object? sender, EventArgs e)
    {
        // The event may fire on a background thread, so hop to the UI thread before updating properties.
        Avalonia.Threading.Dispatcher.UIThread.Post(RefreshLicenseRequirement);
    }

    /// <summary>
    /// Recomputes whether this install gate needs an entitlement (buy-to-play) and whether the
    /// user already holds one.
    /// </summary>
    private void RefreshLicenseRequirement()
    {
        // Any missing link in the chain (no app, no monetization settings) counts as not
        // buy-to-play.
        var isBuyToPlay = _gameInfo?.App?.MonetizationSettings?.IsBuyToPlay == true;

        if (!isBuyToPlay)
        {
            IsLicenseRequired = false;
            return;
        }

        // Requires a license only when the service is present and reports the app id as not owned;
        // with no service the gate stays open.
        IsLicenseRequired = _entitlementService != null
            && !_entitlementService.IsAppOwned(_gameInfo.App.Id);
    }

    /// <summary>
    /// Detaches the handler added in the constructor; safe to call when no service was resolved.
    /// </summary>
    public void Cleanup()
    {
        if (_entitlementService != null)
        {
            _entitlementService.EntitlementsChanged -= OnEntitlementsChanged;
        }
    }

    // === PATH LOGIC METHODS ===

    private string DetermineInstallPath()
    {
        // Use the helper method to resolve the correct installation path
        var installPath = _gameInfo.GetFullInstallPathForEnvironment(_currentEnvironment);

        // Logs the resolved path, the environment name ("None" when absent) and whether the
        // environment carries its own InstallPath.
        App.LogErrorToFile($"[InstallWindowViewModel] Determined install path: {installPath}");
        App.LogErrorToFile($"[InstallWindowViewModel] - Environment: {_currentEnvironment?.Name ?? "None"}");
        App.LogErrorToFile($"[InstallWindowViewModel] - Environment has custom path: {!string.IsNullOrEmpty(_currentEnvironment?.InstallPath)}");

        return installPath;
    }

    /// <summary>
    /// Normalizes a chosen folder to &lt;base&gt;/&lt;app id&gt;[/&lt;environment&gt;]. Example
    /// with environment "Production" and includeEnvironment true: "D:\Games" →
    /// "D:\Games\&lt;id&gt;\Production", and "D:\Games\&lt;id&gt;\Production" is trimmed to
    /// "D:\Games\&lt;id&gt;" and rebuilt to the same result.
    /// </summary>
    private string BuildInstallPath(string basePath, bool includeEnvironment = false)
    {
        // Null or empty input is returned as given, with no app folder added.
        if (string.IsNullOrEmpty(basePath)) return basePath;

        // The app id string is the folder name that is matched and appended.
        var appFolder = _gameInfo.App.Id.ToString();
        var environmentName = _currentEnvironment?.Name ?? "Production";

        // Strip environment folder if user selected it (e.g. Manage-Games/UUID/Production → Manage-Games/UUID)
        if (basePath.EndsWith(Path.DirectorySeparatorChar + environmentName, StringComparison.OrdinalIgnoreCase) ||
            basePath.EndsWith(environmentName, StringComparison.OrdinalIgnoreCase))
        {
            // Removes exactly the environment name's length, then any trailing separators, so
            // "X\<id>\Production" becomes "X\<id>". The second EndsWith test matches the name with
            // or without a separator before it.
            basePath = basePath.Substring(0, basePath.Length - environmentName.Length)
                               .TrimEnd(Path.DirectorySeparatorChar);
        }

        // Strip app folder if user selected it (e.g. Manage-Games/UUID → Manage-Games)
        var result = basePath.EndsWith(Path.DirectorySeparatorChar + appFolder, StringComparison.OrdinalIgnoreCase) ||
                     basePath.EndsWith(appFolder, StringComparison.OrdinalIgnoreCase)
            ? basePath
            : Path.Combine(basePath, appFolder);

        // Only when asked does the environment folder go back on, after the app folder.
        if (includeEnvironment)
        {
            result = Path.Combine(result, environmentName);
        }

        return result;
    }

    // === VERSION INFO METHODS ===
    private async Task LoadDlcAsync()
    {
        // Errors here only log; DLC stays hidden and install is unaffected.
        try
        {
            // Resolved from the app's service provider at call time; when absent or the app is
            // null, HasDlc keeps its false default.
            var dlcService = App.ServiceProvider?.GetService(typeof(IDlcService)) as IDlcService;
            if (dlcService == null || _gameInfo.App == null) return;

            var manifest = await dlcService.GetDlcManifestAsync(_gameInfo.App.Id);
            // Cleared first so a repeat load replaces items rather than duplicating them.
            DlcItems.Clear();
            foreach (var dlc in manifest)
            {
                // Every manifest entry is wrapped as enabled; the list is display-only here.
                DlcItems.Add(new DlcInfo { Dlc = dlc, IsEnabled = true });
            }

            // Zero items leave HasDlc false, so the "0 DLCs" text set next is not shown.
            HasDlc = DlcItems.Count > 0;
            // Singular only for exactly one: 1 → "1 DLC", 3 → "3 DLCs".
            DlcCountText = DlcItems.Count == 1 ? "1 DLC" : $"{DlcItems.Count} DLCs";
        }
        catch (Exception ex)
        {
            App.LogErrorToFile("[InstallWindowViewModel] LoadDlcAsync error: " + ex.Message);
        }
    }

    /// <summary>
    /// Setting Loading first disables install and hides the status while the fetch runs.
    /// </summary>
    private async Task UpdateVersionInfoAsync()
    {
        CurrentState = InstallState.Loading;
        RequiredDiskSpace = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Install_ObtainingDiskSpace);

        // Check if URLs are available for the current environment
        if (_versionInfoUrls.Count == 0)
        {
            // _downloadSize stays -1 here, so later location changes cannot reach Ready in
            // NoBuild.
            RequiredDiskSpace = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Install_BuildNotAvailable);
            SetStatusError(DesktopLocalization.Get(DesktopLocalizationID.Desktop_Install_NoActiveBuild));
            CurrentState = InstallState.NoBuild;
            App.LogErrorToFile("[InstallWindowViewModel] No version info URLs for this environment, showing the no build state");
            return;
        }

        // Every failure inside this try ends in HandleFetchError and the Error state.
        try
        {
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10));
            string? versionInfoXML = null;
            string? usedUrl = null;

            // Try each URL until one succeeds
            foreach (var url in _versionInfoUrls)
            {
                // Each URL is logged before it is tried, so the log shows the whole fallback
                // order.
                App.LogErrorToFile($"[InstallWindowViewModel] Fetching version info from: {url}");
                try
                {
                    // The first call that returns non-blank text wins and ends the loop.
                    versionInfoXML = await Models.Utility.DownloadTextFileAsync(url, 3, default);
                    // Blank or whitespace text counts as a miss, and the loop moves to the next
                    // URL.
                    if (!string.IsNullOrWhiteSpace(versionInfoXML))
                    {
                        usedUrl = url;
                        break;
                    }
                }
                catch (Exception ex)
                {
                    // A throw from one URL is logged and swallowed, so the remaining URLs are
                    // still tried.
                    App.LogErrorToFile($"[InstallWindowViewModel] Failed to fetch from {url}: {ex.Message}");
                    // Continue to next URL
                }
            }

            // Reached when every URL threw or returned blank text; the throw is mapped to the
            // generic fetch error below.
            if (string.IsNullOrWhiteSpace(versionInfoXML))
            {
                throw new Exception($"Version info not available from any of {_versionInfoUrls.Count} URL(s)");
            }

            App.LogErrorToFile($"[InstallWindowViewModel] Successfully fetched from: {usedUrl}");

            // A null result from the parser is treated like a failed fetch.
            var versionInfo = PatchUtils.DeserializeXMLToVersionInfo(versionInfoXML);

            if (versionInfo == null)
            {
                throw new Exception("Failed to parse version info");
            }

            // Calculate the total version size
            _downloadSize = versionInfo.Files.Sum(f => f.CompressedFileSize);
            // The size is the sum of the compressed file sizes; e.g. files of 1,000 and 2,500
            // bytes give 3,500, which FormatBytes renders for the label.
            RequiredDiskSpace = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Install_Required, Models.Utility.FormatBytes(_downloadSize));

            // After this log, ValidateDiskSpace sets the final status and the Ready or Error
            // state.
            App.LogErrorToFile($"[InstallWindowViewModel] Successfully retrieved version info. Download size: {Models.Utility.FormatBytes(_downloadSize)}");

            // Validate disk space
            ValidateDiskSpace();
        }
        catch (TaskCanceledException)
        {
            // A cancellation gets its own timeout message in the log; the user sees the same
            // status as any other fetch error.
            HandleFetchError("Connection timeout - build server may be unavailable");
        }
        catch (Exception ex)
        {
            // Only the exception message is logged, with no stack trace.
            HandleFetchError(ex.Message);
        }
    }

    /// <summary>
    /// Leaves _downloadSize untouched, so a failed fetch keeps it at -1 and later path changes
    /// cannot make the window Ready.
    /// </summary>
    private void HandleFetchError(string errorMessage)
    {
        RequiredDiskSpace = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Install_BuildNotAvailable);
        SetStatusError(DesktopLocalization.Get(DesktopLocalizationID.Desktop_Install_CannotFetchBuildInfo));
        CurrentState = InstallState.Error;
        App.LogErrorToFile($"[InstallWindowViewModel] Error obtaining build information: {errorMessage}");
    }

    // === DISK SPACE VALIDATION ===

    private void ValidateDiskSpace()
    {
        // An empty path leaves CurrentState unchanged, so with the path empty the state stays
        // Loading after the fetch and install remains disabled.
        // With no build read yet (loading, no build, fetch failed) a path change must not make it Ready.
        if (_installationService == null || string.IsNullOrEmpty(LocationPath) || _downloadSize < 0) return;

        // Checks LocationPath, the same path the user sees, against the summed compressed size.
        if (_installationService.HasRequiredDiskSpace(LocationPath, _downloadSize))
        {
            SetStatusSuccess(DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_Available));
            // Ready is reached only through this call, after a successful fetch or a path change.
            CurrentState = InstallState.Ready;
        }
        else
        {
            // Error here can be undone: choosing a folder with room re-runs this check through the
            // LocationPath subscription and returns to Ready.
            SetStatusError(DesktopLocalization.Get(DesktopLocalizationID.Desktop_Install_NotEnoughDiskSpace));
            CurrentState = InstallState.Error;
        }
    }

    // === COMMAND EXECUTION METHODS ===

    private async Task ExecuteInstallAsync(CancellationToken cancellationToken)
    {
        // Tracked on every click, including clicks that end in an entitlement abort.
        AnalyticsService.TrackUiClick("action-app", "install-confirm", "Confirm Install", appId: _gameInfo?.App?.Id);
        // Enforce the buy-to-play entitlement before doing any installation work, in case
        // the view-level guard was bypassed.
        if (IsLicenseRequired)
        {
            App.LogErrorToFile("[InstallWindowViewModel] Buy-to-play app without entitlement - opening redeem dialog");
            // What happens next depends on the refreshed IsLicenseRequired read from the
            // entitlement service, not on the dialog's return value.
            var redeemed = await ShowRedeemDialog.Handle(Unit.Default);
            RefreshLicenseRequirement();

            // Still unlicensed after the dialog ends the command quietly; the state stays Ready
            // for another try.
            if (IsLicenseRequired)
            {
                App.LogErrorToFile("[InstallWindowViewModel] Still no entitlement after redeem dialog - install aborted");
                return;
            }
        }

        try
        {
            // The steps below run in a fixed order: path sync, protected path, disk space, admin
            // rights, then the handoff.
            App.LogErrorToFile("[InstallWindowViewModel] Starting installation process...");

            // A path typed into the location box is applied as the picker's choice is, its checks included.
            if (LocationPath != _gameInfo.GetFullInstallPathForEnvironment(_currentEnvironment))
            {
                // Example: a typed path that is protected, conflicts with another environment or
                // is empty is rejected, the stored path keeps its old value, the comparison below
                // still differs and the install stops. Only the rejection dialogs, if any, tell
                // the user.
                await HandleChangeLocationAsync(LocationPath);
                // Proceeds only when the stored path now matches what the box shows.
                if (LocationPath != _gameInfo.GetFullInstallPathForEnvironment(_currentEnvironment)) return;
            }

            // Validate installation path before proceeding - prevent system directory installation
            var finalInstallPath = _gameInfo.GetFullInstallPathForEnvironment(_currentEnvironment);
            // Checked here too because the initial path never went through
            // HandleChangeLocationAsync.
            if (AppInfo.IsProtectedPath(finalInstallPath))
            {
                App.LogErrorToFile($"[InstallWindowViewModel] BLOCKED: Attempted installation to protected path: {finalInstallPath}");
                await _dialogService.ShowMessageAsync(
                    DesktopLocalization.Get(DesktopLocalizationID.Desktop_Install_InvalidPath),
                    DesktopLocalization.Get(DesktopLocalizationID.Desktop_Install_ProtectedPath));
                return;
            }

            // Check for required disk space
            if (!_installationService.HasRequiredDiskSpace(finalInstallPath, _downloadSize))
            {
                // Rechecked at click time on the final path; a shortfall shows a dialog and leaves
                // CurrentState unchanged.
                await _dialogService.ShowMessageAsync("Error", DesktopLocalization.Get(DesktopLocalizationID.Desktop_Install_NotEnoughDiskSpace));
                return;
            }

            // Check for admin permissions before download
            // Use the centralized admin permission manager
            var permissionResult = AdminPermissionManager.CheckUpdatePermissions(finalInstallPath, $"install {_gameInfo.App.Title}");

            // Elevation is needed only when the check asks for it and the current process lacks
            // it.
            if (permissionResult.RequiresElevation && !permissionResult.HasPermission)
            {
                App.LogErrorToFile($"[InstallWindowViewModel] Administrator permissions required. {permissionResult.Message}");

                // Try to elevate directly (system dialog) - this avoids second Yes/No prompt
                if (AdminPermissionManager.RequestElevationDirectly($"install {_gameInfo.App.Title}", $"--install-game {_gameInfo.App.Id}"))
                {
                    // On a successful elevation request this window does not start the install; it
                    // records the date, saves the library and closes, passing this app's id in the
                    // argument string.
                    _gameInfo.InstallDate = DateTime.Now;
                    SettingsManager.SaveGamesInfo(_gameLibraryService.AvailableGames);

                    // Close this window
                    await RequestClose.Handle(Unit.Default);
                    return;
                }

                // Admin elevation cancelled
                await _dialogService.ShowMessageAsync(
                    DesktopLocalization.Get(DesktopLocalizationID.Desktop_Install_AdminCancelled),
                    DesktopLocalization.Get(DesktopLocalizationID.Desktop_Install_AdminCancelledMessage, _gameInfo.App.Title));
                // A declined elevation stops the install; the window stays open for another path
                // or try.
                return;
            }

            // Use installation service to start the installation
            var success = await _installationService.StartGameInstallationAsync(_gameInfo, _downloadSize);

            // A false result is turned into an exception so it shares the failure dialog below.
            if (success)
            {
                App.LogErrorToFile("[InstallWindowViewModel] Installation started successfully");

                // Close the window
                await RequestClose.Handle(Unit.Default);
            }
            else
            {
                throw new Exception("Failed to start installation process");
            }
        }
        catch (Exception ex)
        {
            // Any exception from the checks or the handoff ends here; the window stays open and
            // the state is not changed.
            App.LogErrorToFile($"[InstallWindowViewModel] Failed during game installation process: {ex.Message}");
            await _dialogService.ShowMessageAsync(
                DesktopLocalization.Get(DesktopLocalizationID.Desktop_Install_InstallationError),
                DesktopLocalization.Get(DesktopLocalizationID.Desktop_Install_FailedToStart, ex.Message));
        }

    }

    /// <summary>
    /// A cancelled picker (null or empty result) leaves everything unchanged.
    /// </summary>
    private async Task ExecuteChangeLocationAsync(CancellationToken ct)
    {
        // The view supplies the chosen folder through this interaction.
        var selectedPath = await ShowFolderPicker.Handle(Unit.Default);

        if (!string.IsNullOrEmpty(selectedPath))
        {
            await HandleChangeLocationAsync(selectedPath);
        }
    }

    /// <summary>
    /// Public so ExecuteInstallAsync can reuse it for typed paths. The steps run in order: empty
    /// check, protected path, conflict with another environment, then the store; a rejection at any
    /// step leaves LocationPath and the stored path as they were.
    /// </summary>
    public async Task HandleChangeLocationAsync(string selectedPath)
    {
        App.LogErrorToFile($"[InstallWindowViewModel] HandleChangeLocationAsync called with path: '{selectedPath}'");

        // Returns without a dialog, so an empty typed path gives no feedback on install.
        if (string.IsNullOrEmpty(selectedPath))
        {
            App.LogErrorToFile("[InstallWindowViewModel] HandleChangeLocationAsync: Path is null or empty, returning");
            return;
        }

        // Validate the selected path solely as a directory - no substring checks for environment or app names
        var isProtected = AppInfo.IsProtectedPath(selectedPath);
        // Protection is judged on the folder exactly as chosen, before any app or environment
        // folder is considered.
        App.LogErrorToFile($"[InstallWindowViewModel] IsProtectedPath('{selectedPath}'): {isProtected}");

        if (isProtected)
        {
            App.LogErrorToFile($"[InstallWindowViewModel] BLOCKED: Rejected protected path: {selectedPath}");
            await _dialogService.ShowMessageAsync(
                DesktopLocalization.Get(DesktopLocalizationID.Desktop_Install_InvalidPath),
                DesktopLocalization.Get(DesktopLocalizationID.Desktop_Install_ProtectedPath));
            return;
        }

        // Use the user's selected path as the install path directly
        var installPath = selectedPath;

        // ENFORCE: Block any environment conflicts (e.g. selecting another environment's reserved path)
        var conflictingEnv = _gameInfo!.GetEnvironmentUsingPath(installPath, _currentEnvironment);
        // Another environment of this app already owns the path; the message names it by Alias,
        // falling back to Name.
        if (conflictingEnv != null)
        {
            var conflictName = !string.IsNullOrEmpty(conflictingEnv.Alias)
                ? conflictingEnv.Alias : conflictingEnv.Name;
            App.LogErrorToFile($"[InstallWindowViewModel] BLOCKED: Path '{installPath}' is already used by environment '{conflictName}'");
            await _dialogService.ShowMessageAsync(
                DesktopLocalization.Get(DesktopLocalizationID.Desktop_Install_InvalidPath),
                DesktopLocalization.Get(DesktopLocalizationID.Desktop_Install_PathAlreadyInUse, conflictName));
            return;
        }

        App.LogErrorToFile($"[InstallWindowViewModel] User selected path: {selectedPath}");
        App.LogErrorToFile($"[InstallWindowViewModel] Install path (user-chosen): {installPath}");

        // Check if the selected path requires administrator permissions using centralized manager
        var permissionResult = AdminPermissionManager.CheckUpdatePermissions(installPath, $"install {_gameInfo.App.Title}");

        // Only logged here; the prompt itself comes from ExecuteInstallAsync.
        if (permissionResult.RequiresElevation && !permissionResult.HasPermission)
        {
            App.LogErrorToFile($"[InstallWindowViewModel] Selected directory '{installPath}' will require administrator permissions");
            // The elevation prompt is shown during installation, not while browsing for a folder
        }

        // Update the location
        this.LocationPath = installPath;
        // LocationPath, set just above, has already re-run ValidateDiskSpace if it changed; this
        // call then stores the path through the installation service, and ExecuteInstallAsync
        // compares the two to decide whether to go on.
        _installationService.UpdateInstallPath(_gameInfo, installPath);

        // Keeps the method async even though every step above it is synchronous.
        await Task.CompletedTask;
    }

    /// <summary>
    /// Returns a start folder for the picker: the parent of the current install path if it exists,
    /// else Documents\Games if it exists, else null.
    /// </summary>
    public string? GetInitialFolderPath()
    {
        // Try to use current install path if it exists
        var currentPath = _gameInfo.GetInstallPathForEnvironment(_currentEnvironment);
        // Uses the plain install path, not the full one; e.g. "D:\Games\App" gives "D:\Games" when
        // that folder exists.
        if (!string.IsNullOrEmpty(currentPath))
        {
            try
            {
                // Path errors are caught below, and the code falls back to the default.
                var directory = Path.GetDirectoryName(currentPath);
                if (!string.IsNullOrEmpty(directory) && Directory.Exists(directory))
                {
                    return directory;
                }
            }
            catch
            {
                // Ignore path errors and use default
            }
        }

        // Default fallback
        try
        {
            // Only offered when the folder already exists; it is never created here.
            var documentsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Games");
            if (Directory.Exists(documentsPath))
            {
                return documentsPath;
            }
        }
        catch
        {
            // Ignore errors
        }

        // Null when neither candidate exists or both lookups threw.
        return null;
    }

    // === STATE HELPER METHODS ===

    public void SetStatusSuccess(string message)
    {
        // Only the icon and text change; callers set CurrentState themselves. A new brush is made
        // on every call.
        StatusIconValue = "fa-check";
        StatusIconForeground = new SolidColorBrush(Color.FromRgb(76, 217, 100)); // #4CD964
        StatusText = message;
        StatusTextForeground = new SolidColorBrush(Color.FromRgb(76, 217, 100)); // #4CD964
    }

    public void SetStatusError(string message)
    {
        // Shared red look for a missing build, fetch failures, a disk shortfall and init errors.
        StatusIconValue = "fa-times";
        StatusIconForeground = new SolidColorBrush(Color.FromRgb(220, 53, 69)); // #DC3545
        StatusText = message;
        StatusTextForeground = new SolidColorBrush(Color.FromRgb(220, 53, 69)); // #DC3545
    }
}
