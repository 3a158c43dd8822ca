/*
 * Handles the play button's settings menu, which exists twice: an integrated popup and a
 * floating-bubble popup, each with its own handlers that behave the same. Every menu handler finds
 * the main window through the desktop application lifetime and reads its current app. It then
 * records an analytics click and either opens a modal window sized to the main window or starts a
 * service call, and finally closes the popup it was clicked in. The two settings buttons open the
 * environment dropdown instead of their popup when _isEnvironmentDropdownMode is set. Otherwise
 * they recompute whether the cloud-saves entries are shown before toggling the popup.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using GameLauncher.Controls;
using GameLauncher.Helpers;
using GameLauncher.ViewModels;
using GameLauncher.Views.Windows;
using Projektanker.Icons.Avalonia;
using System;
using System.Linq;
using GameLauncher.Services.Analytics;
using GameLauncher.Models.App;
using AvaloniaBrireTro.Helpers;

namespace GameLauncher.Views.UI
{
    /// <summary>
    /// User control that wraps the PlayButton and handles executable selection
    /// </summary>
    public partial class PlayButtonControl : UserControl
    {
        /// <summary>
        /// Toggles the popup menu when the settings button is clicked
        /// Branches based on _isEnvironmentDropdownMode
        /// </summary>
        private void IntegratedSettingsButton_Click(object? sender, RoutedEventArgs e)
        {
            // Environment selection mode - open the environment dropdown popup
            if (_isEnvironmentDropdownMode)
            {
                // In environment dropdown mode the settings popup is not touched at all; the
                // return skips the toggle below.
                OpenEnvironmentDropdown();
                return;
            }

            // Settings mode - toggle the settings popup
            if (IntegratedSettingsPopup != null)
            {
                // Visibility is recomputed on every click, so the cloud-saves entry follows the
                // current login state and app settings each time the popup opens.
                UpdateCloudSavesMenuVisibility();
                // A plain toggle, so clicking the button while the popup is open closes it.
                IntegratedSettingsPopup.IsOpen = !IntegratedSettingsPopup.IsOpen;
            }
        }

        private MainWindow? GetMainWindow()
        {
            // Yields null when the app is not running under the classic desktop lifetime or its
            // main window is not a MainWindow. Every handler then skips its action and only closes
            // its popup.
            if (Avalonia.Application.Current?.ApplicationLifetime is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime desktop)
                return desktop.MainWindow as MainWindow;
            return null;
        }

        /// <summary>
        /// Closes the settings menu popup
        /// </summary>
        private void CloseIntegratedSettingsPopup()
        {
            // The popup is null-checked like the other named elements, so calling this is harmless
            // if the element is missing.
            if (IntegratedSettingsPopup != null)
                IntegratedSettingsPopup.IsOpen = false;
        }

        private void UpdateCloudSavesMenuVisibility()
        {
            var window = GetMainWindow();
            // The session service is looked up from App.ServiceProvider on each call. If the
            // provider or the service is missing, sessionService is null and both session
            // comparisons below are false, which hides the entry.
            var sessionService = GameLauncher.App.ServiceProvider?.GetService(typeof(GameLauncher.Services.Session.IUserSessionService)) as GameLauncher.Services.Session.IUserSessionService;
            
            // Do not show if cloud saves are disabled in the app settings
            // or if user is a guest/not authenticated
            bool isVisible = window?.CurrentApp?.App?.AddonServicesSettings?.CloudSavesEnabled == true && (sessionService?.IsAuthenticated == true && sessionService?.IsGuest == false);

            // Both popups' entries get the same value, whichever popup is opening. For example,
            // cloud saves enabled with an authenticated non-guest user gives true. The same
            // settings with IsGuest true, or with no current app, gives false.
            if (Integrated_Option_CloudSaves != null) Integrated_Option_CloudSaves.IsVisible = isVisible;
            if (Floating_Option_CloudSaves != null) Floating_Option_CloudSaves.IsVisible = isVisible;
        }

        private void OpenCloudSavesInGameSettings()
        {
            // Cloud saves are reached through the same AppSettingsWindow that the App Settings
            // entries open; only the analytics label differs.
            var window = GetMainWindow();
            if (window != null && window.CurrentApp != null)
            {
                // If an AppSettingsWindow owned by the main window is already open, nothing
                // happens and no click is tracked, so repeated clicks do not stack dialogs.
                if (window.OwnedWindows.OfType<AppSettingsWindow>().Any()) return;
                AnalyticsService.TrackUiClick("action-app", "cloud-saves", "Cloud Saves", appId: window.CurrentApp.App?.Id);
                // A property cannot be passed by ref, so the current app is copied to a local
                // first. Anything the constructor assigns to the ref parameter changes only this
                // local, not window.CurrentApp.
                var appInfo = window.CurrentApp;
                var settingsWindow = new AppSettingsWindow(ref appInfo);
                settingsWindow.WindowStartupLocation = Avalonia.Controls.WindowStartupLocation.CenterOwner;
                // Setting the height and width to the main window's current bounds, with
                // CenterOwner, makes the dialog cover the main window exactly.
                settingsWindow.Height = window.Bounds.Height;
                settingsWindow.Width = window.Bounds.Width;
                // The ViewBox size is copied only when both windows expose one, so scaled content
                // matches the main window.
                if (settingsWindow.ViewBox != null && window.ViewBox != null)
                {
                    settingsWindow.ViewBox.Width = window.ViewBox.Width;
                    settingsWindow.ViewBox.Height = window.ViewBox.Height;
                }
                // ShowDialog's task is not awaited, so this method returns while the dialog is
                // still open.
                settingsWindow.ShowDialog(window);
            }
        }

        private void IntegratedCloudSaves_PointerPressed(object? sender, Avalonia.Input.PointerPressedEventArgs e)
        {
            // The dialog is opened before the popup is closed, and because the dialog is not
            // awaited the popup closes straight away.
            OpenCloudSavesInGameSettings();
            CloseIntegratedSettingsPopup();
        }

        private void FloatingCloudSaves_PointerPressed(object? sender, Avalonia.Input.PointerPressedEventArgs e)
        {
            OpenCloudSavesInGameSettings();
            CloseFloatingSettingsPopup();
        }

        private void IntegratedRepair_PointerPressed(object? sender, Avalonia.Input.PointerPressedEventArgs e)
        {
            var window = GetMainWindow();
            if (window != null && window.CurrentApp != null)
            {
                AnalyticsService.TrackUiClick("action-app", "repair", "Repair", appId: window.CurrentApp.App?.Id);
                // The repair task is not awaited, so the popup closes while the repair runs. If
                // PatchingService is null, the null-conditional call does nothing.
                window.PatchingService?.RepairGameAsync(window.CurrentApp);
            }
            CloseIntegratedSettingsPopup();
        }

        /// <summary>
        /// async void lets the handler await the explorer call. The popup therefore closes only
        /// after ShowGameInExplorerAsync completes.
        /// </summary>
        private async void IntegratedShowInExplorer_PointerPressed(object? sender, Avalonia.Input.PointerPressedEventArgs e)
        {
            var window = GetMainWindow();
            // GameUtilityService is also required here, unlike the other entries, because its
            // method is called directly.
            if (window != null && window.GameUtilityService != null && window.CurrentApp != null)
            {
                AnalyticsService.TrackUiClick("action-app", "show-in-explorer", "Show in Explorer", appId: window.CurrentApp.App?.Id);
                await window.GameUtilityService.ShowGameInExplorerAsync(window.CurrentApp);
            }
            CloseIntegratedSettingsPopup();
        }

        private void IntegratedGameSettings_PointerPressed(object? sender, Avalonia.Input.PointerPressedEventArgs e)
        {
            var window = GetMainWindow();
            if (window != null && window.CurrentApp != null)
            {
                AnalyticsService.TrackUiClick("action-app", "app-settings", "App Settings", appId: window.CurrentApp.App?.Id);
                var appInfo = window.CurrentApp;
                // This entry creates the dialog without first checking for an AppSettingsWindow
                // that is already open, unlike the cloud-saves path.
                var settingsWindow = new AppSettingsWindow(ref appInfo);
                settingsWindow.WindowStartupLocation = Avalonia.Controls.WindowStartupLocation.CenterOwner;
                settingsWindow.Height = window.Bounds.Height;
                settingsWindow.Width = window.Bounds.Width;
                if (settingsWindow.ViewBox != null && window.ViewBox != null)
                {
                    settingsWindow.ViewBox.Width = window.ViewBox.Width;
                    settingsWindow.ViewBox.Height = window.ViewBox.Height;
                }
                settingsWindow.ShowDialog(window);
            }
            CloseIntegratedSettingsPopup();
        }

        private void IntegratedManageDlc_PointerPressed(object? sender, Avalonia.Input.PointerPressedEventArgs e)
        {
            var window = GetMainWindow();
            if (window != null && window.CurrentApp != null)
            {
                // An already-open DLC manager ends the handler early: the popup closes and no
                // second window or analytics click is produced.
                if (window.OwnedWindows.OfType<Views.Windows.DlcManagerWindow>().Any())
                {
                    CloseIntegratedSettingsPopup();
                    return;
                }

                AnalyticsService.TrackUiClick("action-app", "manage-dlc", "Manage DLC", appId: window.CurrentApp.App?.Id);
                // The DLC window receives CurrentApp directly; no ref copy is needed because its
                // constructor takes the value normally.
                var dlcWindow = new Views.Windows.DlcManagerWindow(window.CurrentApp);
                dlcWindow.WindowStartupLocation = Avalonia.Controls.WindowStartupLocation.CenterOwner;
                dlcWindow.Height = window.Bounds.Height;
                dlcWindow.Width = window.Bounds.Width;
                if (dlcWindow.ViewBox != null && window.ViewBox != null)
                {
                    dlcWindow.ViewBox.Width = window.ViewBox.Width;
                    dlcWindow.ViewBox.Height = window.ViewBox.Height;
                }
                dlcWindow.ShowDialog(window);
            }
            CloseIntegratedSettingsPopup();
        }

        private void IntegratedLauncherSettings_PointerPressed(object? sender, Avalonia.Input.PointerPressedEventArgs e)
        {
            var window = GetMainWindow();
            // This is the only entry that needs no current app. It is tracked under the launcher
            // category and has no appId.
            if (window != null)
            {
                AnalyticsService.TrackUiClick("action-launcher", "open-settings", "Launcher Settings");
                var launcherSettingsWindow = new LauncherSettingsWindow();
                launcherSettingsWindow.WindowStartupLocation = Avalonia.Controls.WindowStartupLocation.CenterOwner;
                launcherSettingsWindow.Height = window.Bounds.Height;
                launcherSettingsWindow.Width = window.Bounds.Width;
                if (launcherSettingsWindow.ViewBox != null && window.ViewBox != null)
                {
                    launcherSettingsWindow.ViewBox.Width = window.ViewBox.Width;
                    launcherSettingsWindow.ViewBox.Height = window.ViewBox.Height;
                }
                launcherSettingsWindow.ShowDialog(window);
            }
            CloseIntegratedSettingsPopup();
        }

        private void IntegratedUninstall_PointerPressed(object? sender, Avalonia.Input.PointerPressedEventArgs e)
        {
            var window = GetMainWindow();
            if (window != null && window.CurrentApp != null)
            {
                AnalyticsService.TrackUiClick("action-app", "uninstall", "Uninstall", appId: window.CurrentApp.App?.Id);
                // The uninstall task is started and not awaited, so the popup closes immediately
                // after the call returns.
                window.GameInstallationService.UninstallGameAsync(window.CurrentApp);
            }
            CloseIntegratedSettingsPopup();
        }

        // ==========================================
        // == Floating Bubble Click Handlers ==
        // ==========================================

        private void FloatingSettingsButton_Click(object? sender, RoutedEventArgs e)
        {
            // Same branching as the integrated settings button, but it toggles the floating popup.
            if (_isEnvironmentDropdownMode)
            {
                OpenEnvironmentDropdown();
                return;
            }

            if (FloatingSettingsPopup != null)
            {
                // This refreshes the cloud-saves entries of both popups, not just the floating
                // one.
                UpdateCloudSavesMenuVisibility();
                FloatingSettingsPopup.IsOpen = !FloatingSettingsPopup.IsOpen;
            }
        }

        private void CloseFloatingSettingsPopup()
        {
            if (FloatingSettingsPopup != null)
            {
                // Only closes the popup; a closed popup stays closed.
                FloatingSettingsPopup.IsOpen = false;
            }
        }

        private void FloatingRepair_PointerPressed(object? sender, Avalonia.Input.PointerPressedEventArgs e)
        {
            // The floating entries below repeat their integrated counterparts and differ only in
            // the popup they close.
            var window = GetMainWindow();
            if (window != null && window.CurrentApp != null)
            {
                AnalyticsService.TrackUiClick("action-app", "repair", "Repair", appId: window.CurrentApp.App?.Id);
                // As in the integrated repair entry, a null PatchingService skips the repair and
                // the task is not awaited.
                window.PatchingService?.RepairGameAsync(window.CurrentApp);
            }
            CloseFloatingSettingsPopup();
        }

        private async void FloatingShowInExplorer_PointerPressed(object? sender, Avalonia.Input.PointerPressedEventArgs e)
        {
            var window = GetMainWindow();
            if (window != null && window.GameUtilityService != null && window.CurrentApp != null)
            {
                AnalyticsService.TrackUiClick("action-app", "show-in-explorer", "Show in Explorer", appId: window.CurrentApp.App?.Id);
                // The popup stays open until the explorer call completes, then closes.
                await window.GameUtilityService.ShowGameInExplorerAsync(window.CurrentApp);
            }
            CloseFloatingSettingsPopup();
        }

        private void FloatingGameSettings_PointerPressed(object? sender, Avalonia.Input.PointerPressedEventArgs e)
        {
            var window = GetMainWindow();
            if (window != null && window.CurrentApp != null)
            {
                AnalyticsService.TrackUiClick("action-app", "app-settings", "App Settings", appId: window.CurrentApp.App?.Id);
                var appInfo = window.CurrentApp;
                // The ref constructor again receives a local copy, so window.CurrentApp itself is
                // not reassigned.
                var settingsWindow = new AppSettingsWindow(ref appInfo);
                settingsWindow.WindowStartupLocation = Avalonia.Controls.WindowStartupLocation.CenterOwner;
                settingsWindow.Height = window.Bounds.Height;
                settingsWindow.Width = window.Bounds.Width;
                if (settingsWindow.ViewBox != null && window.ViewBox != null)
                {
                    settingsWindow.ViewBox.Width = window.ViewBox.Width;
                    settingsWindow.ViewBox.Height = window.ViewBox.Height;
                }
                settingsWindow.ShowDialog(window);
            }
            CloseFloatingSettingsPopup();
        }

        private void FloatingManageDlc_PointerPressed(object? sender, Avalonia.Input.PointerPressedEventArgs e)
        {
            var window = GetMainWindow();
            if (window != null && window.CurrentApp != null)
            {
                // An already-open DLC manager closes the floating popup without tracking a click
                // or opening another window.
                if (window.OwnedWindows.OfType<Views.Windows.DlcManagerWindow>().Any())
                {
                    CloseFloatingSettingsPopup();
                    return;
                }

                AnalyticsService.TrackUiClick("action-app", "manage-dlc", "Manage DLC", appId: window.CurrentApp.App?.Id);
                var dlcWindow = new Views.Windows.DlcManagerWindow(window.CurrentApp);
                dlcWindow.WindowStartupLocation = Avalonia.Controls.WindowStartupLocation.CenterOwner;
                dlcWindow.Height = window.Bounds.Height;
                dlcWindow.Width = window.Bounds.Width;
                if (dlcWindow.ViewBox != null && window.ViewBox != null)
                {
                    dlcWindow.ViewBox.Width = window.ViewBox.Width;
                    dlcWindow.ViewBox.Height = window.ViewBox.Height;
                }
                dlcWindow.ShowDialog(window);
            }
            CloseFloatingSettingsPopup();
        }

        private void FloatingLauncherSettings_PointerPressed(object? sender, Avalonia.Input.PointerPressedEventArgs e)
        {
            var window = GetMainWindow();
            if (window != null)
            {
                // As in the integrated version, no current app is needed and no appId is sent.
                AnalyticsService.TrackUiClick("action-launcher", "open-settings", "Launcher Settings");
                var launcherSettingsWindow = new LauncherSettingsWindow();
                launcherSettingsWindow.WindowStartupLocation = Avalonia.Controls.WindowStartupLocation.CenterOwner;
                launcherSettingsWindow.Height = window.Bounds.Height;
                launcherSettingsWindow.Width = window.Bounds.Width;
                if (launcherSettingsWindow.ViewBox != null && window.ViewBox != null)
                {
                    launcherSettingsWindow.ViewBox.Width = window.ViewBox.Width;
                    launcherSettingsWindow.ViewBox.Height = window.ViewBox.Height;
                }
                launcherSettingsWindow.ShowDialog(window);
            }
            CloseFloatingSettingsPopup();
        }

        private void FloatingUninstall_PointerPressed(object? sender, Avalonia.Input.PointerPressedEventArgs e)
        {
            var window = GetMainWindow();
            if (window != null && window.CurrentApp != null)
            {
                AnalyticsService.TrackUiClick("action-app", "uninstall", "Uninstall", appId: window.CurrentApp.App?.Id);
                // The uninstall task is not awaited; the floating popup closes right after it
                // starts.
                window.GameInstallationService.UninstallGameAsync(window.CurrentApp);
            }
            CloseFloatingSettingsPopup();
        }
        /// <summary>
        /// Loads the external-link icon once and assigns the same bitmap instance to all four play
        /// button images that exist.
        /// </summary>
        private void LoadExternalLinkIcon()
        {
            try
            {
                // Loading happens before any assignment, so if it throws, none of the images
                // change.
                var bitmap = ImageHelper.LoadFromResource("/Assets/Icons/Navigation/navigation_external_link.png");
                
                if (playButtonImage != null)
                    playButtonImage.Source = bitmap;
                if (playButtonImage2 != null)
                    playButtonImage2.Source = bitmap;
                if (playButtonImagePill != null)
                    playButtonImagePill.Source = bitmap;
                if (playButtonImagePill2 != null)
                    playButtonImagePill2.Source = bitmap;
            }
            catch (Exception ex)
            {
                // Failures are only written to the console; the images keep their previous source
                // and no exception leaves this method.
                Console.WriteLine($"Failed to load external link icon: {ex.Message}");
            }
        }
    }
}
