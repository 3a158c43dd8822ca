/*
 * Event handlers for the launcher settings window. The resolution menu items each pass a fixed
 * width, height and index to ChangeResolution, which applies the size, resizes and centers this
 * settings window, and saves the index. Offline-mode and update-service events are posted to the
 * UI thread, where ApplyOfflineStatus and UpdateSettingsUpdateState rewrite the view model or the
 * named update controls from the services' current state. Other buttons open the diagnostics
 * window, open the app data folder, toggle the download speed limit, refresh the offline status,
 * and start an update download or install.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Input;
using GameLauncher.Models;
using GameLauncher.ViewModels;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using GameLauncher.Services.Update;
using GameLauncher.Services.Analytics;
using GameLauncher.Models.Window;
using GameLauncher.Localization;
using Avalonia.Threading;
using Avalonia.Controls.ApplicationLifetimes;

namespace GameLauncher.Views
{
    public partial class LauncherSettingsWindow : Window, ILocalizable
    {
        // 960x540 (2)
        private void ComboBox_WindowSize960x540_PointerPressed(object sender, PointerPressedEventArgs e)
        {
            // The third argument goes to both WindowResolution.SetResolutionByIndex and
            // SettingsManager.Settings.CurrentResolution, so each handler's index must match that
            // table's order; here 960x540 is index 2, and the indexes rise by one up to 7680x4320
            // at 13.
            ChangeResolution(960, 540, 2);
        }

        // 1024x576 (3)
        private void ComboBox_WindowSize1024x576_PointerPressed(object sender, PointerPressedEventArgs e)
        {
            ChangeResolution(1024, 576, 3);
        }

        // 1280x720 (4)
        private void ComboBox_WindowSize1280x720_PointerPressed(object sender, PointerPressedEventArgs e)
        {
            ChangeResolution(1280, 720, 4);
        }

        // 1440x810 (5)
        private void ComboBox_WindowSize1440x810_PointerPressed(object sender, PointerPressedEventArgs e)
        {
            ChangeResolution(1440, 810, 5);
        }

        // 1600x900 (6)
        private void ComboBox_WindowSize1600x900_PointerPressed(object sender, PointerPressedEventArgs e)
        {
            ChangeResolution(1600, 900, 6);
        }

        // 1920x1080 (7)
        private void ComboBox_WindowSize1920x1080_PointerPressed(object sender, PointerPressedEventArgs e)
        {
            ChangeResolution(1920, 1080, 7);
        }

        // 2240x1260 (8)
        private void ComboBox_WindowSize2240x1260_PointerPressed(object sender, PointerPressedEventArgs e)
        {
            ChangeResolution(2240, 1260, 8);
        }

        // 2560x1440 (9)
        private void ComboBox_WindowSize2560x1440_PointerPressed(object sender, PointerPressedEventArgs e)
        {
            ChangeResolution(2560, 1440, 9);
        }

        // 3200x1800 (10)
        private void ComboBox_WindowSize3200x1800_PointerPressed(object sender, PointerPressedEventArgs e)
        {
            ChangeResolution(3200, 1800, 10);
        }

        // 3840x2160 (11)
        private void ComboBox_WindowSize3840x2160_PointerPressed(object sender, PointerPressedEventArgs e)
        {
            ChangeResolution(3840, 2160, 11);
        }

        // 5120x2880 (12)
        private void ComboBox_WindowSize5120x2880_PointerPressed(object sender, PointerPressedEventArgs e)
        {
            ChangeResolution(5120, 2880, 12);
        }

        // 7680x4320 (13)
        private void ComboBox_WindowSize7680x4320_PointerPressed(object sender, PointerPressedEventArgs e)
        {
            ChangeResolution(7680, 4320, 13);
        }

        /// <summary>
        /// Closes this window first, then asks the desktop main window to open diagnostics. If the
        /// app has no classic desktop lifetime, or its main window is not a MainWindow, nothing
        /// opens and no error is raised; any exception is only logged.
        /// </summary>
        private void Button_RunDiagnostics_Click(object? sender, RoutedEventArgs e)
        {
            try
            {
                AnalyticsService.TrackUiClick("action-launcher", "run-diagnostics", "Run Diagnostics (Settings)");
                // Close settings window first
                Close();
                
                // Get main window and open diagnostics
                if (Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
                {
                    // The 'as' cast yields null for any other window type, and the
                    // null-conditional call below then does nothing.
                    var mainWindow = desktop.MainWindow as MainWindow;
                    mainWindow?.OpenDiagnosticsWindow();
                }
            }
            catch (Exception ex)
            {
                GameLauncher.App.LogErrorToFile("[LauncherSettingsWindow] Error opening diagnostics: " + ex.Message);
            }
        }

        /// <summary>
        /// Opens the launcher's app data directory in the platform file manager, creating the
        /// directory first so the launched command has an existing path to show.
        /// </summary>
        private void Button_OpenCacheFolder_Click(object? sender, RoutedEventArgs e)
        {
            try
            {
                AnalyticsService.TrackUiClick("action-launcher", "open-data-folder", "Open Data Folder");
                var appDataDir = GameLauncher.Models.Utility.GetAppDataDirectory();

                if (!Directory.Exists(appDataDir))
                {
                    Directory.CreateDirectory(appDataDir);
                }

                // Windows uses explorer.exe, Linux xdg-open and macOS open; on any other OS no
                // process starts, yet the success line below is still logged.
                if (OperatingSystem.IsWindows())
                {
                    Process.Start("explorer.exe", appDataDir);
                }
                else if (OperatingSystem.IsLinux())
                {
                    Process.Start("xdg-open", appDataDir);
                }
                else if (OperatingSystem.IsMacOS())
                {
                    Process.Start("open", appDataDir);
                }

                GameLauncher.App.LogErrorToFile($"[LauncherSettingsWindow] Opened AppData folder: {appDataDir}");
            }
            catch (Exception ex)
            {
                // Failures, such as a missing xdg-open, are written both to the console and to the
                // log file, and the window stays open.
                Console.WriteLine($"[LauncherSettingsWindow] Error opening AppData folder: {ex.Message}");
                GameLauncher.App.LogErrorToFile($"LauncherSettingsWindow: Error opening AppData folder: {ex.Message}");
            }
        }

        // Handler for download speed limit checkbox (none/unlimited setting)
        private void HandleSpeedLimitCheckboxChanged(object? sender, RoutedEventArgs e)
        {
            // A null IsChecked counts as unchecked. Checking the box only sets the view model
            // flag; unchecking also stores 0 in both the saved setting and the live patch
            // bandwidth cap and saves at once, which the log line treats as unlimited.
            if (sender is CheckBox checkBox)
            {
                var isChecked = checkBox.IsChecked ?? false;
                _viewModel.EnableSpeedLimit = isChecked;
                if (!isChecked)
                {
                    SettingsManager.Settings.MaxDownloadSpeedMBps = 0;
                    GameLauncherCore.PatchParameters.MaxBandwidthBytesPerSecond = 0;
                    SettingsManager.SaveSettings();
                    GameLauncher.App.LogErrorToFile("[LauncherSettingsWindow] Download speed limit disabled (unlimited)");
                }
            }
        }

        /// <summary>
        /// Order: record the click, apply the resolution by index, center, resize this settings
        /// window to the same width and height, then persist the index. The size given to
        /// AdjustSettingsWindow comes from the caller's arguments, not from WindowResolution, so
        /// the two must agree.
        /// </summary>
        private void ChangeResolution(int width, int height, int resolutionIndex)
        {
            AnalyticsService.TrackUiClick("action-launcher", "change-resolution", $"Resolution: {width}x{height}");
            WindowResolution.SetResolutionByIndex(resolutionIndex);

            // Center Screen after resolution change
            CenterScreen();

            // Applies Window Resolution on settings window
            AdjustSettingsWindow(width, height);

            // Update and save settings
            SettingsManager.Settings.CurrentResolution = resolutionIndex;
            // Saved only after CurrentResolution is set, so the stored index is the one just
            // applied.
            SettingsManager.SaveSettings();

            GameLauncher.App.LogErrorToFile($"[LauncherSettingsWindow] Resolution changed to: {width}x{height}");
        }

        /// <summary>
        /// Resizes the first open window whose exact type is LauncherSettingsWindow (a subclass
        /// would not match) and centers it on the primary screen's working area, using 1280x720
        /// when there is no primary screen. Example: a 1920x1080 working area and a 1280x720 window
        /// give position ((1920-1280)/2, (1080-720)/2) = (320, 180).
        /// </summary>
        private void AdjustSettingsWindow(int width, int height)
        {
            var primaryScreen = Screens?.Primary;
            double screenWidth = primaryScreen?.WorkingArea.Width ?? 1280;
            double screenHeight = primaryScreen?.WorkingArea.Height ?? 720;

            // Get the settings window
            var settingsWindow = Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop
                ? desktop.Windows.FirstOrDefault(w => w.GetType() == typeof(LauncherSettingsWindow))
                : null;

            if (settingsWindow is LauncherSettingsWindow window)
            {
                window.Width = width;
                window.Height = height;
                // The ViewBox gets the same size as the window so its content scales to the new
                // resolution.
                if (window.ViewBox != null)
                {
                    window.ViewBox.Width = width;
                    window.ViewBox.Height = height;
                }
                window.Position = new PixelPoint(
                    (int)((screenWidth - window.Width) / 2),
                    (int)((screenHeight - window.Height) / 2)
                );
            }
        }

        /// <summary>
        /// Offline-mode events may be raised off the UI thread, so the update is posted to the
        /// dispatcher instead of touching the view model directly.
        /// </summary>
        private void OnOfflineModeChanged(object? sender, bool isOffline)
        {
            Dispatcher.UIThread.Post(() => ApplyOfflineStatus(isOffline));
        }

        private void OnOfflineRefreshingChanged(object? sender, bool isRefreshing)
        {
            Dispatcher.UIThread.Post(() =>
            {
                _viewModel.IsRefreshingOfflineStatus = isRefreshing;
            });
        }

        /// <summary>
        /// Shows or clears the offline banner. The subtitle picks the first matching cause in this
        /// order: no internet, firewall block, a recorded backend status code, then a generic
        /// offline text; when online, the message and subtitle are both emptied.
        /// </summary>
        private void ApplyOfflineStatus(bool isOffline)
        {
            _viewModel.IsOfflineStatusVisible = isOffline;

            _viewModel.OfflineStatusMessage = isOffline
                ? DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_Offline)
                : string.Empty;

            if (isOffline)
            {
                if (!_offlineModeService.IsInternetAvailable)
                {
                    _viewModel.OfflineStatusSubtitle = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_NoInternetConnection);
                }
                else if (_offlineModeService.IsFirewallBlocked)
                {
                    _viewModel.OfflineStatusSubtitle = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Firewall_BlockDetected);
                }
                else if (_offlineModeService.LastBackendStatusCode.HasValue)
                {
                    // Builds the status text as the code's numeric value followed by the value's
                    // own text form, which is inserted into the localized server error format
                    // string.
                    var codeInfo = $"{(int)_offlineModeService.LastBackendStatusCode.Value} {_offlineModeService.LastBackendStatusCode.Value}";
                    _viewModel.OfflineStatusSubtitle = string.Format(
                        DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_ServerError_Format),
                        codeInfo);
                }
                else
                {
                    _viewModel.OfflineStatusSubtitle = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_OfflineSubtitle);
                }
            }
            else
            {
                _viewModel.OfflineStatusSubtitle = string.Empty;
            }
        }

        /// <summary>
        /// Re-applies the current offline state so the localized banner texts are fetched again in
        /// the new language; skipped when no offline service was set.
        /// </summary>
        private void OnLanguageChanged(object? sender, EventArgs e)
        {
            if (_offlineModeService != null)
            {
                Dispatcher.UIThread.Post(() => ApplyOfflineStatus(_offlineModeService.IsOffline));
            }
        }

        /// <summary>
        /// Handled as async void, so every exception is caught and logged here rather than escaping
        /// the event handler. With no offline service, only the analytics click is recorded.
        /// </summary>
        private async void OfflineStatusIndicator_PointerPressed(object? sender, PointerPressedEventArgs e)
        {
            try
            {
                AnalyticsService.TrackUiClick("action-launcher", "offline-status", "Refresh Offline Status (Settings)");
                if (_offlineModeService != null)
                {
                    // The refresh itself raises the offline and refreshing events handled above,
                    // which update the banner; this handler does not change the view model.
                    await _offlineModeService.RefreshStatusAsync();
                    GameLauncher.App.LogErrorToFile("[LauncherSettingsWindow] Offline status refreshed by user click");
                }
            }
            catch (Exception ex)
            {
                GameLauncher.App.LogErrorToFile($"[LauncherSettingsWindow] Error refreshing offline status: {ex.Message}");
            }
        }

        /// <summary>
        /// Every property change, whatever its name, triggers a full recompute of the update
        /// section on the UI thread.
        /// </summary>
        private void OnUpdateServicePropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            Dispatcher.UIThread.Post(UpdateSettingsUpdateState);
        }

        /// <summary>
        /// Shows the progress panel and sets text and fill from the event's percentage on the UI
        /// thread.
        /// </summary>
        private void OnUpdateDownloadProgress(object? sender, GameLauncher.Services.Update.UpdateDownloadProgressEventArgs e)
        {
            Dispatcher.UIThread.Post(() =>
            {
                if (Panel_UpdateProgress != null)
                {
                    Panel_UpdateProgress.IsVisible = true;
                    if (lbl_UpdateProgressText != null)
                        lbl_UpdateProgressText.Text = $"{e.ProgressPercentage:F0}%";
                    if (UpdateProgressFill != null)
                        UpdateProgressFill.Width = Math.Max(1, 250 * (e.ProgressPercentage / 100));
                }
            });
        }

        /// <summary>
        /// Sets the update section from service state with this precedence: no service shows
        /// up-to-date; downloading or applying shows progress; an error shows a retry button; a
        /// ready update shows install; an available update shows download; otherwise up-to-date.
        /// Each control is null-checked, and the section title is refreshed at the end except in
        /// the no-service case, which returns early.
        /// </summary>
        private void UpdateSettingsUpdateState()
        {
            if (_updateService == null)
            {
                if (lbl_UpdateUpToDate != null) lbl_UpdateUpToDate.IsVisible = true;
                if (Button_LauncherUpdate != null) Button_LauncherUpdate.IsVisible = false;
                if (Panel_UpdateProgress != null) Panel_UpdateProgress.IsVisible = false;
                return;
            }

            if (_updateService.IsDownloading || _updateService.IsApplyingUpdate)
            {
                if (lbl_UpdateUpToDate != null) lbl_UpdateUpToDate.IsVisible = false;
                if (Button_LauncherUpdate != null) Button_LauncherUpdate.IsVisible = false;
                if (Panel_UpdateProgress != null) Panel_UpdateProgress.IsVisible = true;
                if (lbl_UpdateProgressText != null)
                    lbl_UpdateProgressText.Text = _updateService.IsApplyingUpdate ? DesktopLocalization.Get(DesktopLocalizationID.Desktop_LauncherUpdate_ApplyingUpdate) : "0%";
            }
            else if (_updateService.HasUpdateError)
            {
                if (lbl_UpdateUpToDate != null) lbl_UpdateUpToDate.IsVisible = false;
                if (Panel_UpdateProgress != null) Panel_UpdateProgress.IsVisible = false;
                if (Button_LauncherUpdate != null) Button_LauncherUpdate.IsVisible = true;
                if (Icon_LauncherUpdate != null) Icon_LauncherUpdate.Value = "fa-rotate-right";
                if (lbl_UpdateButtonText != null) lbl_UpdateButtonText.Text = DesktopLocalization.Get(DesktopLocalizationID.Desktop_LauncherUpdate_RetryUpdate);
            }
            else if (_updateService.IsUpdateReadyToInstall)
            {
                if (lbl_UpdateUpToDate != null) lbl_UpdateUpToDate.IsVisible = false;
                if (Panel_UpdateProgress != null) Panel_UpdateProgress.IsVisible = false;
                if (Button_LauncherUpdate != null) Button_LauncherUpdate.IsVisible = true;
                if (Icon_LauncherUpdate != null) Icon_LauncherUpdate.Value = "fa-circle-up";
                if (lbl_UpdateButtonText != null) lbl_UpdateButtonText.Text = DesktopLocalization.Get(DesktopLocalizationID.Desktop_LauncherUpdate_InstallUpdate);
            }
            else if (_updateService.IsUpdateAvailable)
            {
                if (lbl_UpdateUpToDate != null) lbl_UpdateUpToDate.IsVisible = false;
                if (Panel_UpdateProgress != null) Panel_UpdateProgress.IsVisible = false;
                if (Button_LauncherUpdate != null) Button_LauncherUpdate.IsVisible = true;
                if (Icon_LauncherUpdate != null) Icon_LauncherUpdate.Value = "fa-download";
                if (lbl_UpdateButtonText != null) lbl_UpdateButtonText.Text = DesktopLocalization.Get(DesktopLocalizationID.Desktop_LauncherUpdate_DownloadUpdate);
            }
            else
            {
                if (lbl_UpdateUpToDate != null)
                {
                    lbl_UpdateUpToDate.IsVisible = true;
                    lbl_UpdateUpToDate.Text = DesktopLocalization.Get(DesktopLocalizationID.Desktop_LauncherUpdate_UpToDate);
                }
                if (Button_LauncherUpdate != null) Button_LauncherUpdate.IsVisible = false;
                if (Panel_UpdateProgress != null) Panel_UpdateProgress.IsVisible = false;
            }

            if (lbl_LauncherUpdate != null)
                lbl_LauncherUpdate.Text = DesktopLocalization.Get(DesktopLocalizationID.Desktop_LauncherUpdate_SectionTitle);
        }

        /// <summary>
        /// Chooses the action from service state: a ready update is applied, while an available
        /// update or an earlier error starts a download, so retry means downloading again. In any
        /// other state the click does nothing beyond analytics, and this handler never changes the
        /// controls itself; they change only through the service's events.
        /// </summary>
        private async void Button_LauncherUpdate_Click(object? sender, RoutedEventArgs e)
        {
            // With no update service, the click is ignored before any analytics are recorded.
            if (_updateService == null) return;

            AnalyticsService.TrackUiClick("action-launcher", "launcher-update", "Launcher Update (Settings)");

            if (_updateService.IsUpdateReadyToInstall)
            {
                await _updateService.ApplyUpdateAsync();
            }
            else if (_updateService.IsUpdateAvailable || _updateService.HasUpdateError)
            {
                await _updateService.DownloadUpdateAsync();
            }
        }
    }
}
