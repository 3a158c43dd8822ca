/*
 * Builds and drives the launcher's settings window: it refreshes localized text and legal-document
 * state, filters the window-size list to the current screen, applies the download speed limit,
 * switches UI language, opens legal and product links, and handles sign-out. Most handlers either
 * write to SettingsManager.Settings and call SaveSettings, or push values into the view model.
 * RefreshLocalization is the common re-sync point, and HandleLanguageChanged calls it after
 * ChangeUILanguage so the new language is already active. The language index order, shared by
 * GetSelectedLanguageIndex and HandleLanguageChanged, must match the order of items in the
 * language selector.
 */
using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using GameLauncher.Localization;
using GameLauncher.Models;
using GameLauncher.Models.Patcher.Manifest;
using GameLauncher.Services.Analytics;
using GameLauncher.Services.Auth;
using GameLauncher.ViewModels;
using GameLauncher.Views.Auth;

namespace GameLauncher.Views;

public partial class LauncherSettingsWindow : Window, ILocalizable
{
/// <summary>
/// Re-reads every localized string and the manifest's terms and privacy settings, then pushes them
/// into the view model and the markdown viewers. Any exception is logged and swallowed, so a
/// partial refresh can leave some text in the old language.
/// </summary>
public void RefreshLocalization()
{
try
{
FlowDirection = DesktopLocalization.CurrentFlowDirection;

// The arguments are positional, so their order must match the parameter order of
// UpdateLocalization exactly. Desktop_Common_About is passed twice, once for the tab label and
// once for the section title.
_viewModel.UpdateLocalization(
DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_Settings),
DesktopLocalization.Get(DesktopLocalizationID.Desktop_Settings_Subtitle),
DesktopLocalization.Get(DesktopLocalizationID.Desktop_Settings_MainOptions_Launcher),
DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_Downloads),
DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_About),
DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_LauncherSettings),
DesktopLocalization.Get(DesktopLocalizationID.Desktop_Settings_UILanguage),
DesktopLocalization.Get(DesktopLocalizationID.Desktop_Settings_OnAppLaunch),
DesktopLocalization.Get(DesktopLocalizationID.Desktop_Settings_DownloadsSettingsTitle),
DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_About),
DesktopLocalization.Get(DesktopLocalizationID.Desktop_Settings_GetGameLauncher),
DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_TermsOfService),
DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_PrivacyPolicy),
DesktopLocalization.Get(DesktopLocalizationID.Desktop_Settings_OnAppLaunchDropdown_Open),
DesktopLocalization.Get(DesktopLocalizationID.Desktop_Settings_OnAppLaunchDropdown_Minimize),
DesktopLocalization.Get(DesktopLocalizationID.Desktop_Settings_OnAppLaunchDropdown_Hide),
DesktopLocalization.Get(DesktopLocalizationID.Desktop_Settings_OnAppLaunchDropdown_Close),
DesktopLocalization.Get(DesktopLocalizationID.Desktop_Settings_WindowSize),
DesktopLocalization.Get(DesktopLocalizationID.Desktop_Settings_LauncherDataFolder),
DesktopLocalization.Get(DesktopLocalizationID.Desktop_Settings_LauncherDataFolderDescription),
DesktopLocalization.Get(DesktopLocalizationID.Desktop_Settings_OpenDataFolder),
DesktopLocalization.Get(DesktopLocalizationID.Desktop_Settings_DownloadSpeedLimit),
DesktopLocalization.Get(DesktopLocalizationID.Desktop_Settings_DownloadSpeedLimitDescription),
DesktopLocalization.Get(DesktopLocalizationID.Desktop_Settings_EnableSpeedLimit),
DesktopLocalization.Get(DesktopLocalizationID.Desktop_Settings_MBps),
DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_Apply),
DesktopLocalization.Get(DesktopLocalizationID.Desktop_Settings_LauncherInformation),
DesktopLocalization.Get(DesktopLocalizationID.Desktop_Settings_BuildId),
DesktopLocalization.Get(DesktopLocalizationID.Desktop_Settings_BuildTimestamp),
DesktopLocalization.Get(DesktopLocalizationID.Desktop_Settings_CommitId),
DesktopLocalization.Get(DesktopLocalizationID.Desktop_Settings_CommitTimestamp),
DesktopLocalization.Get(DesktopLocalizationID.Desktop_Settings_CreatedWith),
DesktopLocalization.Get(DesktopLocalizationID.Desktop_Settings_GameLauncherCloud),
DesktopLocalization.Get(DesktopLocalizationID.Desktop_Settings_FastestWay),
DesktopLocalization.Get(DesktopLocalizationID.Desktop_Settings_VisitGameLauncherCloud),
DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_Account),
DesktopLocalization.Get(DesktopLocalizationID.Desktop_Settings_AccountSettingsTitle),
DesktopLocalization.Get(DesktopLocalizationID.Desktop_Settings_LoginMethod),
DesktopLocalization.Get(DesktopLocalizationID.Desktop_Settings_EmailStatus),
DesktopLocalization.Get(DesktopLocalizationID.Desktop_Settings_Verified),
DesktopLocalization.Get(DesktopLocalizationID.Desktop_Settings_NotVerified),
DesktopLocalization.Get(DesktopLocalizationID.Desktop_Settings_AccountCreated),
DesktopLocalization.Get(DesktopLocalizationID.Desktop_Settings_GuestMode),
DesktopLocalization.Get(DesktopLocalizationID.Desktop_Settings_GuestModeDescription),
DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_Logout),
DesktopLocalization.Get(DesktopLocalizationID.Desktop_Settings_ConnectionDiagnostics),
DesktopLocalization.Get(DesktopLocalizationID.Desktop_Settings_ConnectionDiagnosticsDescription),
DesktopLocalization.Get(DesktopLocalizationID.Desktop_Settings_RunDiagnostics)
);

