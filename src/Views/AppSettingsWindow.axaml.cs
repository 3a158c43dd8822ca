/*
 * Presents and saves the per-app settings dialog: automatic updates, extra launch arguments, the
 * install folder, private-beta unlock codes, and a cloud-saves panel that appears only under
 * certain conditions. The constructor pulls the main window and its currently selected environment
 * from the desktop lifetime, builds the view model from the shared AppInfo, fills the view, then
 * wires the view model's commands and interactions to handlers here. Those handlers show folder
 * pickers, the move-files window and error dialogs, and return each result through the interaction
 * context. Settings are written back to the same AppInfo and saved through the main window's
 * library service, both on Done and again in the Closed handler. Unlocking a beta environment
 * records its id on the AppInfo and refreshes the main window's environment selector, either right
 * away or after the window closes.
 */
using System;
using System.IO;
using Avalonia;
using Avalonia.Markup.Xaml;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using ReactiveUI;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using Avalonia.Threading;
using GameLauncher.Models.App;
using GameLauncher.Services;
using GameLauncher.Services.App;          
using GameLauncher.Services.Session;      
using GameLauncher.Services.Auth;
using GameLauncher.Services.CloudSaves;
using GameLauncher.Services.Dialog;
using GameLauncher.Localization;
using GameLauncher.Views.Dialogs;
using GameLauncher.ViewModels.CloudSaves;
using GameLauncher.ViewModels.Windows;
using System.Collections.Generic;
using GameLauncher.Services.Analytics;
using Newtonsoft.Json.Linq;

namespace GameLauncher.Views
{
    public partial class AppSettingsWindow : Window, ILocalizable
    {
        /// <summary>
        /// Shared with the caller: every change made here (flags, launch args, install paths,
        /// unlocked ids) is written into this same object and then saved through the main window's
        /// library service. Only the ref constructor sets it, so it stays null when the
        /// parameterless constructor is used.
        /// </summary>
        private readonly AppInfo _gameInfo;
        /// <summary>
        /// Resolved from the desktop lifetime in the constructor. It stays null outside a classic
        /// desktop lifetime, or when the main window is not a MainWindow, and most handlers check
        /// for null before using it.
        /// </summary>
        private MainWindow _mainWindow;
        /// <summary>
        /// Set once a beta code unlocks an environment. The Closed handler reads it to run a
        /// second, deferred refresh of the environment dropdown.
        /// </summary>
        private bool _environmentUnlockedDuringSession = false;

        public AppSettingsWindowViewModel ViewModel { get; }

        /// <summary>
        /// Parameterless constructor: it builds a default view model only. It does not set
        /// _gameInfo, register for localization or hook the Closed handler.
        /// </summary>
        public AppSettingsWindow()
        {
            InitializeComponent();
            ViewModel = new AppSettingsWindowViewModel();
            DataContext = ViewModel;
        }

