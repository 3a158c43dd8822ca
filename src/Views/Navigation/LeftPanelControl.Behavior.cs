using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using GameLauncher.ViewModels.Navigation;
using GameLauncher.ViewModels.UI;
using GameLauncher.Services.Analytics;
using GameLauncher.Models.App;
using GameLauncher.Services.App;
using GameLauncher.Localization;
using GameLauncher.Views.UI;
using GameLauncher.Controls;
using GameLauncher.Views.App;
using Projektanker.Icons.Avalonia;
using ReactiveUI;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AvaloniaBrireTro.Helpers;

namespace GameLauncher.Views.Navigation;

using App = global::GameLauncher.App;

public partial class LeftPanelControl : UserControl, ILocalizable
{
    private readonly LeftPanelViewModel _viewModel;
    /// <summary>
    /// Null until SetMainWindow is called; the locate and cloud-save handlers tolerate null but do
    /// little without it.
    /// </summary>
    private MainWindow _mainWindow;
    
    // Available UI Components
    public EnvironmentSelectorControl EnvironmentSelectorControl => EnvironmentSelector;
    public LiveStatusControl LiveStatusAbovePlayButtonControl => LiveStatusAbovePlayButton;
    public PlayButtonControl PlayButtonControl => playButtonControl;
    public AppSettingsDropdown AppSettingsDropdownControl => AppSettingsDropdownButton;
    public Image LogoImage => GameLogoImage;
    public Grid ButtonsGrid => Buttons;
    
    /// <summary>
    /// Anchored bottom action bar holding the settings menu, play button and download slot.
    /// Defaults to the XAML content but more specialized routes can detach it during navigation.
    /// </summary>
    public StackPanel BottomActionBarPanel => BottomActionBar;

    /// <summary>
    /// Inline download progress bar.
    /// </summary>
    public HorizontalProgressBarControl HorizontalProgressBarControl => HorizontalProgressBar;

    /// <summary>
    /// Registers for localization updates; the matching Unregister runs when the control leaves the
    /// logical tree.
    /// </summary>
    public LeftPanelControl()
    {
        InitializeComponent();
        LocalizationManager.Register(this);

        // Load game logo image
        LoadGameLogoImage();

        // The view model has to exist before RefreshLocalization, which dereferences it.
        _viewModel = new LeftPanelViewModel();
        DataContext = _viewModel;

        // Apply initial localization
        RefreshLocalization();
    }

    /// <summary>
    /// Any load failure is written to the console and the logo stays empty; construction continues.
    /// </summary>
    private void LoadGameLogoImage()
    {
        try
        {
            // Load the game logo image from Assets folder
            var logoImage = AvaloniaBrireTro.Helpers.ImageHelper.LoadFromResource("/Assets/Images/Examples/example_logo_game_launcher.png");
            if (GameLogoImage != null)
            {
                GameLogoImage.Source = logoImage;
            }
        }
        catch (Exception ex)
        {
            // Report image loading errors to the console
            Console.WriteLine($"Failed to load game logo image: {ex.Message}");
        }
    }

    #region UI Component Event Handlers
    
    private void lbl_Webpage_PointerPressed(object sender, PointerPressedEventArgs e)
    {
        WebpageClicked?.Invoke(sender, e);
    }

    private void lbl_PatchNotes_PointerPressed(object sender, PointerPressedEventArgs e)
    {
        PatchNotesClicked?.Invoke(sender, e);
    }
    
    /// <summary>
    /// Both the folder icon and the label route here. The click is tracked and LocateGameClicked
    /// raised before the picker opens, so subscribers run even if the user then cancels. Being
    /// async void, it relies on HandleLocateGameAsync catching its own exceptions.
    /// </summary>
    private async void LocateTheGame_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        AnalyticsService.TrackUiClick("action-app", "locate-game", "Locate Game", appId: _mainWindow?.CurrentApp?.App?.Id);

        // Fire the event (for any external subscribers)
        LocateGameClicked?.Invoke(sender, e);