_viewModel.IsTermsOfServiceVisible = LauncherManifestFunctions.IsTermsOfServiceEnabled;
_viewModel.IsPrivacyPolicyVisible = LauncherManifestFunctions.IsPrivacyPolicyEnabled;
// The flags are inverted here: a document is external when it is not integrated, and the
// integrated ones are shown inside the window's own tabs.
_viewModel.IsTermsOfServiceExternal = !LauncherManifestFunctions.IsTermsOfServiceIntegrated;
_viewModel.IsPrivacyPolicyExternal = !LauncherManifestFunctions.IsPrivacyPolicyIntegrated;
_viewModel.PrivacyPolicyMarkdown = LauncherManifestFunctions.PrivacyPolicyContent;
_viewModel.TermsOfServiceMarkdown = LauncherManifestFunctions.TermsOfServiceContent;
_viewModel.PrivacyPolicyLastUpdatedText = FormatLastUpdated(
LauncherManifestFunctions.PrivacyPolicyUpdatedAt);
_viewModel.TermsOfServiceLastUpdatedText = FormatLastUpdated(
LauncherManifestFunctions.TermsOfServiceUpdatedAt);

// The viewers are null-checked because this can run before the named controls are assigned.
if (PrivacyPolicyMarkdownViewer != null)
{
PrivacyPolicyMarkdownViewer.MarkdownContent = _viewModel.PrivacyPolicyMarkdown;
}
if (TermsOfServiceMarkdownViewer != null)
{
TermsOfServiceMarkdownViewer.MarkdownContent = _viewModel.TermsOfServiceMarkdown;
}

if (ComboBox_OnAppLaunchAction != null)
{
// Setting the index to -1 and then back re-applies the current selection, so the selected action
// appears with its new text. Assigning the same index directly would not change the selection.
var index = ComboBox_OnAppLaunchAction.SelectedIndex;
ComboBox_OnAppLaunchAction.SelectedIndex = -1;
ComboBox_OnAppLaunchAction.SelectedIndex = index;
}

UpdateSettingsUpdateState();