        /// <summary>
        /// Order matters here. InitializeComponent must run before the named controls are touched,
        /// _mainWindow must be resolved before the current environment is read, and the view model
        /// must exist before UpdateInfo and the other setup calls write to it. Commands are
        /// subscribed last, after the view holds its initial values.
        /// </summary>
        public AppSettingsWindow(ref AppInfo gameInfo)
        {
            InitializeComponent();
            _gameInfo = gameInfo;
            this.Closed += GameSettingsWindow_Closed;

            LocalizationManager.Register(this);

            if (Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            {
                _mainWindow = desktop.MainWindow as MainWindow;
            }

            // The environment selected in the main window decides which install path is shown. It
            // is null when there is no main window or no environment service.
            var currentEnv = _mainWindow?.GameEnvironmentService?.CurrentSelectedEnvironment;

            ViewModel = new AppSettingsWindowViewModel(gameInfo, currentEnv);
            DataContext = ViewModel;

            UpdateInfo();
            RefreshLocalization();
            CheckForHiddenEnvironments();
            SetupCloudSavesPanel();

            SubscribeToCommands();
            RegisterInteractions();
        }

        /// <summary>
        /// Opens the dialog modally over the main window, sized to match it. The call returns
        /// without waiting for the dialog to close, because the ShowDialog task is not awaited.
        /// </summary>
        public static void ShowFor(MainWindow mainWindow)
        {
            // With no current app there is nothing to configure, so the request is logged and
            // dropped.
            if (mainWindow?.CurrentApp == null)
            {
                GameLauncher.App.LogErrorToFile("[AppSettingsWindow] No current app, cannot open game settings");
                return;
            }

            // Check if already open to prevent multiple instances
            if (mainWindow.OwnedWindows.OfType<AppSettingsWindow>().Any())
            {
                // Any AppSettingsWindow already owned by the main window blocks a second one.
                GameLauncher.App.LogErrorToFile("[AppSettingsWindow] Game settings window already open, skipping");
                return;
            }

            GameLauncher.App.LogErrorToFile("[AppSettingsWindow] Opening game settings for: " + mainWindow.CurrentApp.App?.Title);

            // The current app is copied into a local so it can be passed by ref to the
            // constructor.
            var currentApp = mainWindow.CurrentApp;
            var gameSettingsWindow = new AppSettingsWindow(ref currentApp)
            {
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Height = mainWindow.Bounds.Height,
                Width = mainWindow.Bounds.Width
            };
            // Copying the main window's ViewBox size keeps the dialog's content scale the same as
            // the main window's.
            if (gameSettingsWindow.ViewBox != null && mainWindow.ViewBox != null)
            {
                gameSettingsWindow.ViewBox.Width = mainWindow.ViewBox.Width;
                gameSettingsWindow.ViewBox.Height = mainWindow.ViewBox.Height;
            }
            gameSettingsWindow.ShowDialog(mainWindow);
        }

        /// <summary>
        /// Configures the Cloud Saves panel column. Reveal only when CloudSavesEnabled is set AND
        /// a signed-in user is present. Hidden in guest mode or for apps without cloud saves.
        /// </summary>
        private void SetupCloudSavesPanel()
        {
            // If any of the three named controls is missing, the method returns before touching
            // layout or services.
            if (CloudSavesColumn == null || CloudSavesPanel == null || RootCard == null)
            {
                return;
            }

            // Both services are optional lookups from the app-wide provider. A missing service
            // counts the same as the feature being off.
            var sessionService = GameLauncher.App.ServiceProvider?.GetService(typeof(IUserSessionService)) as IUserSessionService;
            var syncService = GameLauncher.App.ServiceProvider?.GetService(typeof(ICloudSaveSyncService)) as ICloudSaveSyncService;

            var cloudSavesEnabled = _gameInfo?.App?.AddonServicesSettings?.CloudSavesEnabled ?? false;
            // Guest sessions are treated as not signed in, even when they are authenticated.
            var isSignedInUser = sessionService != null && sessionService.IsAuthenticated && !sessionService.IsGuest;
            var serviceAvailable = syncService != null;

            if (!cloudSavesEnabled || !isSignedInUser || !serviceAvailable)
            {
                // Hiding only the column leaves RootCard at the size set in XAML.
                CloudSavesColumn.IsVisible = false;
                return;
            }

            // Two-column RootCard: settings panel on the left (400px fixed) + cloud panel on the
            // right (480px).
            RootCard.Width = 1400;
            // These sizes are applied only when the cloud column is shown, which widens the card
            // to fit the second column.
            RootCard.Height = 780;
            CloudSavesColumn.IsVisible = true;

            // Can be null when there is no main window or environment service. It is handed to the
            // panel view model unchanged.
            var mainAppDirectory = _mainWindow?.GameEnvironmentService?.MainAppDirectory;

            // The panel gets two callbacks that call back into this window. One shows the conflict
            // dialog and the other asks for restore confirmation, so both dialogs are owned by the
            // settings window.
            var cloudSavesViewModel = new CloudSavesPanelViewModel(
                _gameInfo!.App,
                mainAppDirectory,
                syncService!,
                context => CloudSaveConflictDialog.ShowAsync(this, context),
                message => ShowRestoreConfirmationAsync(message));

            CloudSavesPanel.DataContext = cloudSavesViewModel;
        }

        /// <summary>
        /// Shows a warning-style confirm dialog with the localized cloud-saves title and returns
        /// the user's choice as a bool.
        /// </summary>
        private Task<bool> ShowRestoreConfirmationAsync(string message)
        {
            return LauncherConfirmDialog.ShowConfirmAsync(
                this,
                DesktopLocalization.Get(DesktopLocalizationID.Desktop_CloudSaves_Title),
                message,
                LauncherConfirmType.Warning);
        }

        /// <summary>
        /// Commands run in the view model, and these subscriptions carry out the window-side
        /// effects: saving and closing, or checking a beta code.
        /// </summary>
        private void SubscribeToCommands()
        {
            ViewModel.DoneCommand.Subscribe(_ => HandleDoneCommand());
            ViewModel.VerifyBetaCodeCommand.Subscribe(_ => HandleVerifyBetaCodeCommand());
        }

        /// <summary>
        /// Each interaction the view model raises is answered by one handler below, which must set
        /// an output for the context.
        /// </summary>
        private void RegisterInteractions()
        {
            ViewModel.ShowFolderPicker.RegisterHandler(HandleShowFolderPickerAsync);
            ViewModel.ConfirmMoveFiles.RegisterHandler(HandleConfirmMoveFilesAsync);
            ViewModel.ShowError.RegisterHandler(HandleShowErrorAsync);
        }

        /// <summary>
        /// Returns the chosen folder as a local path, or null in three cases: no top level is
        /// available, the user cancels, or the path cannot be read.
        /// </summary>
        private async Task HandleShowFolderPickerAsync(IInteractionContext<Unit, string?> context)
        {
            var topLevel = TopLevel.GetTopLevel(this);
            if (topLevel == null)
            {
                context.SetOutput(null);
                return;
            }

            // Get initial folder path from ViewModel
            string? initialPath = ViewModel.GetInitialFolderPath();
            
            // AllowMultiple is false, so only the first entry of the result is read later.
            var options = new FolderPickerOpenOptions
            {
                Title = $"Select installation location for {_gameInfo?.App?.Title ?? "game"}",
                AllowMultiple = false
            };

            // Set suggested start location if we have a path
            if (!string.IsNullOrEmpty(initialPath))
            {
                // Problems while finding a start location are only logged. The picker still opens,
                // just without a suggested folder.
                try
                {
                    if (Directory.Exists(initialPath))
                    {
                        // Convert path to file:// URI if it's not already one
                        Uri folderUri;
                        if (initialPath.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                        {
                            folderUri = new Uri(initialPath);
                        }
                        else
                        {
                            // Ensure proper file:// URI format
                            // Normalize path separators to forward slashes for URI
                            var normalizedPath = initialPath.Replace("\\", "/");
                            folderUri = new Uri(new Uri("file:///"), normalizedPath);
                        }
                        
                        GameLauncher.App.LogErrorToFile($"[AppSettingsWindow] Trying to open folder picker with URI: {folderUri}");
                        
                        // The storage provider may not resolve the URI, and then it returns null.
                        var startFolder = await topLevel.StorageProvider.TryGetFolderFromPathAsync(folderUri);
                        if (startFolder != null)
                        {
                            options.SuggestedStartLocation = startFolder;
                            GameLauncher.App.LogErrorToFile($"[AppSettingsWindow] Successfully set suggested start location");
                        }
                        else
                        {
                            GameLauncher.App.LogErrorToFile($"[AppSettingsWindow] TryGetFolderFromPathAsync returned null for: {folderUri}");
                        }
                    }
                    else
                    {
                        GameLauncher.App.LogErrorToFile($"[AppSettingsWindow] Initial path does not exist: {initialPath}");
                    }
                }
                catch (Exception ex)
                {
                    GameLauncher.App.LogErrorToFile($"[AppSettingsWindow] Error setting suggested start location: {ex.Message}");
                }
            }

            IReadOnlyList<IStorageFolder> result;
            // An ArgumentException on the first attempt is treated as a bad start location. The
            // second attempt runs with no suggestion, and any exception it throws propagates.
            try
            {
                result = await topLevel.StorageProvider.OpenFolderPickerAsync(options);
            }
            catch (ArgumentException ex)
            {
                // Retry without SuggestedStartLocation to preserve folder picker availability.
                GameLauncher.App.LogErrorToFile($"[AppSettingsWindow] Folder picker failed with SuggestedStartLocation, retrying without it: {ex.Message}");
                options.SuggestedStartLocation = null;
                result = await topLevel.StorageProvider.OpenFolderPickerAsync(options);
            }

            if (result != null && result.Count > 0)
            {
                try
                {
                    var folder = result[0];
                    // On Windows, the Path property returns a file:// URI
                    // We need to convert it to a proper local file path
                    var uri = folder.Path;
                    string path;
                    
                    if (uri.IsAbsoluteUri)
                    {
                        // Convert file:// URI to local path
                        path = uri.LocalPath;
                    }
                    else
                    {
                        // If it's not a URI, try TryGetLocalPath extension method as fallback
                        path = folder.TryGetLocalPath() ?? uri.OriginalString;
                    }
                    
                    context.SetOutput(path);
                }
                catch (Exception ex)
                {
                    GameLauncher.App.LogErrorToFile($"[AppSettingsWindow] Error getting folder path: {ex.Message}");
                    context.SetOutput(null);
                }
            }
            else
            {
                context.SetOutput(null);
            }
        }

        /// <summary>
        /// Shows the move-files window modally over this window, sized to match, and passes its
        /// Result back as the answer to the confirmation.
        /// </summary>
        private async Task HandleConfirmMoveFilesAsync(IInteractionContext<(string sourcePath, string destinationPath), bool> context)
        {
            var (sourcePath, destinationPath) = context.Input;
            var moveWindow = new MoveFilesWindow(sourcePath, destinationPath);
            moveWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            moveWindow.Height = Bounds.Height;
            moveWindow.Width = Bounds.Width;
            // The ViewBox size is copied only when both the move window and the main window have
            // one.
            if (moveWindow.ViewBox != null)
            {
                if (_mainWindow?.ViewBox != null)
                {
                    moveWindow.ViewBox.Width = _mainWindow.ViewBox.Width;
                    moveWindow.ViewBox.Height = _mainWindow.ViewBox.Height;
                }
            }
            await moveWindow.ShowDialog(this);
            context.SetOutput(moveWindow.Result);
        }

        /// <summary>
        /// Tells the user why a chosen location was rejected. The dialog service is used when it
        /// can be resolved, and a window built in code is used otherwise.
        /// </summary>
        private async Task HandleShowErrorAsync(IInteractionContext<string, Unit> context)
        {
            var message = context.Input;
            
            // Try to use the dialog service if available
            if (_mainWindow?.ServiceProvider != null)
            {
                // If the service lookup returns null, control falls through to the hand-built
                // window below.
                var dialogService = _mainWindow.ServiceProvider.GetService(typeof(IDialogService)) as IDialogService;
                if (dialogService != null)
                {
                    await dialogService.ShowMessageAsync("Invalid Location", message);
                    context.SetOutput(Unit.Default);
                    return;
                }
            }
            
            // Fallback: create a simple error dialog
            var errorWindow = new Window
            {
                Title = "Invalid Location",
                Width = 500,
                Height = 200,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                CanResize = false,
                Background = new SolidColorBrush(Color.FromRgb(30, 30, 30))
            };
            
            var content = new StackPanel
            {
                Margin = new Thickness(20),
                Spacing = 20,
                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center
            };
            
            var titleText = new TextBlock
            {
                Text = "Invalid Location",
                FontSize = 18,
                FontWeight = FontWeight.Bold,
                Foreground = Brushes.White,
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center
            };
            content.Children.Add(titleText);
            
            var messageText = new TextBlock
            {
                Text = message,
                FontSize = 14,
                Foreground = Brushes.White,
                TextWrapping = Avalonia.Media.TextWrapping.Wrap,
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center,
                TextAlignment = Avalonia.Media.TextAlignment.Center
            };
            content.Children.Add(messageText);
            
            var okButton = new Button
            {
                Content = "OK",
                Width = 100,
                Height = 35,
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center
            };
            // Closing the window ends the awaited ShowDialog below, and only then is the
            // interaction completed.
            okButton.Click += (s, e) => errorWindow.Close();
            content.Children.Add(okButton);
            
            errorWindow.Content = content;
            await errorWindow.ShowDialog(this);
            context.SetOutput(Unit.Default);
        }

        /// <summary>
        /// Copies the stored app settings into the view model and the cover control, then resolves
        /// the install path. It assumes _gameInfo.App and its AppearanceSettings are not null.
        /// </summary>
        public void UpdateInfo()
        {
            if (_gameInfo == null)
            {
                GameLauncher.App.LogErrorToFile("[GameSettingsWindow] Cannot update info - gameInfo is null");
                return;
            }

            // Update ViewModel with game properties
            ViewModel.DisplayTitle = _gameInfo.App.Title;
            ViewModel.EnableAutomaticUpdates = _gameInfo.AutomaticUpdates;
            ViewModel.UseAdditionalLaunchParameters = _gameInfo.UseAdditionalLaunchArgs;
            // A null argument string becomes empty so the bound text box never gets null.
            ViewModel.AdditionalLaunchParameters = _gameInfo.AdditionalLaunchArgs ?? string.Empty;
            
            // Update UI directly (references are valid after InitializeComponent)
            AppCover.DisplayTitle = _gameInfo.App.Title;
            AppCover.CoverUrl = _gameInfo.App.AppearanceSettings.CoverUrl;
            AppCover.LogoUrl = _gameInfo.App.AppearanceSettings.LogoUrl;
            AppCover.IconUrl = _gameInfo.App.AppearanceSettings.IconUrl;
            AppCover.Subtitle = _gameInfo.App.SubTitle;
            
            // Determine installation path using environment-specific path
            DetermineInstallationPath();
            
            GameLauncher.App.LogErrorToFile("[GameSettingsWindow] Info updated for game: " + _gameInfo.App.Title);
        }

        /// <summary>
        /// Shows the install path for the environment selected in the main window. A null
        /// environment is still passed through to GetFullInstallPathForEnvironment.
        /// </summary>
        private void DetermineInstallationPath()
        {
            var currentEnv = _mainWindow?.GameEnvironmentService?.CurrentSelectedEnvironment;
            string resolvedPath = _gameInfo.GetFullInstallPathForEnvironment(currentEnv);
            
            ViewModel.LocationPath = resolvedPath;
            GameLauncher.App.LogErrorToFile($"[GameSettingsWindow] Determined install path: {resolvedPath}");
            GameLauncher.App.LogErrorToFile($"[GameSettingsWindow] - Environment: {currentEnv?.Name ?? "None"}");
            // This logs only whether the environment carries its own InstallPath; the resolved
            // path above was already logged.
            GameLauncher.App.LogErrorToFile($"[GameSettingsWindow] - Environment has custom path: {!string.IsNullOrEmpty(currentEnv?.InstallPath)}");
        }

        /// <summary>
        /// Logs and records the click, then saves. The Closed handler that runs during Close saves
        /// again.
        /// </summary>
        private void HandleDoneCommand()
        {
            GameLauncher.App.LogErrorToFile("[GameSettingsWindow] Done button clicked");
            AnalyticsService.TrackUiClick("action-app", "save-app-settings", "Save App Settings", appId: _gameInfo?.App?.Id);
            SaveSettingsAndClose();
        }

        private void HandleVerifyBetaCodeCommand()
        {
            AnalyticsService.TrackUiClick("action-app", "verify-beta-code", "Verify Beta Code", appId: _gameInfo?.App?.Id);
            // The code is trimmed before checks and matching, so " ABC " entered by the user
            // matches a stored "abc", because the comparison below ignores case.
            var accessCode = ViewModel.BetaAccessCode.Trim();
            GameLauncher.App.LogErrorToFile("[GameSettingsWindow] Verifying beta code");

            // An empty or blank code shows a red localized prompt and skips the lookup.
            if (string.IsNullOrWhiteSpace(accessCode))
            {
                ViewModel.ShowBetaCodeMessage(DesktopLocalization.Get(DesktopLocalizationID.Desktop_GameSettings_EnterAccessCode), Brushes.Red);
                return;
            }

            if (_mainWindow == null)
            {
                GameLauncher.App.LogErrorToFile("[GameSettingsWindow] MainWindow is null, cannot verify beta code");
                return;
            }

            // Find the environment with this access code
            AppEnvironmentDto? foundEnvironment = null;
            // Only hidden environments of this app that have a non-empty access code can match,
            // and the first match wins.
            foreach (var env in _mainWindow.GameEnvironmentService.Environments)
            {
                if (env.AppId == _gameInfo.App.Id &&
                    env.IsHidden &&
                    !string.IsNullOrEmpty(env.AccessCode) &&
                    env.AccessCode.Equals(accessCode, StringComparison.OrdinalIgnoreCase))
                {
                    foundEnvironment = env;
                    break;
                }
            }

            if (foundEnvironment != null)
            {
                // Success! Unlock the environment for this app
                var envDisplayName = string.IsNullOrEmpty(foundEnvironment.Alias) ? foundEnvironment.Name : foundEnvironment.Alias;
                // Input is disabled after success so the same code cannot be submitted again in
                // this session.
                ViewModel.DisableBetaAccessInput();
                var message = string.Format(DesktopLocalization.Get(DesktopLocalizationID.Desktop_GameSettings_AccessGranted), envDisplayName);
                ViewModel.ShowBetaCodeMessage(message, Brushes.LimeGreen);
                
                // Unlock the environment
                UnlockEnvironment(foundEnvironment);
                
                // Mark that environment was unlocked so we refresh on close (avoids UI freezing)
                _environmentUnlockedDuringSession = true;
                
                // Try to refresh dropdown - if this fails, it will be refreshed on close
                bool hasLeftPanel = _mainWindow?.LeftPanelContainer != null;
                bool hasSelector = _mainWindow?.LeftPanelContainer?.EnvironmentSelectorControl != null;
                GameLauncher.App.LogErrorToFile($"[GameSettingsWindow] PopulateEnvironments attempt - LeftPanelContainer: {hasLeftPanel}, EnvironmentSelectorControl: {hasSelector}");
                // If the selector control is not available yet, the flag set above ensures the
                // Closed handler tries the refresh again.
                if (hasSelector)
                {
                    _mainWindow.LeftPanelContainer.EnvironmentSelectorControl
                        .PopulateEnvironments(_mainWindow.GameEnvironmentService.Environments, _mainWindow, true, _gameInfo);
                    GameLauncher.App.LogErrorToFile($"[GameSettingsWindow] PopulateEnvironments called successfully from unlock handler");
                }
                else
                {
                    GameLauncher.App.LogErrorToFile($"[GameSettingsWindow] WARNING: Could not refresh dropdown immediately - controls not available. Will retry on window close.");
                }
                
                // Also try refreshing hidden environments check after a delay
                Task.Delay(5000).ContinueWith(_ => Dispatcher.UIThread.InvokeAsync(() => CheckForHiddenEnvironments()));
                
                GameLauncher.App.LogErrorToFile($"[GameSettingsWindow] Beta code verified successfully for environment: {envDisplayName}");
            }
            else
            {
                ViewModel.ShowBetaCodeMessage(DesktopLocalization.Get(DesktopLocalizationID.Desktop_GameSettings_InvalidAccessCode), Brushes.Red);
                GameLauncher.App.LogErrorToFile("[GameSettingsWindow] Invalid beta code entered");
            }
        }

        /// <summary>
        /// Writes the view model's values into the shared AppInfo, saves, and closes. If there is
        /// no AppInfo, it just closes.
        /// </summary>
        private void SaveSettingsAndClose()
        {
            if (_gameInfo == null)
            {
                GameLauncher.App.LogErrorToFile("[GameSettingsWindow] Cannot save settings - gameInfo is null");
                Close();
                return;
            }

            // Update the game info with the selected values
            _gameInfo.AutomaticUpdates = ViewModel.EnableAutomaticUpdates;
            _gameInfo.UseAdditionalLaunchArgs = ViewModel.UseAdditionalLaunchParameters;
            _gameInfo.AdditionalLaunchArgs = ViewModel.AdditionalLaunchParameters;
            
            // Save the updated game info directly to preserve UnlockedEnvironmentIds
            _mainWindow?.GameLibraryService.SaveGamesInfo();
            
            GameLauncher.App.LogErrorToFile("[GameSettingsWindow] Settings saved successfully");
            Close();
        }

        /// <summary>
        /// Runs however the window closes, not only through Done, so the flags and launch arguments
        /// are always written back and saved. It also unregisters from localization first, before
        /// anything else can return early.
        /// </summary>
        private void GameSettingsWindow_Closed(object sender, EventArgs e)
        {
            LocalizationManager.Unregister(this);

            if (_gameInfo == null)
            {
                GameLauncher.App.LogErrorToFile("[GameSettingsWindow] Window closed - gameInfo is null");
                return;
            }

            // Update the game info with current ViewModel values before cleanup
            _gameInfo.AutomaticUpdates = ViewModel.EnableAutomaticUpdates;
            _gameInfo.UseAdditionalLaunchArgs = ViewModel.UseAdditionalLaunchParameters;
            _gameInfo.AdditionalLaunchArgs = ViewModel.AdditionalLaunchParameters;

            // Save the install path for the current environment if it changed
            var currentEnv = _mainWindow?.GameEnvironmentService?.CurrentSelectedEnvironment;
            // The install path is stored only when an environment is selected and a non-empty path
            // is shown. It is also stored only when that path differs, ignoring case, from the one
            // currently resolved, so C:\Games and c:\games count as the same.
            if (currentEnv != null && !string.IsNullOrEmpty(ViewModel.LocationPath))
            {
                string existingEnvPath = _gameInfo.GetFullInstallPathForEnvironment(currentEnv);
                if (!string.Equals(ViewModel.LocationPath, existingEnvPath, StringComparison.OrdinalIgnoreCase))
                {
                    // The path is stored per environment, and the main app directory is then
                    // recomputed from the updated AppInfo.
                    _gameInfo.SetInstallPathForEnvironment(currentEnv, ViewModel.LocationPath);
                    _mainWindow.GameEnvironmentService.UpdateMainAppDirectory(_gameInfo); // the folder PLAY launches from
                    GameLauncher.App.LogErrorToFile($"[GameSettingsWindow] Install path updated for environment '{currentEnv.Name}' to: {ViewModel.LocationPath}");
                }
            }
            
            // Save the updated game info directly to preserve UnlockedEnvironmentIds
            _mainWindow?.GameLibraryService.SaveGamesInfo();
            
            GameLauncher.App.LogErrorToFile("[GameSettingsWindow] Window closed - settings saved");
            
            // Refresh environment dropdown at background priority to let UI responsiveness settle
            // This avoids heavy work during window close animation
            // This ensures it happens even if the dropdown wasn't ready when entering the beta code
            if (_environmentUnlockedDuringSession)
            {
                // The refresh is posted at Background priority, so it runs after the close has
                // been handled. Any exception inside it is logged and swallowed.
                Dispatcher.UIThread.Post(() =>
                {
                    try
                    {
                        if (_mainWindow?.LeftPanelContainer?.EnvironmentSelectorControl != null &&
                            _mainWindow?.GameEnvironmentService != null)
                        {
                            _mainWindow.LeftPanelContainer.EnvironmentSelectorControl
                                .PopulateEnvironments(_mainWindow.GameEnvironmentService.Environments, _mainWindow, true, _gameInfo);
                            GameLauncher.App.LogErrorToFile("[GameSettingsWindow] Environment dropdown refreshed successfully on window close");
                        }
                        else
                        {
                            GameLauncher.App.LogErrorToFile("[GameSettingsWindow] WARNING: Could not refresh environment dropdown on close - controls null");
                        }
                    }
                    catch (Exception ex)
                    {
                        GameLauncher.App.LogErrorToFile($"[GameSettingsWindow] Error refreshing environment dropdown on close: {ex.Message}");
                    }
                }, DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// Shows the Private Betas panel only while at least one hidden environment of this app has
        /// an access code and is not yet in UnlockedEnvironmentIds. The loop stops at the first
        /// such environment.
        /// </summary>
        private void CheckForHiddenEnvironments()
        {
            if (_mainWindow == null || _gameInfo == null)
            {
                GameLauncher.App.LogErrorToFile("[GameSettingsWindow] Cannot check for hidden environments - mainWindow or gameInfo is null");
                return;
            }

            bool hasHiddenEnvironments = false;

            foreach (var env in _mainWindow.GameEnvironmentService.Environments)
            {
                if (env.AppId == _gameInfo.App.Id && env.IsHidden && !string.IsNullOrEmpty(env.AccessCode))
                {
                    // Check if this environment is already unlocked
                    bool isUnlocked = _gameInfo.UnlockedEnvironmentIds != null && 
                                    _gameInfo.UnlockedEnvironmentIds.Contains(env.Id);

                    if (!isUnlocked)
                    {
                        hasHiddenEnvironments = true;
                        break; // Found a locked hidden environment, no need to check more
                    }
                }
            }

            // Show/hide the Private Betas panel based on whether there are locked environments
            ViewModel.PrivateBetasPanelVisible = hasHiddenEnvironments;

            GameLauncher.App.LogErrorToFile($"[GameSettingsWindow] Hidden environments check: {hasHiddenEnvironments}");
        }

        /// <summary>
        /// Removes a trailing environment folder name from a path. Example: "C:\Games\Game-Beta\"
        /// with "Game-Beta" is trimmed to "C:\Games\Game-Beta", matches the suffix, loses its last
        /// 9 characters, and is trimmed again to "C:\Games".
        /// </summary>
        private string ExtractBasePathFromFullPath(string fullPath, string environmentName)
        {
            // Remove environment name suffix from full path to get base folder path
            // e.g., "C:\Games\Game-Beta" -> "C:\Games" (if environment is "Game-Beta")
            if (string.IsNullOrEmpty(fullPath) || string.IsNullOrEmpty(environmentName))
            {
                // Empty input comes back exactly as given, without trimming.
                return fullPath;
            }

            // The full path contains the environment path as a suffix
            // We need to remove this suffix to get the base folder path
            string normalizedPath = fullPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            
            if (normalizedPath.EndsWith(Path.DirectorySeparatorChar + environmentName, StringComparison.OrdinalIgnoreCase) ||
                normalizedPath.EndsWith(environmentName, StringComparison.OrdinalIgnoreCase))
            {
                // Remove the environment path suffix
                string basePath = normalizedPath.Substring(0, normalizedPath.Length - environmentName.Length);
                basePath = basePath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                return basePath;
            }
            
            // If we can't extract it, return the trimmed path as-is
            return normalizedPath;
        }

        /// <summary>
        /// Adding an id is idempotent. Saving, logging and the analytics event happen only the
        /// first time a given environment id is added.
        /// </summary>
        private void UnlockEnvironment(AppEnvironmentDto environment)
        {
            if (_gameInfo == null)
            {
                GameLauncher.App.LogErrorToFile("[GameSettingsWindow] Cannot unlock environment - gameInfo is null");
                return;
            }

            // Initialize UnlockedEnvironmentIds if null
            if (_gameInfo.UnlockedEnvironmentIds == null)
            {
                // Creates the list on first unlock so the Contains check below never runs on null.
                _gameInfo.UnlockedEnvironmentIds = new List<long>();
            }

            // Add this environment ID to the unlocked list if not already present
            if (!_gameInfo.UnlockedEnvironmentIds.Contains(environment.Id))
            {
                _gameInfo.UnlockedEnvironmentIds.Add(environment.Id);
                
                // Save the updated game info
                _mainWindow?.GameLibraryService.SaveGamesInfo();

                GameLauncher.App.LogErrorToFile($"[GameSettingsWindow] Environment '{environment.Name}' (ID: {environment.Id}) unlocked for app {_gameInfo.App.Id}");

                // Private beta unlocked from a specific in-app entry point
                AnalyticsService.TrackAppEvent(_gameInfo.App.Id, GameLauncher.Models.Analytics.AppEventType.EnvironmentUnlocked,
                    _gameInfo.App.Title ?? string.Empty, entityId: environment.Id, detail: environment.Name);
            }
        }

        /// <summary>
        /// Part of ILocalizable, since the window registers with LocalizationManager in its
        /// constructor. It reapplies the current flow direction and rebuilds the title as "&lt;app
        /// title&gt; - &lt;localized Settings&gt;", using "Game" when there is no title. Errors are
        /// logged and not rethrown.
        /// </summary>
        public void RefreshLocalization()
        {
            try
            {
                FlowDirection = DesktopLocalization.CurrentFlowDirection;
                Title = $"{_gameInfo?.App?.Title ?? "Game"} - {DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_Settings)}";
                GameLauncher.App.LogErrorToFile($"[AppSettingsWindow] RefreshLocalization completed - FlowDirection: {FlowDirection}");
            }
            catch (Exception ex)
            {
                GameLauncher.App.LogErrorToFile($"[AppSettingsWindow] Error in RefreshLocalization: {ex.Message}");
            }
        }

    }
}