        // Handle locate game directly with folder picker
        await HandleLocateGameAsync();
    }

    /// <summary>
    /// Opens a folder picker to let the user locate the game installation.
    /// </summary>
    private async Task HandleLocateGameAsync()
    {
        try
        {
            // Each early return logs and leaves install state untouched.
            if (_mainWindow == null)
            {
                App.LogErrorToFile("[LeftPanelControl] Cannot locate game - MainWindow is null");
                return;
            }

            var gameInfo = _mainWindow.CurrentApp;
            if (gameInfo == null)
            {
                App.LogErrorToFile("[LeftPanelControl] Cannot locate game - CurrentApp is null");
                return;
            }

            // Environment may be null. The path is then stored against a null environment, and the
            // installed flag and date are not set.
            var environment = _mainWindow.GameEnvironmentService?.CurrentSelectedEnvironment;
            var gameTitle = gameInfo.App?.Title ?? "game";

            App.LogErrorToFile($"[LeftPanelControl] Opening folder picker to locate game: {gameTitle}");

            var topLevel = TopLevel.GetTopLevel(this);
            if (topLevel == null)
            {
                App.LogErrorToFile("[LeftPanelControl] Cannot locate game - TopLevel is null");
                return;
            }

            // Open folder picker
            var folderPickerOptions = new FolderPickerOpenOptions
            {
                Title = $"Select installation folder for {gameTitle}",
                AllowMultiple = false
            };

            var result = await topLevel.StorageProvider.OpenFolderPickerAsync(folderPickerOptions);

            // A cancelled picker yields an empty list; nothing is changed or saved.
            if (result == null || result.Count == 0)
            {
                App.LogErrorToFile("[LeftPanelControl] Folder picker cancelled");
                return;
            }

            // AllowMultiple is false, so only the first entry is used.
            var selectedPath = result[0].Path.LocalPath;
            App.LogErrorToFile($"[LeftPanelControl] User selected path: {selectedPath}");

            // Protected folders are rejected before any subfolder search, so no candidate path
            // under them is checked.
            if (AppInfo.IsProtectedPath(selectedPath))
            {
                App.LogErrorToFile($"[LeftPanelControl] Protected path rejected: {selectedPath}");
                await ShowProtectedPathErrorAsync();
                return;
            }

            // Find the actual installation path by searching within the selected folder
            var installPath = FindValidInstallationPath(selectedPath, gameInfo, environment);

            // Null means none of the candidate folders passed IsValidGameInstallation; nothing is
            // saved and the user gets a dialog.
            if (string.IsNullOrEmpty(installPath))
            {
                App.LogErrorToFile($"[LeftPanelControl] No valid game installation found at or under: {selectedPath}");
                await ShowInvalidInstallationErrorAsync(gameTitle);
                return;
            }

            App.LogErrorToFile($"[LeftPanelControl] Valid game installation found at: {installPath}");

            // Save the found installation path
            var savedPath = installPath;
            // Order matters: the path and installed flag are set, then SaveGamesInfo persists
            // both, and only then is UpdateMainAppDirectory called. It reads the stored path,
            // which the Play button uses, and the status refresh comes last so it sees the new
            // directory.
            gameInfo.SetInstallPathForEnvironment(environment, savedPath);

            // Mark the environment as installed
            if (environment != null)
            {
                environment.IsInstalled = true;
                // Local time, not UTC.
                environment.InstallDate = DateTime.Now;
                App.LogErrorToFile($"[LeftPanelControl] Environment '{environment.Name}' marked as installed");
            }

            // Save the games info
            _mainWindow.GameLibraryService?.SaveGamesInfo();

            App.LogErrorToFile($"[LeftPanelControl] Installation path set to: {savedPath}");

            // Now call the environment service to update main directory
            // This will update MainAppDirectory which the Play button uses
            _mainWindow.GameEnvironmentService?.UpdateMainAppDirectory(gameInfo);
            App.LogErrorToFile($"[LeftPanelControl] MainAppDirectory updated to: {_mainWindow.GameEnvironmentService?.MainAppDirectory}");

            // Trigger status update to refresh the UI
            _mainWindow.GameStatusManager?.UpdateGameStatus();
            App.LogErrorToFile("[LeftPanelControl] Game status update triggered");
            
            if (gameInfo.App != null)
            {
                var installedAppId = gameInfo.App.Id;
                var installedBuild = InstalledVersionReader.GetInstalledBuild(savedPath);
                // Build and context read from the selected folder take precedence; the
                // environment's values are only a fallback, and both may end up null.
                var installOrigin = installedBuild.BuildId ?? environment?.AppBuildId;
                var installContext = installedBuild.BranchVersion ?? environment?.CustomVersion;

                // Locating a folder sends both an install-finish and a play-start event for the
                // same app and origin.
                AnalyticsService.TrackAppEvent(
                    installedAppId,
                    (int)GameLauncher.Models.Analytics.AppEventType.InstallCompleted,
                    gameTitle, installOrigin, installContext);
                AnalyticsService.TrackAppEvent(
                    installedAppId,
                    (int)GameLauncher.Models.Analytics.AppEventType.FirstLaunch,
                    gameTitle, installOrigin, installContext);
            }
        }
        catch (Exception ex)
        {
            // Only the message is logged; the user sees no dialog, and any steps already done
            // before the failure stay applied.
            App.LogErrorToFile($"[LeftPanelControl] Error locating game: {ex.Message}");
        }
    }

    /// <summary>
    /// Finds a valid game installation path by searching within the selected folder.
    /// Checks multiple possible locations: selected path, subfolder with environment name, subfolder with app ID.
    /// </summary>
    private string? FindValidInstallationPath(string selectedPath, AppInfo appInfo, AppEnvironmentDto? environment)
    {
        // Candidates are tried in a fixed order and the first valid one wins. For "D:\Games\X\"
        // with environment "Production" and app id 1 the checks are D:\Games\X,
        // D:\Games\X\Production, D:\Games\X\1\Production, then D:\Games\X\1.
        if (string.IsNullOrEmpty(selectedPath))
            return null;
            
        // Normalize the input path (remove trailing slash)
        selectedPath = selectedPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        
        // Without a selected environment the subfolder name falls back to "Production".
        var envName = environment?.Name ?? "Production";
        // With no App the id is empty and both app-id candidates are skipped.
        var appId = appInfo.App?.Id.ToString() ?? "";
        
        App.LogErrorToFile($"[LeftPanelControl.FindValidInstallationPath] Checking: {selectedPath}");
        
        // 1. Check if selected path itself is a valid installation (game executable is directly in this folder)
        if (appInfo.IsValidGameInstallation(selectedPath))
        {
            App.LogErrorToFile($"[LeftPanelControl.FindValidInstallationPath] Found at selected path");
            return selectedPath;
        }
        
        // 2. Check if environment name subfolder exists and is valid (e.g., /Games/EvmeRo/Production/)
        var envPath = Path.Combine(selectedPath, envName);
        if (Directory.Exists(envPath) && appInfo.IsValidGameInstallation(envPath))
        {
            App.LogErrorToFile($"[LeftPanelControl.FindValidInstallationPath] Found at {envPath}");
            return envPath;
        }
        
        // 3. Check if app ID subfolder exists (e.g., /Games/EvmeRo/1/Production/)
        if (!string.IsNullOrEmpty(appId))
        {
            var appIdPath = Path.Combine(selectedPath, appId, envName);
            if (Directory.Exists(appIdPath) && appInfo.IsValidGameInstallation(appIdPath))
            {
                App.LogErrorToFile($"[LeftPanelControl.FindValidInstallationPath] Found at {appIdPath}");
                return appIdPath;
            }
            
            // Also check without environment name
            var appIdOnlyPath = Path.Combine(selectedPath, appId);
            if (Directory.Exists(appIdOnlyPath) && appInfo.IsValidGameInstallation(appIdOnlyPath))
            {
                App.LogErrorToFile($"[LeftPanelControl.FindValidInstallationPath] Found at {appIdOnlyPath}");
                return appIdOnlyPath;
            }
        }
        
        App.LogErrorToFile($"[LeftPanelControl.FindValidInstallationPath] No valid installation found");
        return null;
    }

    /// <summary>
    /// Shows an error dialog when the selected folder is not a valid game installation.
    /// </summary>
    private async Task ShowInvalidInstallationErrorAsync(string gameTitle)
    {
        try
        {
            // If MainWindow, its service provider or the dialog service is missing, nothing is
            // shown and no error is logged.
            var dialogService = _mainWindow?.ServiceProvider?.GetService(typeof(GameLauncher.Services.Dialog.IDialogService)) as GameLauncher.Services.Dialog.IDialogService;
            if (dialogService != null)
            {
                await dialogService.ShowMessageAsync(
                    $"The selected folder does not contain a valid installation of {gameTitle}.\n\n" +
                    "Please select the folder where the game is installed.",
                    "Invalid Installation");
            }
        }
        catch (Exception ex)
        {
            App.LogErrorToFile($"[LeftPanelControl] Error showing dialog: {ex.Message}");
        }
    }

    private async Task ShowProtectedPathErrorAsync()
    {
        try
        {
            var dialogService = _mainWindow?.ServiceProvider?.GetService(typeof(GameLauncher.Services.Dialog.IDialogService)) as GameLauncher.Services.Dialog.IDialogService;
            if (dialogService != null)
            {
                await dialogService.ShowMessageAsync(
                    "The selected folder is a protected system directory and cannot be used for game installation.\n\n" +
                    "Please select a different folder (e.g., D:\\Games or C:\\Users\\YourName\\Games).",
                    "Protected Directory");
            }
        }
        catch (Exception ex)
        {
            App.LogErrorToFile($"[LeftPanelControl] Error showing protected path dialog: {ex.Message}");
        }
    }

    /// <summary>
    /// Builds the proper installation path based on the folder pattern.
    /// If the user selects the .../app_id/Production folder (already includes subfolder), returns it as-is.
    /// If the user selects a custom path, translates it to the full pattern with environment and app_id subfolders.
    /// </summary>
    private string BuildInstallPath(string selectedPath, AppInfo gameInfo, AppEnvironmentDto? environment)
    {
        if (string.IsNullOrEmpty(selectedPath))
            return selectedPath;
            
        // Normalize the input path (remove trailing slash)
        selectedPath = selectedPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            
        var envName = environment?.Name ?? "Production";
        var appId = gameInfo.App?.Id.ToString() ?? "";
        
        App.LogErrorToFile($"[LeftPanelControl.BuildInstallPath] Input: {selectedPath}");
        App.LogErrorToFile($"[LeftPanelControl.BuildInstallPath] Environment: {envName}, AppId: {appId}");
        
        // Check if the selected path already ends with the environment subfolder
        // This happens when IsValidGameInstallation returns true for a path ending in /Production
        if (selectedPath.EndsWith(Path.DirectorySeparatorChar + envName, StringComparison.OrdinalIgnoreCase) ||
            selectedPath.EndsWith(envName, StringComparison.OrdinalIgnoreCase))
        {
            // Remove the environment subfolder from the path to get the app_id path
            selectedPath = selectedPath.Substring(0, selectedPath.Length - envName.Length).TrimEnd(Path.DirectorySeparatorChar);
            App.LogErrorToFile($"[LeftPanelControl.BuildInstallPath] After removing env: {selectedPath}");
        }
        
        // Check if the path already ends with app_id
        if (selectedPath.EndsWith(Path.DirectorySeparatorChar + appId, StringComparison.OrdinalIgnoreCase) ||
            selectedPath.EndsWith(appId, StringComparison.OrdinalIgnoreCase))
        {
            App.LogErrorToFile($"[LeftPanelControl.BuildInstallPath] Path already has AppId, result: {selectedPath}");
            return selectedPath;
        }
        
        // User selected a custom path - they selected a base folder where the game should be
        // We need to create the app_id subfolder inside it
        var appIdPath = Path.Combine(selectedPath, appId);
        if (Directory.Exists(appIdPath))
        {
            // App ID subfolder already exists
            App.LogErrorToFile($"[LeftPanelControl.BuildInstallPath] Found AppId subfolder, result: {appIdPath}");
            return appIdPath;
        }
        else
        {
            // Just return the selected path - we'll create the subfolder structure if needed
            App.LogErrorToFile($"[LeftPanelControl.BuildInstallPath] Custom path (no AppId), result: {selectedPath}");
            return selectedPath;
        }
    }

    // Event for environment selection changed
    public event System.EventHandler<Avalonia.Controls.SelectionChangedEventArgs>? EnvironmentSelectionChanged;

    private void EnvironmentSelector_EnvironmentSelectionChanged(object? sender, Avalonia.Controls.SelectionChangedEventArgs e)
    {
        EnvironmentSelectionChanged?.Invoke(sender, e);
    }

    // Event for game settings menu
    public event System.EventHandler<Avalonia.Interactivity.RoutedEventArgs>? GameSettingsClicked;

    private void EnvironmentSelector_GameSettingsClicked(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        GameSettingsClicked?.Invoke(sender, e);
    }
    
    private void CloudSavesIndicator_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        AnalyticsService.TrackUiClick("action-app", "cloud-saves-indicator", "Cloud Saves Indicator", appId: _mainWindow?.CurrentApp?.App?.Id);

        // Marked handled so the press does not bubble to parent elements.
        AppSettingsWindow.ShowFor(_mainWindow);
        e.Handled = true;
    }
    
    /// <summary>
    /// Must be called before the locate and cloud-save handlers can act on the current app.
    /// </summary>
    public void SetMainWindow(MainWindow mainWindow)
    {
        _mainWindow = mainWindow;
        
        // Pass MainWindow to AppLinksControl for status updates
        AppLinks?.SetMainWindow(mainWindow);
        
        // Bind the LinksScrollViewer MaxHeight to AppLinksViewModel.LinksMaxHeight for dynamic sizing
        if (AppLinks?.DataContext is AppLinksViewModel appLinksVm && LinksScrollViewer != null)
        {
            // Replaces the fixed MaxHeight of 280 from XAML with the value tracked from the links
            // view model. This only happens if AppLinks already has an AppLinksViewModel as
            // DataContext when this is called.
            LinksScrollViewer.Bind(
                Layoutable.MaxHeightProperty,
                appLinksVm.WhenAnyValue(x => x.LinksMaxHeight));
        }
    }
    
    #endregion

    /// <summary>
    /// Detaches the anchored bottom action bar so a route can host its own action elements in place of the shared ones.
    /// Returns the panel so the caller can move it into another container and repoint the corresponding fields.
    /// The detached panel keeps the panel's view model as its DataContext.
    /// </summary>
    public StackPanel? DetachBottomActionBar()
    {
        // Null when the named element was not created by the XAML loader.
        if (BottomActionBar == null)
        {
            return null;
        }

        // A second call finds no parent Panel and returns null, so callers must keep the panel
        // from the first call.
        if (BottomActionBar.Parent is not Panel parentPanel)
        {
            return null;
        }

        parentPanel.Children.Remove(BottomActionBar);
        // Once removed from its parent the bar no longer inherits DataContext, so it is set
        // locally to keep its bindings on this view model wherever the caller moves it.
        BottomActionBar.DataContext = _viewModel;

        return BottomActionBar;
    }

    /// <summary>
    /// Re-forces visibility on AppLinksControl and its links.
    /// </summary>
    public void RefreshAppLinksVisibility()
    {
        AppLinks?.RefreshVisibility();
    }

    public void RefreshLocalization()
    {
        // Flow direction follows the current localization, for example right-to-left languages.
        FlowDirection = DesktopLocalization.CurrentFlowDirection;
        _viewModel.RefreshLocalization();
        // These properties pass through to the view model, so change is raised here for bindings
        // on the control itself.
        OnPropertyChanged(nameof(AlreadyInstalledText));
        OnPropertyChanged(nameof(LocateTheGameText));
        EnvironmentSelector?.RefreshLocalization();
        AppLinks?.RefreshLocalization();
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    public event System.EventHandler<PointerPressedEventArgs>? WebpageClicked;
    public event System.EventHandler<PointerPressedEventArgs>? PatchNotesClicked;
    public event System.EventHandler<PointerPressedEventArgs>? LocateGameClicked;

    public string AlreadyInstalledText => _viewModel.AlreadyInstalledText;
    public string LocateTheGameText => _viewModel.LocateTheGameText;


    protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    protected override void OnDetachedFromLogicalTree(Avalonia.LogicalTree.LogicalTreeAttachmentEventArgs e)
    {
        base.OnDetachedFromLogicalTree(e);
        LocalizationManager.Unregister(this);
    }
}