GameLauncher.App.LogErrorToFile($"[LauncherSettingsWindow] RefreshLocalization completed - FlowDirection: {FlowDirection}");
}
catch (Exception ex)
{
GameLauncher.App.LogErrorToFile($"[LauncherSettingsWindow] Error in RefreshLocalization: {ex.Message}");
}
}

/// <summary>
/// Maps a language code to its position in the language selector, using the same order as
/// HandleLanguageChanged. Unknown codes fall back to index 0, which is en_US.
/// </summary>
private int GetSelectedLanguageIndex(string language)
{
return language switch
{
"en_US" => 0,
"es_MX" => 1,
"fr_FR" => 2,
"de_DE" => 3,
"it_IT" => 4,
"pt_BR" => 5,
"ru_RU" => 6,
"th_TH" => 7,
"zh_CN" => 8,
"he_IL" => 9,
"ja_JP" => 10,
"ko_KR" => 11,
_ => 0
};
}

/// <summary>
/// Rebuilds the window-size list so it holds only sizes usable on the primary screen, then selects
/// the saved size. If the saved size is missing, it selects the best size for the screen.
/// </summary>
public void AdjustResolutionOptions()
{
var currentScreen = Screens?.Primary;
// When no primary screen is available, a 1280x720 work area is assumed. These dimensions are used
// only for the wide-screen filter and the log message.
var screenWidth = currentScreen?.WorkingArea.Width ?? 1280;
var screenHeight = currentScreen?.WorkingArea.Height ?? 720;

var currentResolution = SettingsManager.Settings.CurrentResolution;

var corrected =
global::GameLauncher.Models.Window.WindowResolution.ValidateAndCorrectResolution(
currentResolution,
true);
// If the stored resolution was corrected, the corrected index is used for selection below, but it
// is not written back to settings here.
if (corrected != currentResolution)
{
GameLauncher.App.LogErrorToFile($"[LauncherSettingsWindow] Resolution auto-corrected from {currentResolution} to {corrected} for screen {screenWidth}x{screenHeight}");
currentResolution = corrected;
}

// Each entry is the pixel size, the prebuilt combo box item and the resolution index. The index
// must match the numbering used by WindowResolution and by SetComboBoxSelectionByResolutionIndex.
var allResolutions = new[]
{
((640, 360), ComboBox_WindowSize640x360, 0),
((800, 450), ComboBox_WindowSize800x450, 1),
((960, 540), ComboBox_WindowSize960x540, 2),
((1024, 576), ComboBox_WindowSize1024x576, 3),
((1280, 720), ComboBox_WindowSize1280x720, 4),
((1440, 810), ComboBox_WindowSize1440x810, 5),
((1600, 900), ComboBox_WindowSize1600x900, 6),
((1920, 1080), ComboBox_WindowSize1920x1080, 7),
((2240, 1260), ComboBox_WindowSize2240x1260, 8),
((2560, 1440), ComboBox_WindowSize2560x1440, 9),
((3200, 1800), ComboBox_WindowSize3200x1800, 10),
((3840, 2160), ComboBox_WindowSize3840x2160, 11),
((5120, 2880), ComboBox_WindowSize5120x2880, 12),
((7680, 4320), ComboBox_WindowSize7680x4320, 13),
};

ComboBox_WindowSize.Items.Clear();

var selectedIndex = -1;
var addedCount = 0;

foreach (var (resolution, comboBoxItem, resolutionIndex) in allResolutions)
{
var isValid =
global::GameLauncher.Models.Window.WindowResolution.IsResolutionValidForCurrentScreen(
resolutionIndex);

// On work areas at least 1600 wide, sizes below 1024x576 are dropped even when WindowResolution
// allows them. On a 1920-wide screen, for example, 640x360, 800x450 and 960x540 are hidden.
if (isValid && screenWidth >= 1600)
{
if (resolution.Item1 < 1024 || resolution.Item2 < 576)
{
isValid = false;
}
}

if (isValid)
{
ComboBox_WindowSize.Items.Add(comboBoxItem);

// selectedIndex is a position in the filtered list, not a resolution index. For example, if
// indices 3 to 7 survive and the saved index is 5, the item added third is selected, giving
// position 2.
if (resolutionIndex == currentResolution)
{
selectedIndex = addedCount;
}
addedCount++;
}
}

if (selectedIndex >= 0 && selectedIndex < ComboBox_WindowSize.Items.Count)
{
ComboBox_WindowSize.SelectedIndex = selectedIndex;
}
else if (ComboBox_WindowSize.Items.Count > 0)
{
// The saved size was filtered out or never matched, so the list selects the size WindowResolution
// rates best for this screen.
var best =
global::GameLauncher.Models.Window.WindowResolution
.GetBestResolutionForCurrentScreen();
SetComboBoxSelectionByResolutionIndex(best);
}
}

