/*
 * Backs the launcher settings window with bindable state for its tabs: localized labels,
 * visibility flags for the policies and the window-size choices, build information, and the
 * signed-in account's details. Each property raises ReactiveUI change notifications, and setters
 * re-raise derived properties such as CanSaveUsername. The constructor creates the commands and
 * then calls LoadAccountInfo. That method reads the session and cloud-save services and starts
 * LoadProfileFromBackendAsync without awaiting it, so backend values may replace session values
 * later. Username changes go from StartEditUsername through SaveUsernameCommand to
 * UserProfileService, while callers push in UpdateLocalization and UpdateResolutionVisibility.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using MsBox.Avalonia;
using Avalonia.Controls;
using GameLauncher.Localization;
using GameLauncher.Models.Patcher;
using GameLauncher.Models.Patcher.Manifest;
using GameLauncher.Services;
using GameLauncher.Services.Analytics;
using GameLauncher.Services.Auth;
using GameLauncher.Services.Session;
using GameLauncher.Services.CloudSaves;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;

namespace GameLauncher.ViewModels.Windows;
using App = global::GameLauncher.App;

/// <summary>
/// Nearly every property here has the same shape: a private backing field that holds the default,
/// and a setter that calls RaiseAndSetIfChanged. That call stores the value and raises
/// PropertyChanged only when the value differs from the current one, so assigning the same value
/// again notifies nothing.
/// </summary>
public class LauncherSettingsWindowViewModel : ReactiveObject
{
    // Window properties
    private string _windowTitle = "Settings Window";
    public string WindowTitle
    {
        get => _windowTitle;
        set => this.RaiseAndSetIfChanged(ref _windowTitle, value);
    }

    private string _settingsSubtitleText = "Customize your launcher experience";
    public string SettingsSubtitleText
    {
        get => _settingsSubtitleText;
        set => this.RaiseAndSetIfChanged(ref _settingsSubtitleText, value);
    }

    /// <summary>
    /// Zero-based index of the selected tab. It starts at the first tab and no method in this class
    /// writes it, so only bindings change it.
    /// </summary>
    private int _selectedTabIndex = 0;
    public int SelectedTabIndex
    {
        get => _selectedTabIndex;
        set => this.RaiseAndSetIfChanged(ref _selectedTabIndex, value);
    }

    // Settings General
    private string _settingsTitleText = "Settings";
    public string SettingsTitleText
    {
        get => _settingsTitleText;
        set => this.RaiseAndSetIfChanged(ref _settingsTitleText, value);
    }

    private string _launcherTabText = "Launcher";
    public string LauncherTabText
    {
        get => _launcherTabText;
        set => this.RaiseAndSetIfChanged(ref _launcherTabText, value);
    }

    private string _downloadsTabText = "Downloads";
    public string DownloadsTabText
    {
        get => _downloadsTabText;
        set => this.RaiseAndSetIfChanged(ref _downloadsTabText, value);
    }

    private string _aboutTabText = "About";
    public string AboutTabText
    {
        get => _aboutTabText;
        set => this.RaiseAndSetIfChanged(ref _aboutTabText, value);
    }

    private string _accountTabText = "Account";
    public string AccountTabText
    {
        get => _accountTabText;
        set => this.RaiseAndSetIfChanged(ref _accountTabText, value);
    }

    /// <summary>
    /// The cloud-save texts are read from DesktopLocalization when the instance is created, unlike
    /// the hard-coded English defaults around them. UpdateLocalization reads them from the same
    /// source again instead of taking them as parameters.
    /// </summary>
    private string _cloudSavesTabText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_CloudSaves_Title);
    public string CloudSavesTabText
    {
        get => _cloudSavesTabText;
        set => this.RaiseAndSetIfChanged(ref _cloudSavesTabText, value);
    }

    private string _cloudSavesSettingsTitleText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_CloudSaves_Title);
    public string CloudSavesSettingsTitleText
    {
        get => _cloudSavesSettingsTitleText;
        set => this.RaiseAndSetIfChanged(ref _cloudSavesSettingsTitleText, value);
    }

    private string _cloudSavesGlobalToggleText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_CloudSaves_GlobalToggle);
    public string CloudSavesGlobalToggleText
    {
        get => _cloudSavesGlobalToggleText;
        set => this.RaiseAndSetIfChanged(ref _cloudSavesGlobalToggleText, value);
    }

    private string _cloudSavesGlobalToggleDescriptionText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_CloudSaves_GlobalToggleDescription);
    public string CloudSavesGlobalToggleDescriptionText
    {
        get => _cloudSavesGlobalToggleDescriptionText;
        set => this.RaiseAndSetIfChanged(ref _cloudSavesGlobalToggleDescriptionText, value);
    }

    private string _cloudSavesPerAppHintText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_CloudSaves_PerAppHint);
    public string CloudSavesPerAppHintText
    {
        get => _cloudSavesPerAppHintText;
        set => this.RaiseAndSetIfChanged(ref _cloudSavesPerAppHintText, value);
    }

    private bool _cloudSavesGlobalSyncEnabled = false;
    /// <summary>
    /// The service stores the opposite flag, "disabled globally", so the bound value is negated on
    /// the way out: checking the box sends false and unchecking sends true. Outside the suppressed
    /// window the write runs on every set, even when RaiseAndSetIfChanged found no change. It does
    /// nothing when there is no service provider or no ICloudSaveSyncService registered.
    /// </summary>
    public bool CloudSavesGlobalSyncEnabled
    {
        get => _cloudSavesGlobalSyncEnabled;
        set
        {
            this.RaiseAndSetIfChanged(ref _cloudSavesGlobalSyncEnabled, value);
            // Suppress write-back during LoadAccountInfo so we don't overwrite
            // the user's setting when simply loading the view.
            if (!_suppressCloudSavesToggleWrite)
            {
                (App.ServiceProvider?.GetService(typeof(ICloudSaveSyncService)) as ICloudSaveSyncService)?.SetSyncDisabledGlobally(!value);
            }
        }
    }
    /// <summary>
    /// True only during the single assignment inside LoadAccountInfo. It must be reset to false
    /// right after, or later user toggles would stop reaching the sync service.
    /// </summary>
    private bool _suppressCloudSavesToggleWrite = false;

    private string _launcherSettingsTitleText = "Launcher Settings";
    public string LauncherSettingsTitleText
    {
        get => _launcherSettingsTitleText;
        set => this.RaiseAndSetIfChanged(ref _launcherSettingsTitleText, value);
    }

    private string _uiLanguageText = "UI Language";
    public string UILanguageText
    {
        get => _uiLanguageText;
        set => this.RaiseAndSetIfChanged(ref _uiLanguageText, value);
    }

    private string _onAppLaunchText = "On App Launch";
    public string OnAppLaunchText
    {
        get => _onAppLaunchText;
        set => this.RaiseAndSetIfChanged(ref _onAppLaunchText, value);
    }

    private string _downloadSettingsTitleText = "Download Settings";
    public string DownloadSettingsTitleText
    {
        get => _downloadSettingsTitleText;
        set => this.RaiseAndSetIfChanged(ref _downloadSettingsTitleText, value);
    }

    private string _aboutSettingsTitleText = "About";
    public string AboutSettingsTitleText
    {
        get => _aboutSettingsTitleText;
        set => this.RaiseAndSetIfChanged(ref _aboutSettingsTitleText, value);
    }

    private string _getGameLauncherText = "Get GameLauncher";
    public string GetGameLauncherText
    {
        get => _getGameLauncherText;
        set => this.RaiseAndSetIfChanged(ref _getGameLauncherText, value);
    }

    private string _termsOfServiceText = "Terms of Service";
    public string TermsOfServiceText
    {
        get => _termsOfServiceText;
        set => this.RaiseAndSetIfChanged(ref _termsOfServiceText, value);
    }

    private string _privacyPolicyText = "Privacy Policy";
    public string PrivacyPolicyText
    {
        get => _privacyPolicyText;
        set => this.RaiseAndSetIfChanged(ref _privacyPolicyText, value);
    }

    // Policy visibility properties
    private bool _isTermsOfServiceVisible = false;
    /// <summary>
    /// The policy visibility and content properties start hidden and empty, and no method in this
    /// class assigns them, so whatever shows the policies has to set them from outside.
    /// </summary>
    public bool IsTermsOfServiceVisible
    {
        get => _isTermsOfServiceVisible;
        set => this.RaiseAndSetIfChanged(ref _isTermsOfServiceVisible, value);
    }

    private bool _isPrivacyPolicyVisible = false;
    public bool IsPrivacyPolicyVisible
    {
        get => _isPrivacyPolicyVisible;
        set => this.RaiseAndSetIfChanged(ref _isPrivacyPolicyVisible, value);
    }

    private bool _isTermsOfServiceExternal = true;
    public bool IsTermsOfServiceExternal
    {
        get => _isTermsOfServiceExternal;
        set => this.RaiseAndSetIfChanged(ref _isTermsOfServiceExternal, value);
    }

    private bool _isPrivacyPolicyExternal = true;
    public bool IsPrivacyPolicyExternal
    {
        get => _isPrivacyPolicyExternal;
        set => this.RaiseAndSetIfChanged(ref _isPrivacyPolicyExternal, value);
    }

    // Policy content properties
    private string _privacyPolicyMarkdown = string.Empty;
    public string PrivacyPolicyMarkdown
    {
        get => _privacyPolicyMarkdown;
        set => this.RaiseAndSetIfChanged(ref _privacyPolicyMarkdown, value);
    }

    private string _termsOfServiceMarkdown = string.Empty;
    public string TermsOfServiceMarkdown
    {
        get => _termsOfServiceMarkdown;
        set => this.RaiseAndSetIfChanged(ref _termsOfServiceMarkdown, value);
    }

    private string _privacyPolicyLastUpdatedText = string.Empty;
    public string PrivacyPolicyLastUpdatedText
    {
        get => _privacyPolicyLastUpdatedText;
        set => this.RaiseAndSetIfChanged(ref _privacyPolicyLastUpdatedText, value);
    }

    private string _termsOfServiceLastUpdatedText = string.Empty;
    public string TermsOfServiceLastUpdatedText
    {
        get => _termsOfServiceLastUpdatedText;
        set => this.RaiseAndSetIfChanged(ref _termsOfServiceLastUpdatedText, value);
    }

    private string _keepOpenText = "Keep launcher open";
    public string KeepOpenText
    {
        get => _keepOpenText;
        set => this.RaiseAndSetIfChanged(ref _keepOpenText, value);
    }

    private string _minimizeText = "Minimize launcher";
    public string MinimizeText
    {
        get => _minimizeText;
        set => this.RaiseAndSetIfChanged(ref _minimizeText, value);
    }

    private string _hideText = "Hide launcher";
    public string HideText
    {
        get => _hideText;
        set => this.RaiseAndSetIfChanged(ref _hideText, value);
    }

    private string _closeText = "Close launcher";
    public string CloseText
    {
        get => _closeText;
        set => this.RaiseAndSetIfChanged(ref _closeText, value);
    }

    private string _windowSizeText = "Window Size";
    public string WindowSizeText
    {
        get => _windowSizeText;
        set => this.RaiseAndSetIfChanged(ref _windowSizeText, value);
    }

    private string _launcherDataFolderText = "Launcher Data Folder";
    public string LauncherDataFolderText
    {
        get => _launcherDataFolderText;
        set => this.RaiseAndSetIfChanged(ref _launcherDataFolderText, value);
    }

    private string _launcherDataFolderDescriptionText = "Open the launcher data folder to view settings, logs, and cache files";
    public string LauncherDataFolderDescriptionText
    {
        get => _launcherDataFolderDescriptionText;
        set => this.RaiseAndSetIfChanged(ref _launcherDataFolderDescriptionText, value);
    }

    private string _openDataFolderText = "Open Data Folder";
    public string OpenDataFolderText
    {
        get => _openDataFolderText;
        set => this.RaiseAndSetIfChanged(ref _openDataFolderText, value);
    }

    private string _connectionDiagnosticsText = "Connection Diagnostics";
    public string ConnectionDiagnosticsText
    {
        get => _connectionDiagnosticsText;
        set => this.RaiseAndSetIfChanged(ref _connectionDiagnosticsText, value);
    }

    private string _connectionDiagnosticsDescriptionText = "Run network diagnostics to troubleshoot connectivity issues";
    public string ConnectionDiagnosticsDescriptionText
    {
        get => _connectionDiagnosticsDescriptionText;
        set => this.RaiseAndSetIfChanged(ref _connectionDiagnosticsDescriptionText, value);
    }

    private string _runDiagnosticsText = "Run Diagnostics";
    public string RunDiagnosticsText
    {
        get => _runDiagnosticsText;
        set => this.RaiseAndSetIfChanged(ref _runDiagnosticsText, value);
    }

    private string _downloadSpeedLimitText = "Download Speed Limit";
    public string DownloadSpeedLimitText
    {
        get => _downloadSpeedLimitText;
        set => this.RaiseAndSetIfChanged(ref _downloadSpeedLimitText, value);
    }

    private string _downloadSpeedLimitDescriptionText = "Limit download speed to prevent network saturation";
    public string DownloadSpeedLimitDescriptionText
    {
        get => _downloadSpeedLimitDescriptionText;
        set => this.RaiseAndSetIfChanged(ref _downloadSpeedLimitDescriptionText, value);
    }

    private string _enableSpeedLimitText = "Enable speed limit";
    public string EnableSpeedLimitText
    {
        get => _enableSpeedLimitText;
        set => this.RaiseAndSetIfChanged(ref _enableSpeedLimitText, value);
    }

    private string _mBpsText = "MB/s";
    public string MBpsText
    {
        get => _mBpsText;
        set => this.RaiseAndSetIfChanged(ref _mBpsText, value);
    }

    private string _applyText = "Apply";
    public string ApplyText
    {
        get => _applyText;
        set => this.RaiseAndSetIfChanged(ref _applyText, value);
    }

    private string _launcherInformationText = "Launcher Information";
    public string LauncherInformationText
    {
        get => _launcherInformationText;
        set => this.RaiseAndSetIfChanged(ref _launcherInformationText, value);
    }

    private string _buildIdLabelText = "Build ID:";
    public string BuildIdLabelText
    {
        get => _buildIdLabelText;
        set => this.RaiseAndSetIfChanged(ref _buildIdLabelText, value);
    }

    private string _buildTimestampLabelText = "Build Timestamp:";
    public string BuildTimestampLabelText
    {
        get => _buildTimestampLabelText;
        set => this.RaiseAndSetIfChanged(ref _buildTimestampLabelText, value);
    }

    private string _commitIdLabelText = "Commit ID:";
    public string CommitIdLabelText
    {
        get => _commitIdLabelText;
        set => this.RaiseAndSetIfChanged(ref _commitIdLabelText, value);
    }

    private string _commitTimestampLabelText = "Commit Timestamp:";
    public string CommitTimestampLabelText
    {
        get => _commitTimestampLabelText;
        set => this.RaiseAndSetIfChanged(ref _commitTimestampLabelText, value);
    }

    private string _createdWithText = "Powered by";
    public string CreatedWithText
    {
        get => _createdWithText;
        set => this.RaiseAndSetIfChanged(ref _createdWithText, value);
    }

    private string _gameLauncherCloudText = "Game Launcher Cloud";
    public string GameLauncherCloudText
    {
        get => _gameLauncherCloudText;
        set => this.RaiseAndSetIfChanged(ref _gameLauncherCloudText, value);
    }

    private string _fastestWayText = "The fastest way to create your custom game launcher";
    public string FastestWayText
    {
        get => _fastestWayText;
        set => this.RaiseAndSetIfChanged(ref _fastestWayText, value);
    }

    private string _visitGameLauncherCloudText = "Visit gamelauncher.cloud";
    public string VisitGameLauncherCloudText
    {
        get => _visitGameLauncherCloudText;
        set => this.RaiseAndSetIfChanged(ref _visitGameLauncherCloudText, value);
    }

    // Selected indices for ComboBoxes
    private int _selectedLanguageIndex = 0;
    /// <summary>
    /// These indices refer to the ComboBox item order in the view. The window-size index starts at
    /// 2, the third entry, while the other two start at the first entry.
    /// </summary>
    public int SelectedLanguageIndex
    {
        get => _selectedLanguageIndex;
        set => this.RaiseAndSetIfChanged(ref _selectedLanguageIndex, value);
    }

    private int _selectedWindowSizeIndex = 2;
    public int SelectedWindowSizeIndex
    {
        get => _selectedWindowSizeIndex;
        set => this.RaiseAndSetIfChanged(ref _selectedWindowSizeIndex, value);
    }

    private int _selectedOnAppLaunchActionIndex = 0;
    public int SelectedOnAppLaunchActionIndex
    {
        get => _selectedOnAppLaunchActionIndex;
        set => this.RaiseAndSetIfChanged(ref _selectedOnAppLaunchActionIndex, value);
    }

    private bool _enableSpeedLimit = false;
    /// <summary>
    /// SpeedLimitControlsEnabled follows this flag only through this setter. Assigning
    /// SpeedLimitControlsEnabled directly would let the two differ until the next set here.
    /// </summary>
    public bool EnableSpeedLimit
    {
        get => _enableSpeedLimit;
        set
        {
            this.RaiseAndSetIfChanged(ref _enableSpeedLimit, value);
            // When enabling/disabling speed limit, update the enabled state of related controls
            SpeedLimitControlsEnabled = value;
        }
    }

    /// <summary>
    /// Kept as a string so it binds straight to a text box. Nothing in this class parses it, so
    /// converting it to a number and checking it happen outside.
    /// </summary>
    private string _downloadSpeedLimit = "0";
    public string DownloadSpeedLimit
    {
        get => _downloadSpeedLimit;
        set => this.RaiseAndSetIfChanged(ref _downloadSpeedLimit, value);
    }

    private bool _speedLimitControlsEnabled = false;
    public bool SpeedLimitControlsEnabled
    {
        get => _speedLimitControlsEnabled;
        set => this.RaiseAndSetIfChanged(ref _speedLimitControlsEnabled, value);
    }

    // Window size visibility properties
    private bool _resolution640x360Visible = true;
    /// <summary>
    /// All resolution entries start visible. UpdateResolutionVisibility changes only the sizes
    /// present in the dictionary it receives, so an entry never mentioned there stays visible.
    /// </summary>
    public bool Resolution640x360Visible
    {
        get => _resolution640x360Visible;
        set => this.RaiseAndSetIfChanged(ref _resolution640x360Visible, value);
    }

    private bool _resolution800x450Visible = true;
    public bool Resolution800x450Visible
    {
        get => _resolution800x450Visible;
        set => this.RaiseAndSetIfChanged(ref _resolution800x450Visible, value);
    }

    private bool _resolution960x540Visible = true;
    public bool Resolution960x540Visible
    {
        get => _resolution960x540Visible;
        set => this.RaiseAndSetIfChanged(ref _resolution960x540Visible, value);
    }

    private bool _resolution1024x576Visible = true;
    public bool Resolution1024x576Visible
    {
        get => _resolution1024x576Visible;
        set => this.RaiseAndSetIfChanged(ref _resolution1024x576Visible, value);
    }

    private bool _resolution1280x720Visible = true;
    public bool Resolution1280x720Visible
    {
        get => _resolution1280x720Visible;
        set => this.RaiseAndSetIfChanged(ref _resolution1280x720Visible, value);
    }

    private bool _resolution1440x810Visible = true;
    public bool Resolution1440x810Visible
    {
        get => _resolution1440x810Visible;
        set => this.RaiseAndSetIfChanged(ref _resolution1440x810Visible, value);
    }

    private bool _resolution1600x900Visible = true;
    public bool Resolution1600x900Visible
    {
        get => _resolution1600x900Visible;
        set => this.RaiseAndSetIfChanged(ref _resolution1600x900Visible, value);
    }

    private bool _resolution1920x1080Visible = true;
    public bool Resolution1920x1080Visible
    {
        get => _resolution1920x1080Visible;
        set => this.RaiseAndSetIfChanged(ref _resolution1920x1080Visible, value);
    }

    private bool _resolution2240x1260Visible = true;
    public bool Resolution2240x1260Visible
    {
        get => _resolution2240x1260Visible;
        set => this.RaiseAndSetIfChanged(ref _resolution2240x1260Visible, value);
    }

    private bool _resolution2560x1440Visible = true;
    public bool Resolution2560x1440Visible
    {
        get => _resolution2560x1440Visible;
        set => this.RaiseAndSetIfChanged(ref _resolution2560x1440Visible, value);
    }

    private bool _resolution3200x1800Visible = true;
    public bool Resolution3200x1800Visible
    {
        get => _resolution3200x1800Visible;
        set => this.RaiseAndSetIfChanged(ref _resolution3200x1800Visible, value);
    }

    private bool _resolution3840x2160Visible = true;
    public bool Resolution3840x2160Visible
    {
        get => _resolution3840x2160Visible;
        set => this.RaiseAndSetIfChanged(ref _resolution3840x2160Visible, value);
    }

    private bool _resolution5120x2880Visible = true;
    public bool Resolution5120x2880Visible
    {
        get => _resolution5120x2880Visible;
        set => this.RaiseAndSetIfChanged(ref _resolution5120x2880Visible, value);
    }

    private bool _resolution7680x4320Visible = true;
    public bool Resolution7680x4320Visible
    {
        get => _resolution7680x4320Visible;
        set => this.RaiseAndSetIfChanged(ref _resolution7680x4320Visible, value);
    }

    // About tab properties
    private bool _isAboutWatermarkVisible = false;
    public bool IsAboutWatermarkVisible
    {
        get => _isAboutWatermarkVisible;
        set => this.RaiseAndSetIfChanged(ref _isAboutWatermarkVisible, value);
    }

    /// <summary>
    /// The build values are formatted once, when the instance is created, and are not refreshed
    /// afterwards.
    /// </summary>
    private string _launcherBuildId = LauncherConfig.LAUNCHER_BUILD_ID.ToString();
    public string LauncherBuildId
    {
        get => _launcherBuildId;
        set => this.RaiseAndSetIfChanged(ref _launcherBuildId, value);
    }

    /// <summary>
    /// A missing timestamp is shown as "N/A". A present one is formatted year-month-day, then
    /// hour:minute:second on a 24-hour clock.
    /// </summary>
    private string _launcherBuildTimestamp = LauncherConfig.LAUNCHER_BUILD_TIMESTAMP?.ToString("yyyy-MM-dd HH:mm:ss") ?? "N/A";
    public string LauncherBuildTimestamp
    {
        get => _launcherBuildTimestamp;
        set => this.RaiseAndSetIfChanged(ref _launcherBuildTimestamp, value);
    }

    private string _gitHubCommitId = LauncherConfig.GITHUB_COMMIT_ID;
    public string GitHubCommitId
    {
        get => _gitHubCommitId;
        set => this.RaiseAndSetIfChanged(ref _gitHubCommitId, value);
    }

    private string _gitHubCommitTimestamp = LauncherConfig.GITHUB_COMMIT_TIMESTAMP?.ToString("yyyy-MM-dd HH:mm:ss") ?? "N/A";
    public string GitHubCommitTimestamp
    {
        get => _gitHubCommitTimestamp;
        set => this.RaiseAndSetIfChanged(ref _gitHubCommitTimestamp, value);
    }

    // Account tab properties
    private bool _isAccountTabVisible = false;
    /// <summary>
    /// Set by LoadAccountInfo. The account tab needs both the login system enabled in the manifest
    /// and an authenticated session.
    /// </summary>
    public bool IsAccountTabVisible
    {
        get => _isAccountTabVisible;
        set => this.RaiseAndSetIfChanged(ref _isAccountTabVisible, value);
    }

    private bool _isCloudSavesTabVisible = false;
    /// <summary>
    /// Stays false whenever the account tab is hidden, because LoadAccountInfo derives it from
    /// IsAccountTabVisible.
    /// </summary>
    public bool IsCloudSavesTabVisible
    {
        get => _isCloudSavesTabVisible;
        set => this.RaiseAndSetIfChanged(ref _isCloudSavesTabVisible, value);
    }

    // ── Cloud Saves Tab Properties ────────────────────────────────────────

    private bool _isOfflineStatusVisible = false;
    /// <summary>
    /// The offline-status properties are not assigned anywhere in this class, so they hold their
    /// empty defaults until set from outside.
    /// </summary>
    public bool IsOfflineStatusVisible
    {
        get => _isOfflineStatusVisible;
        set => this.RaiseAndSetIfChanged(ref _isOfflineStatusVisible, value);
    }

    private string _offlineStatusMessage = string.Empty;
    public string OfflineStatusMessage
    {
        get => _offlineStatusMessage;
        set => this.RaiseAndSetIfChanged(ref _offlineStatusMessage, value);
    }

    private string _offlineStatusSubtitle = string.Empty;
    public string OfflineStatusSubtitle
    {
        get => _offlineStatusSubtitle;
        set => this.RaiseAndSetIfChanged(ref _offlineStatusSubtitle, value);
    }

    private bool _isRefreshingOfflineStatus = false;
    public bool IsRefreshingOfflineStatus
    {
        get => _isRefreshingOfflineStatus;
        set => this.RaiseAndSetIfChanged(ref _isRefreshingOfflineStatus, value);
    }

    private bool _isGuest = false;
    public bool IsGuest
    {
        get => _isGuest;
        set => this.RaiseAndSetIfChanged(ref _isGuest, value);
    }

    /// <summary>
    /// True only for a session that is authenticated and not a guest. LoadAccountInfo resets it to
    /// false before reading the session.
    /// </summary>
    private bool _isAuthenticated = false;
    public bool IsAuthenticated
    {
        get => _isAuthenticated;
        set => this.RaiseAndSetIfChanged(ref _isAuthenticated, value);
    }

    private string _userEmail = string.Empty;
    public string UserEmail
    {
        get => _userEmail;
        set => this.RaiseAndSetIfChanged(ref _userEmail, value);
    }

    private string _userDisplayName = string.Empty;
    public string UserDisplayName
    {
        get => _userDisplayName;
        set => this.RaiseAndSetIfChanged(ref _userDisplayName, value);
    }

    /// <summary>
    /// Has no initializer, so it is null until LoadAccountInfo copies the user's avatar URL.
    /// </summary>
    private string _userAvatarUrl;
    public string UserAvatarUrl
    {
        get => _userAvatarUrl;
        set => this.RaiseAndSetIfChanged(ref _userAvatarUrl, value);
    }

    /// <summary>
    /// True only for a non-null, non-empty URL. It reads the field directly and has no setter of
    /// its own.
    /// </summary>
    public bool HasAvatar => !string.IsNullOrEmpty(_userAvatarUrl);

    private string _authProvider = string.Empty;
    /// <summary>
    /// AuthProviderDisplayName is derived from this value, so the setter raises it by hand; without
    /// that, the displayed provider name would lag behind.
    /// </summary>
    public string AuthProvider
    {
        get => _authProvider;
        set
        {
            this.RaiseAndSetIfChanged(ref _authProvider, value);
            this.RaisePropertyChanged(nameof(AuthProviderDisplayName));
        }
    }

    // Localized provider name for display
    public string AuthProviderDisplayName => GetAuthProviderDisplayName(_authProvider);

    /// <summary>
    /// LoadAccountInfo replaces this list as a whole instead of editing it, which is why it raises
    /// AuthProviders and AuthProviderDisplayNames itself after the swap.
    /// </summary>
    private List<string> _authProviders = new();
    public IReadOnlyList<string> AuthProviders => _authProviders;

    /// <summary>
    /// Evaluated lazily on each read, mapping every stored provider through
    /// GetAuthProviderDisplayName. For example, ["google", "x"] reads as ["Google", "X (Twitter)"].
    /// </summary>
    public IEnumerable<string> AuthProviderDisplayNames => _authProviders.Select(GetAuthProviderDisplayName);

    private bool _isEmailConfirmed = false;
    public bool IsEmailConfirmed
    {
        get => _isEmailConfirmed;
        set => this.RaiseAndSetIfChanged(ref _isEmailConfirmed, value);
    }

    private string _accountCreatedAt = string.Empty;
    public string AccountCreatedAt
    {
        get => _accountCreatedAt;
        set => this.RaiseAndSetIfChanged(ref _accountCreatedAt, value);
    }

    private string _accountSettingsTitleText = "Account Information";
    public string AccountSettingsTitleText
    {
        get => _accountSettingsTitleText;
        set => this.RaiseAndSetIfChanged(ref _accountSettingsTitleText, value);
    }

    private string _emailLabelText = "Email:";
    public string EmailLabelText
    {
        get => _emailLabelText;
        set => this.RaiseAndSetIfChanged(ref _emailLabelText, value);
    }

    private string _displayNameLabelText = "Display Name:";
    public string DisplayNameLabelText
    {
        get => _displayNameLabelText;
        set => this.RaiseAndSetIfChanged(ref _displayNameLabelText, value);
    }

    private string _authProviderLabelText = "Login Method:";
    public string AuthProviderLabelText
    {
        get => _authProviderLabelText;
        set => this.RaiseAndSetIfChanged(ref _authProviderLabelText, value);
    }

    private string _emailStatusLabelText = "Email Status:";
    public string EmailStatusLabelText
    {
        get => _emailStatusLabelText;
        set => this.RaiseAndSetIfChanged(ref _emailStatusLabelText, value);
    }

    private string _emailConfirmedText = "Verified";
    public string EmailConfirmedText
    {
        get => _emailConfirmedText;
        set => this.RaiseAndSetIfChanged(ref _emailConfirmedText, value);
    }

    private string _emailNotConfirmedText = "Not Verified";
    public string EmailNotConfirmedText
    {
        get => _emailNotConfirmedText;
        set => this.RaiseAndSetIfChanged(ref _emailNotConfirmedText, value);
    }

    private string _accountCreatedLabelText = "Account Created:";
    public string AccountCreatedLabelText
    {
        get => _accountCreatedLabelText;
        set => this.RaiseAndSetIfChanged(ref _accountCreatedLabelText, value);
    }

    private string _guestModeText = "Guest Mode";
    public string GuestModeText
    {
        get => _guestModeText;
        set => this.RaiseAndSetIfChanged(ref _guestModeText, value);
    }

    private string _guestModeDescriptionText = "You are currently browsing as a guest. Sign in to sync your progress and access all features.";
    public string GuestModeDescriptionText
    {
        get => _guestModeDescriptionText;
        set => this.RaiseAndSetIfChanged(ref _guestModeDescriptionText, value);
    }

    private string _signOutButtonText = "Logout";
    public string SignOutButtonText
    {
        get => _signOutButtonText;
        set => this.RaiseAndSetIfChanged(ref _signOutButtonText, value);
    }

    // Username editor properties
    private string _customUsername;
    /// <summary>
    /// Null until loaded, and it may stay null when the user never chose one. DisplayUsername
    /// depends on it, so the setter raises that too.
    /// </summary>
    public string CustomUsername
    {
        get => _customUsername;
        set 
        {
            this.RaiseAndSetIfChanged(ref _customUsername, value);
            this.RaisePropertyChanged(nameof(DisplayUsername));
        }
    }

    private string _newCustomUsername = string.Empty;
    /// <summary>
    /// Holds the text being edited. Every change re-raises CanSaveUsername, so the save state
    /// updates as the user types.
    /// </summary>
    public string NewCustomUsername
    {
        get => _newCustomUsername;
        set
        {
            this.RaiseAndSetIfChanged(ref _newCustomUsername, value);
            this.RaisePropertyChanged(nameof(CanSaveUsername));
        }
    }

    /// <summary>
    /// Falls back to UserEmail whenever CustomUsername is null or empty, so a user who never set a
    /// custom name is shown by email.
    /// </summary>
    public string DisplayUsername =>
        string.IsNullOrEmpty(CustomUsername) ? UserEmail : CustomUsername;

    private bool _canChangeUsername = true;
    /// <summary>
    /// Both derived flags, CanSaveUsername and ShowUsernameCooldown, read this value, so both are
    /// raised after it changes.
    /// </summary>
    public bool CanChangeUsername
    {
        get => _canChangeUsername;
        set
        {
            this.RaiseAndSetIfChanged(ref _canChangeUsername, value);
            this.RaisePropertyChanged(nameof(CanSaveUsername));
            this.RaisePropertyChanged(nameof(ShowUsernameCooldown));
        }
    }

    /// <summary>
    /// Requires the cooldown to be inactive, no save in progress, and trimmed text of 3 to 30
    /// characters inclusive. For example, "  ab  " trims to "ab" with length 2 and fails, "abc"
    /// passes, and a 31-character name fails. Whitespace-only text fails the IsNullOrWhiteSpace
    /// check before Trim is reached.
    /// </summary>
    public bool CanSaveUsername =>
        CanChangeUsername &&
        !IsSavingUsername &&
        !string.IsNullOrWhiteSpace(NewCustomUsername) &&
        NewCustomUsername.Trim().Length >= 3 &&
        NewCustomUsername.Trim().Length <= 30;

    private bool _isSavingUsername = false;
    /// <summary>
    /// Re-raising CanSaveUsername here makes saving read as unavailable while a request is in
    /// flight.
    /// </summary>
    public bool IsSavingUsername
    {
        get => _isSavingUsername;
        set
        {
            this.RaiseAndSetIfChanged(ref _isSavingUsername, value);
            this.RaisePropertyChanged(nameof(CanSaveUsername));
        }
    }

    /// <summary>
    /// Together with CanChangeUsername, this decides ShowUsernameCooldown, so the setter raises it.
    /// </summary>
    private int _daysUntilUsernameChange = 0;
    public int DaysUntilUsernameChange
    {
        get => _daysUntilUsernameChange;
        set
        {
            this.RaiseAndSetIfChanged(ref _daysUntilUsernameChange, value);
            this.RaisePropertyChanged(nameof(ShowUsernameCooldown));
        }
    }

    private bool _showUsernameSuccess = false;
    public bool ShowUsernameSuccess
    {
        get => _showUsernameSuccess;
        set => this.RaiseAndSetIfChanged(ref _showUsernameSuccess, value);
    }

    private bool _showUsernameError = false;
    public bool ShowUsernameError
    {
        get => _showUsernameError;
        set => this.RaiseAndSetIfChanged(ref _showUsernameError, value);
    }

    private string _usernameSuccessText = "Username updated successfully!";
    public string UsernameSuccessText
    {
        get => _usernameSuccessText;
        set => this.RaiseAndSetIfChanged(ref _usernameSuccessText, value);
    }

    private string _usernameErrorText = string.Empty;
    public string UsernameErrorText
    {
        get => _usernameErrorText;
        set => this.RaiseAndSetIfChanged(ref _usernameErrorText, value);
    }

    private bool _isEditingUsername = false;
    public bool IsEditingUsername
    {
        get => _isEditingUsername;
        set => this.RaiseAndSetIfChanged(ref _isEditingUsername, value);
    }

    /// <summary>
    /// True only while changes are blocked and days remain. CanChangeUsername false with 12 days
    /// gives true, while CanChangeUsername false with 0 days gives false.
    /// </summary>
    public bool ShowUsernameCooldown =>
        !CanChangeUsername && DaysUntilUsernameChange > 0;

    // Username editor localized texts
    private string _customUsernameTitleText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Account_CustomUsernameTitle);
    public string CustomUsernameTitleText
    {
        get => _customUsernameTitleText;
        set => this.RaiseAndSetIfChanged(ref _customUsernameTitleText, value);
    }

    private string _customUsernameDescriptionText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Account_CustomUsernameDescription);
    public string CustomUsernameDescriptionText
    {
        get => _customUsernameDescriptionText;
        set => this.RaiseAndSetIfChanged(ref _customUsernameDescriptionText, value);
    }

    private string _usernameWatermarkText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Account_UsernameWatermark);
    public string UsernameWatermarkText
    {
        get => _usernameWatermarkText;
        set => this.RaiseAndSetIfChanged(ref _usernameWatermarkText, value);
    }

    private string _saveUsernameButtonText = "Save";
    public string SaveUsernameButtonText
    {
        get => _saveUsernameButtonText;
        set => this.RaiseAndSetIfChanged(ref _saveUsernameButtonText, value);
    }

    /// <summary>
    /// Starts as the localized text with no day count. LoadAccountInfo, LoadProfileFromBackendAsync
    /// and a successful save replace it with the version formatted with DaysUntilUsernameChange.
    /// </summary>
    private string _usernameCooldownText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Account_UsernameCooldown);
    public string UsernameCooldownText
    {
        get => _usernameCooldownText;
        set => this.RaiseAndSetIfChanged(ref _usernameCooldownText, value);
    }

    private string _editUsernameTooltipText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Account_EditUsernameTooltip);
    public string EditUsernameTooltipText
    {
        get => _editUsernameTooltipText;
        set => this.RaiseAndSetIfChanged(ref _editUsernameTooltipText, value);
    }

    private string _saveUsernameTooltipText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Account_SaveUsernameTooltip);
    public string SaveUsernameTooltipText
    {
        get => _saveUsernameTooltipText;
        set => this.RaiseAndSetIfChanged(ref _saveUsernameTooltipText, value);
    }

    private string _cancelEditTooltipText = "Cancel";
    public string CancelEditTooltipText
    {
        get => _cancelEditTooltipText;
        set => this.RaiseAndSetIfChanged(ref _cancelEditTooltipText, value);
    }

    // Commands
    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> CloseCommand { get; }
    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> ApplySpeedLimitCommand { get; }
    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> OpenTermsOfServiceCommand { get; }
    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> OpenPrivacyPolicyCommand { get; }
    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> OpenGameLauncherCommand { get; }
    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> OpenGameLauncherCloudCommand { get; }
    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> SignOutCommand { get; }
    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> SaveUsernameCommand { get; }
    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> StartEditUsernameCommand { get; }
    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> CancelEditUsernameCommand { get; }

    /// <summary>
    /// The commands are created before LoadAccountInfo runs. None is given a can-execute
    /// observable, so SaveUsernameCommand stays executable and relies on the CanSaveUsername guard
    /// at the start of OnSaveUsernameAsync.
    /// </summary>
    public LauncherSettingsWindowViewModel()
    {
        CloseCommand = ReactiveCommand.Create(OnClose);
        ApplySpeedLimitCommand = ReactiveCommand.Create(OnApplySpeedLimit);
        OpenTermsOfServiceCommand = ReactiveCommand.Create(OnOpenTermsOfService);
        OpenPrivacyPolicyCommand = ReactiveCommand.Create(OnOpenPrivacyPolicy);
        OpenGameLauncherCommand = ReactiveCommand.Create(OnOpenGameLauncher);
        OpenGameLauncherCloudCommand = ReactiveCommand.Create(OnOpenGameLauncherCloud);
        SignOutCommand = ReactiveCommand.Create(OnSignOut);
        // CreateFromTask lets the command await the network calls. The method catches its own
        // exceptions, so failures end up in UsernameErrorText rather than being thrown out of the
        // command.
        SaveUsernameCommand = ReactiveCommand.CreateFromTask(OnSaveUsernameAsync);
        StartEditUsernameCommand = ReactiveCommand.Create(OnStartEditUsername);
        CancelEditUsernameCommand = ReactiveCommand.Create(OnCancelEditUsername);

        // Load account information
        LoadAccountInfo();
    }

    private void OnClose()
    {
    }

    private void OnApplySpeedLimit()
    {
    }

    private void OnOpenTermsOfService()
    {
    }

    private void OnOpenPrivacyPolicy()
    {
    }

    private void OnOpenGameLauncher()
    {
    }

    private void OnOpenGameLauncherCloud()
    {
    }

    private async void OnSignOut()
    {
    }

    /// <summary>
    /// Runs the whole change in order: guard, analytics, local validation, availability check, then
    /// the update call. On success the cooldown is set locally and the editor closes. Every failure
    /// path sets UsernameErrorText and ShowUsernameError and leaves the editor open.
    /// </summary>
    private async Task OnSaveUsernameAsync()
    {
        // Stands in for a can-execute rule on the command: a call made while saving, or with a
        // name outside the rule, does nothing, not even analytics.
        if (!CanSaveUsername) return;

        // Tracked before the service lookup and validation, so every attempt that passes the guard
        // is counted, including ones that fail later.
        AnalyticsService.TrackUiClick(
            "action-launcher",
            "save-username",
            "Save Username");

        // Setting IsSavingUsername first makes CanSaveUsername false for the whole call. The
        // finally block resets it on every path, including the early returns below.
        IsSavingUsername = true;
        ShowUsernameSuccess = false;
        ShowUsernameError = false;

        try
        {
            var userProfileService = App.ServiceProvider?.GetService<UserProfileService>();
            // Without a registered UserProfileService nothing is sent, and the user sees the
            // service-unavailable message.
            if (userProfileService == null)
            {
                UsernameErrorText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Account_UsernameAuthServiceUnavailable);
                ShowUsernameError = true;
                return;
            }

            // The checks below repeat the CanSaveUsername rule on the same trimmed value and give
            // a specific localized message for each way a name can fail. For example, a
            // two-character name yields the minimum-length text.
            var newUsername = NewCustomUsername.Trim();

            // Validate
            if (string.IsNullOrWhiteSpace(newUsername))
            {
                UsernameErrorText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Account_UsernameCannotBeEmpty);
                ShowUsernameError = true;
                return;
            }

            if (newUsername.Length < 3)
            {
                UsernameErrorText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Account_UsernameMinLength);
                ShowUsernameError = true;
                return;
            }

            if (newUsername.Length > 30)
            {
                UsernameErrorText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Account_UsernameMaxLength);
                ShowUsernameError = true;
                return;
            }

            // The availability check refuses a taken or invalid name before the change is sent.
            if (await userProfileService.CheckUsernameAvailabilityAsync(newUsername) is { IsAvailable: false } availability)
            {
                // Reached only when the check returned a non-null result with IsAvailable false; a
                // null result skips this block and the update is still attempted. The server's
                // message goes through GetFriendlyErrorMessage, the same as an update failure.
                UsernameErrorText = GetFriendlyErrorMessage(availability.Message);
                ShowUsernameError = true;
                return;
            }

            // Call API to update username
            var result = await userProfileService.UpdateUsernameAsync(newUsername);

            // IsSuccess picks between the success state and the mapped error. On success, the name
            // returned in result.CustomUsername becomes the shown name, not the text the user
            // typed.
            if (result.IsSuccess)
            {
                CustomUsername = result.CustomUsername;
                // The cooldown is set locally to 30 days instead of re-fetching the profile; a
                // later LoadProfileFromBackendAsync replaces it with the server's numbers.
                CanChangeUsername = false;
                DaysUntilUsernameChange = 30;

                // Formatted with the 30 just set, so the cooldown message shows that count.
                UsernameCooldownText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Account_UsernameCooldown, DaysUntilUsernameChange);
                UsernameSuccessText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Account_UsernameUpdateSuccess);
                ShowUsernameSuccess = true;
                // Clearing the input also makes CanSaveUsername false, so the same name cannot be
                // submitted again straight away.
                NewCustomUsername = string.Empty;
                IsEditingUsername = false;

                // Update display name for top banner
                UserDisplayName = CustomUsername ?? UserEmail;
                // Raised after UserDisplayName and the cooldown fields hold their final values, so
                // bindings read a consistent state.
                this.RaisePropertyChanged(nameof(DisplayUsername));
                this.RaisePropertyChanged(nameof(ShowUsernameCooldown));
            }
            else
            {
                // A failed update maps the server's error text; a null or empty message becomes
                // the generic update-failed text.
                UsernameErrorText = GetFriendlyErrorMessage(result.ErrorMessage);
                ShowUsernameError = true;
            }
        }
        catch (HttpRequestException httpEx)
        {
            // An HTTP-level failure of the request gets the connection message and is logged with
            // its message text only.
            UsernameErrorText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Account_UsernameConnectionError);
            ShowUsernameError = true;
            App.LogErrorToFile($"[LauncherSettingsWindowViewModel] HTTP error updating username: {httpEx.Message}");
        }
        catch (TaskCanceledException)
        {
            // HttpClient reports timeouts as TaskCanceledException, so this case gets the timeout
            // message. Unlike the other two catches, it writes nothing to the log.
            UsernameErrorText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Account_UsernameTimeout);
            ShowUsernameError = true;
        }
        catch (Exception ex)
        {
            // Catches any other exception so the async command does not fault; the user sees a
            // generic message and the exception text goes to the log.
            UsernameErrorText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Account_UsernameUnexpectedError);
            ShowUsernameError = true;
            App.LogErrorToFile($"[LauncherSettingsWindowViewModel] Error updating username: {ex.Message}");
        }
        finally
        {
            // Runs after every path, including the early validation returns, so the saving flag is
            // always cleared.
            IsSavingUsername = false;
        }
    }

    /// <summary>
    /// Maps free-text server errors to localized messages by keyword, checking in order so the
    /// first hit wins. "Username is invalid: too long" matches "invalid" before "long" and yields
    /// the invalid-characters text, and "Profile name too long" yields invalid-length, not
    /// profile-not-found. Null or whitespace gives the generic failure text, and unmatched text is
    /// returned unchanged.
    /// </summary>
    private string GetFriendlyErrorMessage(string? errorMessage)
    {
        if (string.IsNullOrWhiteSpace(errorMessage))
        {
            return DesktopLocalization.Get(DesktopLocalizationID.Desktop_Account_UsernameUpdateFailed);
        }

        // Lower-casing with the invariant culture makes the keyword checks case-insensitive, so
        // "ALREADY TAKEN" matches "already".
        var lowerError = errorMessage.ToLowerInvariant();

        if (lowerError.Contains("already") || lowerError.Contains("taken") || lowerError.Contains("exists"))
            return DesktopLocalization.Get(DesktopLocalizationID.Desktop_Account_UsernameTaken);

        // These are plain substring tests, so any message containing "wait", such as "please
        // wait", maps to the cooldown text.
        if (lowerError.Contains("30 days") || lowerError.Contains("cooldown") || lowerError.Contains("wait"))
            return DesktopLocalization.Get(DesktopLocalizationID.Desktop_Account_UsernameCooldownRestriction);

        if (lowerError.Contains("invalid") || lowerError.Contains("characters"))
            return DesktopLocalization.Get(DesktopLocalizationID.Desktop_Account_UsernameInvalidCharacters);

        // "short" and "long" are also substrings, so a message like "too short" lands here only if
        // no earlier keyword matched.
        if (lowerError.Contains("length") || lowerError.Contains("short") || lowerError.Contains("long"))
            return DesktopLocalization.Get(DesktopLocalizationID.Desktop_Account_UsernameInvalidLength);

        if (lowerError.Contains("unauthorized") || lowerError.Contains("authentication"))
            return DesktopLocalization.Get(DesktopLocalizationID.Desktop_Account_UsernameSessionExpired);

        if (lowerError.Contains("not found") || lowerError.Contains("profile"))
            return DesktopLocalization.Get(DesktopLocalizationID.Desktop_Account_UsernameProfileNotFound);

        // Returned exactly as the server sent it, untranslated, when no keyword matched.
        return errorMessage;
    }

    /// <summary>
    /// Prefills the editor with the current custom name, or an empty box when there is none, and
    /// hides any earlier success or error banner. If changes are allowed, an existing name of 3 to
    /// 30 characters makes CanSaveUsername true at once.
    /// </summary>
    private void OnStartEditUsername()
    {
        IsEditingUsername = true;
        NewCustomUsername = CustomUsername ?? string.Empty;
        ShowUsernameSuccess = false;
        ShowUsernameError = false;
    }

    /// <summary>
    /// Discards the typed text. CustomUsername itself is untouched, so the shown name stays as it
    /// was.
    /// </summary>
    private void OnCancelEditUsername()
    {
        IsEditingUsername = false;
        NewCustomUsername = string.Empty;
        ShowUsernameSuccess = false;
        ShowUsernameError = false;
    }

    /// <summary>
    /// Public so callers can refresh the account view; the constructor calls it once. It first
    /// resets to the guest state, so a missing session service leaves the instance looking signed
    /// out. It then reads the session, the global sync flag and the current user, and finally
    /// starts the backend profile fetch.
    /// </summary>
    public void LoadAccountInfo()
    {
        var sessionService = App.ServiceProvider?.GetService<IUserSessionService>();
        IsGuest = true;
        IsAuthenticated = false;

        // Without a session service, both account-related tabs are hidden and neither the sync
        // flag nor the backend profile is loaded.
        if (sessionService == null)
        {
            IsAccountTabVisible = false;
            IsCloudSavesTabVisible = false;
            return;
        }

        IsGuest = sessionService.IsGuest;
        // Example: a session that is authenticated but flagged as guest gives IsGuest true and
        // IsAuthenticated false.
        IsAuthenticated = sessionService.IsAuthenticated && !sessionService.IsGuest;

        // Uses the raw IsAuthenticated, so an authenticated guest session still shows the account
        // tab while the cloud-saves tab below stays hidden.
        IsAccountTabVisible = LauncherManifestFunctions.IsLoginSystemEnabled &&
                               sessionService.IsAuthenticated;

        // Cloud Saves tab — shown for authenticated (non-guest) users only
        IsCloudSavesTabVisible = IsAccountTabVisible && !sessionService.IsGuest;

        // Load Global Sync setting
        var syncService = App.ServiceProvider?.GetService(typeof(ICloudSaveSyncService))
                          as ICloudSaveSyncService;
        if (syncService != null)
        {
            // The flag is set only around this assignment, so loading shows the stored value
            // without writing it back through the setter.
            _suppressCloudSavesToggleWrite = true;
            // Negated because the service reports whether sync is disabled, while the toggle shows
            // whether it is enabled.
            CloudSavesGlobalSyncEnabled = !syncService.IsSyncDisabledGlobally();
            _suppressCloudSavesToggleWrite = false;
        }

        // With no current user, the account fields keep their earlier values, but the backend
        // profile fetch below still runs.
        if (sessionService.CurrentUser != null)
        {
            var user = sessionService.CurrentUser;
            UserEmail = user.Email;
            // An empty or null display name falls back to the email.
            UserDisplayName = !string.IsNullOrEmpty(user.DisplayName) ? user.DisplayName : user.Email;
            UserAvatarUrl = user.AvatarUrl;
            CustomUsername = user.CustomUsername;
            CanChangeUsername = user.CanChangeUsername;

            // Load username cooldown info
            DaysUntilUsernameChange = user.DaysUntilUsernameChange;
            // Prefills the editor text from the session value; LoadProfileFromBackendAsync may
            // replace it later.
            NewCustomUsername = user.CustomUsername ?? string.Empty;
            if (!CanChangeUsername && DaysUntilUsernameChange > 0)
            {
                UsernameCooldownText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Account_UsernameCooldown, DaysUntilUsernameChange);
            }

            // Build provider list: prefer the explicit list, but always merge in the primary `Provider` so
            // the primary shows even if the backend omitted it from `Providers`.
            var providers = new List<string>();
            // Example: Provider "Google" with Providers ["google", "", "discord"] first gives
            // ["Google", "google", "discord"]. The case-insensitive Distinct then keeps the first
            // spelling, giving ["Google", "discord"], and AuthProvider becomes "Google".
            if (!string.IsNullOrWhiteSpace(user.Provider))
                providers.Add(user.Provider);
            if (user.Providers != null)
                providers.AddRange(user.Providers.Where(p => !string.IsNullOrWhiteSpace(p)));
            // A user with no provider data at all is shown as an email login.
            if (providers.Count == 0)
                providers.Add("email");

            _authProviders = providers.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            AuthProvider = _authProviders.FirstOrDefault() ?? "email";
            // The field was replaced rather than changed in place, so the two list properties are
            // raised by hand.
            this.RaisePropertyChanged(nameof(AuthProviders));
            this.RaisePropertyChanged(nameof(AuthProviderDisplayNames));

            IsEmailConfirmed = user.EmailConfirmed;
            // "D" is the long date pattern of the current culture, so the text follows the user's
            // locale and drops the time of day.
            AccountCreatedAt = user.CreatedAt.ToString("D", System.Globalization.CultureInfo.CurrentCulture);
        }

        // Try to load profile from backend for more accurate account details
        LoadProfileFromBackendAsync();
    }

    /// <summary>
    /// Started by LoadAccountInfo without being awaited, so it finishes after LoadAccountInfo
    /// returns and overwrites the username fields set from the session. Any exception, including a
    /// failed request, is only logged, and the session values stay in place.
    /// </summary>
    private async Task LoadProfileFromBackendAsync()
    {
        try
        {
            var userProfileService = App.ServiceProvider?.GetService<UserProfileService>();
            if (userProfileService == null) return;

            // A null profile leaves everything from the session unchanged.
            var userProfile = await userProfileService.GetProfileAsync();
            if (userProfile != null)
            {
                // Update username info from backend
                CustomUsername = userProfile.CustomUsername;
                // These three fields replace the session's username state unconditionally,
                // including a null CustomUsername.
                CanChangeUsername = userProfile.CanChangeUsername;
                DaysUntilUsernameChange = userProfile.DaysUntilUsernameChange;

                // An empty backend username does not clear the prefilled editor text; only a
                // non-empty one replaces it.
                if (!string.IsNullOrEmpty(userProfile.CustomUsername))
                {
                    NewCustomUsername = userProfile.CustomUsername;
                }

                if (!CanChangeUsername && DaysUntilUsernameChange > 0)
                {
                    UsernameCooldownText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Account_UsernameCooldown, DaysUntilUsernameChange);
                }

                // Update display properties
                this.RaisePropertyChanged(nameof(DisplayUsername));
                this.RaisePropertyChanged(nameof(CanSaveUsername));
            }
        }
        catch (Exception ex)
        {
            App.LogErrorToFile($"[LauncherSettingsWindowViewModel] Error loading profile: {ex.Message}");
        }
    }

    /// <summary>
    /// Matches case-insensitively after ToLowerInvariant, so "GitHub", "github" and "GITHUB" all
    /// give "GitHub", and "twitter" and "x" share one label. An unlisted value such as "custom"
    /// comes back unchanged, and null gives "Unknown".
    /// </summary>
    private static string GetAuthProviderDisplayName(string provider)
    {
        return provider?.ToLowerInvariant() switch
        {
            "email" => "Email",
            "google" => "Google",
            "discord" => "Discord",
            "facebook" => "Facebook",
            "apple" => "Apple",
            "twitch" => "Twitch",
            "patreon" => "Patreon",
            "github" => "GitHub",
            "twitter" or "x" => "X (Twitter)",
            "microsoft" => "Microsoft",
            "linkedin" => "LinkedIn",
            "steam" => "Steam",
            "epic" => "Epic Games",
            "playstation" => "PlayStation",
            "xbox" => "Xbox",
            "nintendo" => "Nintendo",
            "spotify" => "Spotify",
            "reddit" => "Reddit",
            "slack" => "Slack",
            "gitlab" => "GitLab",
            "bitbucket" => "Bitbucket",
            _ => provider ?? "Unknown"
        };
    }

    /// <summary>
    /// Takes every label positionally, so callers must keep the argument order. The parameters
    /// after visitGameLauncherCloud have English defaults, so callers may omit them. The cloud-save
    /// texts are re-read from DesktopLocalization instead of passed in. Labels such as
    /// EmailLabelText, DisplayNameLabelText and the username editor texts are not changed here.
    /// </summary>
    public void UpdateLocalization(
        string settingsTitle,
        string subtitle,
        string launcherTab,
        string downloadsTab,
        string aboutTab,
        string launcherSettingsTitle,
        string uiLanguage,
        string onAppLaunch,
        string downloadSettingsTitle,
        string aboutSettingsTitle,
        string getGameLauncher,
        string termsOfService,
        string privacyPolicy,
        string keepOpen,
        string minimize,
        string hide,
        string close,
        string windowSize,
        string launcherDataFolder,
        string launcherDataFolderDescription,
        string openDataFolder,
        string downloadSpeedLimit,
        string downloadSpeedLimitDescription,
        string enableSpeedLimit,
        string mbps,
        string apply,
        string launcherInformation,
        string buildIdLabel,
        string buildTimestampLabel,
        string commitIdLabel,
        string commitTimestampLabel,
        string createdWith,
        string gameLauncherCloud,
        string fastestWay,
        string visitGameLauncherCloud,
        // New account-related parameters with defaults for backward compatibility
        string accountTab = "Account",
        string accountSettingsTitle = "Account Information",
        string loginMethod = "Login Method:",
        string emailStatus = "Email Status:",
        string verified = "Verified",
        string notVerified = "Not Verified",
        string accountCreated = "Account Created:",
        string guestMode = "Guest Mode",
        string guestModeDescription = "You are currently browsing as a guest. Sign in to sync your progress and access all features.",
        string logout = "Logout",
        string connectionDiagnostics = "Connection Diagnostics",
        string connectionDiagnosticsDescription = "Run network diagnostics to troubleshoot connectivity issues",
        string runDiagnostics = "Run Diagnostics")
    {
        // Plain assignments; each one raises PropertyChanged only when the new text differs, so
        // reapplying the same language notifies nothing.
        SettingsTitleText = settingsTitle;
        SettingsSubtitleText = subtitle;
        LauncherTabText = launcherTab;
        DownloadsTabText = downloadsTab;
        AboutTabText = aboutTab;
        LauncherSettingsTitleText = launcherSettingsTitle;
        UILanguageText = uiLanguage;
        OnAppLaunchText = onAppLaunch;
        DownloadSettingsTitleText = downloadSettingsTitle;
        AboutSettingsTitleText = aboutSettingsTitle;
        GetGameLauncherText = getGameLauncher;
        TermsOfServiceText = termsOfService;
        PrivacyPolicyText = privacyPolicy;
        KeepOpenText = keepOpen;
        MinimizeText = minimize;
        HideText = hide;
        CloseText = close;
        WindowSizeText = windowSize;
        LauncherDataFolderText = launcherDataFolder;
        LauncherDataFolderDescriptionText = launcherDataFolderDescription;
        OpenDataFolderText = openDataFolder;
        DownloadSpeedLimitText = downloadSpeedLimit;
        DownloadSpeedLimitDescriptionText = downloadSpeedLimitDescription;
        EnableSpeedLimitText = enableSpeedLimit;
        MBpsText = mbps;
        ApplyText = apply;
        LauncherInformationText = launcherInformation;
        BuildIdLabelText = buildIdLabel;
        BuildTimestampLabelText = buildTimestampLabel;
        CommitIdLabelText = commitIdLabel;
        CommitTimestampLabelText = commitTimestampLabel;
        CreatedWithText = createdWith;
        GameLauncherCloudText = gameLauncherCloud;
        FastestWayText = fastestWay;
        VisitGameLauncherCloudText = visitGameLauncherCloud;

        // Update account localized texts
        AccountTabText = accountTab;
        AccountSettingsTitleText = accountSettingsTitle;
        // Re-read on every call, so they take whatever language DesktopLocalization currently
        // serves. The settings title reuses the tab text because both come from the same key.
        CloudSavesTabText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_CloudSaves_Title);
        CloudSavesSettingsTitleText = CloudSavesTabText;
        CloudSavesGlobalToggleText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_CloudSaves_GlobalToggle);
        CloudSavesGlobalToggleDescriptionText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_CloudSaves_GlobalToggleDescription);
        CloudSavesPerAppHintText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_CloudSaves_PerAppHint);
        AuthProviderLabelText = loginMethod;
        EmailStatusLabelText = emailStatus;
        EmailConfirmedText = verified;
        EmailNotConfirmedText = notVerified;
        AccountCreatedLabelText = accountCreated;
        GuestModeText = guestMode;
        GuestModeDescriptionText = guestModeDescription;
        SignOutButtonText = logout;
        ConnectionDiagnosticsText = connectionDiagnostics;
        ConnectionDiagnosticsDescriptionText = connectionDiagnosticsDescription;
        RunDiagnosticsText = runDiagnostics;
    }

    /// <summary>
    /// Keys are (width, height) pairs. Each known size is updated only if its key is present:
    /// missing keys keep the previous value, and keys for other sizes are ignored. For example,
    /// {(1920, 1080): false, (1000, 500): true} hides only the 1920x1080 entry.
    /// </summary>
    public void UpdateResolutionVisibility(Dictionary<(int, int), bool> visibility)
    {
        // Update each resolution visibility property
        if (visibility.TryGetValue((640, 360), out var res640x360))
            Resolution640x360Visible = res640x360;

        if (visibility.TryGetValue((800, 450), out var res800x450))
            Resolution800x450Visible = res800x450;

        if (visibility.TryGetValue((960, 540), out var res960x540))
            Resolution960x540Visible = res960x540;

        if (visibility.TryGetValue((1024, 576), out var res1024x576))
            Resolution1024x576Visible = res1024x576;
        
        if (visibility.TryGetValue((1280, 720), out var res1280x720))
            Resolution1280x720Visible = res1280x720;
        
        if (visibility.TryGetValue((1440, 810), out var res1440x810))
            Resolution1440x810Visible = res1440x810;
        
        if (visibility.TryGetValue((1600, 900), out var res1600x900))
            Resolution1600x900Visible = res1600x900;
        
        if (visibility.TryGetValue((1920, 1080), out var res1920x1080))
            Resolution1920x1080Visible = res1920x1080;

        if (visibility.TryGetValue((2240, 1260), out var res2240x1260))
            Resolution2240x1260Visible = res2240x1260;

        if (visibility.TryGetValue((2560, 1440), out var res2560x1440))
            Resolution2560x1440Visible = res2560x1440;

        if (visibility.TryGetValue((3200, 1800), out var res3200x1800))
            Resolution3200x1800Visible = res3200x1800;

        if (visibility.TryGetValue((3840, 2160), out var res3840x2160))
            Resolution3840x2160Visible = res3840x2160;

        if (visibility.TryGetValue((5120, 2880), out var res5120x2880))
            Resolution5120x2880Visible = res5120x2880;

        // Like the checks above, this compares the exact tuple, so (4320, 7680), with width and
        // height swapped, would not match.
        if (visibility.TryGetValue((7680, 4320), out var res7680x4320))
            Resolution7680x4320Visible = res7680x4320;
    }
    
}