/// <summary>
/// Selects the list item for a resolution index by comparing item references, because the filtered
/// list's positions differ from the indices. An unknown index, or an item that was filtered out,
/// falls back to the first item. Nothing is selected if the list is empty.
/// </summary>
private void SetComboBoxSelectionByResolutionIndex(int resolutionIndex)
{
var resolutionToComboBoxMap = new System.Collections.Generic.Dictionary<int, ComboBoxItem>
{
{ 0, ComboBox_WindowSize640x360 },
{ 1, ComboBox_WindowSize800x450 },
{ 2, ComboBox_WindowSize960x540 },
{ 3, ComboBox_WindowSize1024x576 },
{ 4, ComboBox_WindowSize1280x720 },
{ 5, ComboBox_WindowSize1440x810 },
{ 6, ComboBox_WindowSize1600x900 },
{ 7, ComboBox_WindowSize1920x1080 },
{ 8, ComboBox_WindowSize2240x1260 },
{ 9, ComboBox_WindowSize2560x1440 },
{ 10, ComboBox_WindowSize3200x1800 },
{ 11, ComboBox_WindowSize3840x2160 },
{ 12, ComboBox_WindowSize5120x2880 },
{ 13, ComboBox_WindowSize7680x4320 }
};

if (resolutionToComboBoxMap.TryGetValue(resolutionIndex, out var comboBoxItem))
{
for (var i = 0; i < ComboBox_WindowSize.Items.Count; i++)
{
if (ComboBox_WindowSize.Items[i] == comboBoxItem)
{
ComboBox_WindowSize.SelectedIndex = i;
return;
}
}
}

if (ComboBox_WindowSize.Items.Count > 0)
{
ComboBox_WindowSize.SelectedIndex = 0;
}
}

/// <summary>
/// Centers the main window, not this settings window, within the primary screen's work area. With a
/// 1920-wide area and a 1280-wide window, for example, x becomes (1920 − 1280) / 2 = 320. It does
/// nothing unless the classic desktop lifetime's main window is a MainWindow.
/// </summary>
public void CenterScreen()
{
var desktop = Application.Current?.ApplicationLifetime
as IClassicDesktopStyleApplicationLifetime;
if (desktop?.MainWindow is not MainWindow mainWindow)
{
return;
}

var currentScreen = mainWindow.Screens?.Primary;
var screenWidth = currentScreen?.WorkingArea.Width ?? 1280;
var screenHeight = currentScreen?.WorkingArea.Height ?? 720;

mainWindow.Position = new PixelPoint(
(int)((screenWidth - mainWindow.Width) / 2),
(int)((screenHeight - mainWindow.Height) / 2));
}

private void HandleCloseCommand()
{
GameLauncher.App.LogErrorToFile("[LauncherSettingsWindow] Close button clicked");
Close();
}

/// <summary>
/// Applies the typed speed limit only while the limit is enabled; otherwise settings are left
/// untouched. The value is parsed with the invariant culture, so "2.5" is accepted but "2,5" is
/// not.
/// </summary>
private void HandleApplySpeedLimitCommand()
{
if (!_viewModel.EnableSpeedLimit)
{
GameLauncher.App.LogErrorToFile("[LauncherSettingsWindow] Speed limit is disabled, not applying");
return;
}

if (double.TryParse(_viewModel.DownloadSpeedLimit, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var speedLimit))
{
// The click is tracked before clamping, so analytics records the value as typed.
AnalyticsService.TrackUiClick("action-launcher", "apply-speed-limit", $"Download Speed Limit: {speedLimit} MB/s");
// Values below 0.1 MB/s, including zero and negatives, are raised to 0.1, and the text box is
// rewritten to match.
if (speedLimit < 0.1)
{
speedLimit = 0.1;
_viewModel.DownloadSpeedLimit = "0.1";
}

SettingsManager.Settings.MaxDownloadSpeedMBps = speedLimit;
SettingsManager.SaveSettings();

// Megabytes are treated as 1,000,000 bytes, so 2.5 MB/s becomes 2,500,000 bytes per second for the
// patcher.
global::GameLauncherCore.PatchParameters.MaxBandwidthBytesPerSecond = (long)(speedLimit * 1000000);

GameLauncher.App.LogErrorToFile($"[LauncherSettingsWindow] Download speed limit set to: {speedLimit} MB/s");
}
else
{
// Unparseable input stores 0 in both the saved setting and the patcher parameter rather than
// keeping the previous limit.
GameLauncher.App.LogErrorToFile("[LauncherSettingsWindow] Invalid speed limit value. Please enter a valid number.");
SettingsManager.Settings.MaxDownloadSpeedMBps = 0;
SettingsManager.SaveSettings();
global::GameLauncherCore.PatchParameters.MaxBandwidthBytesPerSecond = 0;
}
}

/// <summary>
/// Integrated terms are shown by selecting the in-window tab. Otherwise the manifest URL is opened,
/// and OpenURL receives the analytics labels for the click.
/// </summary>
private void HandleOpenTermsOfServiceCommand()
{
if (LauncherManifestFunctions.IsTermsOfServiceIntegrated)
{
GameLauncher.App.LogErrorToFile("[LauncherSettingsWindow] Opening Terms of Service (Integrated)");
AnalyticsService.TrackUiClick("link-misc", "settings-terms", "Terms of Service (Settings, Integrated)");
if (tabTermsOfService != null)
{
tabTermsOfService.IsSelected = true;
}
return;
}

var url = LauncherManifestFunctions.TermsOfServiceUrl;

GameLauncher.App.LogErrorToFile($"[LauncherSettingsWindow] Opening Terms of Service: {url}");
Models.Utility.OpenURL(url, "link-misc", "settings-terms", "Terms of Service (Settings)");
}

/// <summary>
/// Same flow as the terms handler: select the in-window tab if the policy is integrated, otherwise
/// open the manifest URL.
/// </summary>
private void HandleOpenPrivacyPolicyCommand()
{
if (LauncherManifestFunctions.IsPrivacyPolicyIntegrated)
{
GameLauncher.App.LogErrorToFile("[LauncherSettingsWindow] Opening Privacy Policy (Integrated)");
AnalyticsService.TrackUiClick("link-misc", "settings-privacy", "Privacy Policy (Settings, Integrated)");
if (tabPrivacyPolicy != null)
{
tabPrivacyPolicy.IsSelected = true;
}
return;
}

var url = LauncherManifestFunctions.PrivacyPolicyUrl;

GameLauncher.App.LogErrorToFile($"[LauncherSettingsWindow] Opening Privacy Policy: {url}");
Models.Utility.OpenURL(url, "link-misc", "settings-privacy", "Privacy Policy (Settings)");
}

/// <summary>
/// Returns an empty string when there is no date. Otherwise it shows the full month name, the day
/// without a leading zero and a four-digit year, formatted with the current culture.
/// </summary>
private static string FormatLastUpdated(DateTimeOffset? updatedAt)
{
if (updatedAt == null)
{
return string.Empty;
}

return $"Last Updated: {updatedAt.Value:MMMM d, yyyy}";
}

/// <summary>
/// Opens a fixed link, with its own analytics labels, through the same helper used for the legal
/// documents.
/// </summary>
private void HandleOpenGameLauncherCommand()
{
var url = "https://assetstore.unity.com/packages/slug/217526";
GameLauncher.App.LogErrorToFile($"[LauncherSettingsWindow] Opening Game Launcher: {url}");
Models.Utility.OpenURL(url, "link-misc", "settings-game-launcher", "Game Launcher (Asset Store)");
}

private void HandleOpenGameLauncherCloudCommand()
{
var url = "https://gamelauncher.cloud/";
GameLauncher.App.LogErrorToFile($"[LauncherSettingsWindow] Opening Game Launcher Cloud: {url}");
Models.Utility.OpenURL(url, "link-misc", "settings-game-launcher-cloud", "Game Launcher Cloud");
}

/// <summary>
/// Signs the user out and replaces the main window with a new sign-in window. Because this is async
/// void, every exception is caught and logged here, since nothing awaits it.
/// </summary>
private async void HandleSignOutCommand()
{
try
{
AnalyticsService.TrackUiClick("action-launcher", "sign-out", "Sign Out (Settings)");
GameLauncher.App.LogErrorToFile("[LauncherSettingsWindow] Logout initiated");

var app = Avalonia.Application.Current?.ApplicationLifetime;
if (app is not IClassicDesktopStyleApplicationLifetime desktop)
{
GameLauncher.App.LogErrorToFile($"[LauncherSettingsWindow] ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime");
return;
}

var currentWindow = desktop.MainWindow;
if (currentWindow == null)
{
GameLauncher.App.LogErrorToFile($"[LauncherSettingsWindow] desktop.MainWindow is null");
return;
}

var supabaseUrl = LauncherManifestFunctions.SupabaseUrl;
var supabaseAnonKey = LauncherManifestFunctions.SupabaseAnonKey;

// Remote sign-out and clearing the session happen only when the manifest supplies both the URL and
// the key. Otherwise the window switch still runs, without signing out.
if (!string.IsNullOrEmpty(supabaseUrl) && !string.IsNullOrEmpty(supabaseAnonKey))
{
// A new auth service instance is created and initialized for this call alone, then used to sign
// out.
var authService = new SupabaseAuthService();
await authService.InitializeAsync(supabaseUrl, supabaseAnonKey);
GameLauncher.App.LogErrorToFile("[LauncherSettingsWindow] Signing out from Supabase");
await authService.SignOutAsync();
GameLauncher.App.LogErrorToFile("[LauncherSettingsWindow] Sign out successful");

var sessionService = GameLauncher.App.ServiceProvider?.GetService(typeof(GameLauncher.Services.Session.IUserSessionService)) as GameLauncher.Services.Session.IUserSessionService;
sessionService?.ClearSession();
}

// This settings window closes first, while the old main window stays open until the posted work
// runs.
Close();

var signInWindow = new SignInWindow();

// The swap is posted to the UI thread, so it runs after this handler returns. MainWindow is
// reassigned before the old window closes, so the application always has an open main window.
Avalonia.Threading.Dispatcher.UIThread.Post(() =>
{
desktop.MainWindow = signInWindow;

signInWindow.Show();
signInWindow.Activate();

currentWindow.Close();
GameLauncher.App.LogErrorToFile("[LauncherSettingsWindow] Logout completed, SignInWindow shown");
});
}
catch (Exception ex)
{
GameLauncher.App.LogErrorToFile($"[LauncherSettingsWindow] Logout error: {ex.Message}\n{ex.StackTrace}");
}
}

/// <summary>
/// Maps the clicked navigation button to a tab index (Launcher 0, Downloads 1, About 2) and tracks
/// the click. Any other sender is ignored.
/// </summary>
private void HandleTabChanged(object? sender, RoutedEventArgs e)
{
if (sender == LauncherButton)
{
AnalyticsService.TrackUiClick("nav-tab", "settings-tab-launcher", "Settings: Launcher");
_viewModel.SelectedTabIndex = 0;
}
else if (sender == DownloadsButton)
{
AnalyticsService.TrackUiClick("nav-tab", "settings-tab-downloads", "Settings: Downloads");
_viewModel.SelectedTabIndex = 1;
}
else if (sender == AboutButton)
{
AnalyticsService.TrackUiClick("nav-tab", "settings-tab-about", "Settings: About");
_viewModel.SelectedTabIndex = 2;
}
}

/// <summary>
/// An index of -1, meaning no selection, is ignored. Indices outside 0 to 11 fall back to en_US,
/// matching GetSelectedLanguageIndex.
/// </summary>
private void HandleLanguageChanged(object? sender, SelectionChangedEventArgs e)
{
if (sender is ComboBox selector && selector.SelectedIndex >= 0)
{
var language = selector.SelectedIndex switch
{
0 => LocalizationID.en_US.ToString(),
1 => LocalizationID.es_MX.ToString(),
2 => LocalizationID.fr_FR.ToString(),
3 => LocalizationID.de_DE.ToString(),
4 => LocalizationID.it_IT.ToString(),
5 => LocalizationID.pt_BR.ToString(),
6 => LocalizationID.ru_RU.ToString(),
7 => LocalizationID.th_TH.ToString(),
8 => LocalizationID.zh_CN.ToString(),
9 => LocalizationID.he_IL.ToString(),
10 => LocalizationID.ja_JP.ToString(),
11 => LocalizationID.ko_KR.ToString(),
_ => LocalizationID.en_US.ToString()
};

ChangeUILanguage(language);

// The refresh runs after ChangeUILanguage so every string is fetched in the new language.
RefreshLocalization();
}
}

/// <summary>
/// Normalizes the code, with unknown values becoming en_US, then activates it, updates the flow
/// direction and saves it. The language is saved even when it has not changed, but analytics is
/// recorded only for a real change.
/// </summary>
public void ChangeUILanguage(string language)
{
var targetLanguage = language switch
{
"es_MX" => LocalizationID.es_MX.ToString(),
"fr_FR" => LocalizationID.fr_FR.ToString(),
"de_DE" => LocalizationID.de_DE.ToString(),
"it_IT" => LocalizationID.it_IT.ToString(),
"pt_BR" => LocalizationID.pt_BR.ToString(),
"ru_RU" => LocalizationID.ru_RU.ToString(),
"th_TH" => LocalizationID.th_TH.ToString(),
"zh_CN" => LocalizationID.zh_CN.ToString(),
"he_IL" => LocalizationID.he_IL.ToString(),
"ja_JP" => LocalizationID.ja_JP.ToString(),
"ko_KR" => LocalizationID.ko_KR.ToString(),
_ => LocalizationID.en_US.ToString()
};

if (SettingsManager.Settings.Language != targetLanguage)
{
AnalyticsService.TrackUiClick("action-launcher", "change-language", $"Language: {targetLanguage}");
}

DesktopLocalization.SetLanguage(targetLanguage);
FlowDirection = DesktopLocalization.CurrentFlowDirection;

SettingsManager.Settings.Language = targetLanguage;
SettingsManager.SaveSettings();
GameLauncher.App.LogErrorToFile($"[LauncherSettingsWindow] Language changed to: {targetLanguage}, FlowDirection: {FlowDirection}");
}

/// <summary>
/// Each size item's handler passes its pixel size and its resolution index from the same table used
/// in AdjustResolutionOptions.
/// </summary>
private void ComboBox_WindowSize640x360_PointerPressed(object sender, Avalonia.Input.PointerPressedEventArgs e)
{
ChangeResolution(640, 360, 0);
}

private void ComboBox_WindowSize800x450_PointerPressed(object sender, Avalonia.Input.PointerPressedEventArgs e)
{
ChangeResolution(800, 450, 1);
}
}
