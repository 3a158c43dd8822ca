/*
 * Contracts for the managers behind the game library window. They launch the current game and
 * report whether it runs, load, save and add AppInfo entries, and drive the play button and
 * download UI from each app's status. They also refresh app data and builds from the manifest or
 * the server, with an optional maximum age. The launch, library and status managers take the main
 * window through SetMainWindow; the utility manager does not.
 */
using GameLauncher.Models.Downloads;
using GameLauncher.Models.Patcher.Manifest;
using GameLauncher.ViewModels;

namespace GameLauncher.Models.App.Interfaces;

public interface IAppLaunchManager
{
    void SetMainWindow(MainWindow mainWindow, MainWindowViewModel viewModel);
    Task HandlePlayButtonClickAsync();
    bool IsGameRunning { get; }
    long? CurrentPlayingGameId { get; }
    void OnVerificationComplete();
}

public interface IAppLibraryManager
{
    List<AppInfo> AvailableGames { get; }
    AppInfo CurrentApp { get; set; }
    void SetMainWindow(MainWindow mainWindow);
    Task LoadGamesInfoAsync();
    void SaveGamesInfo();
    void AddGame(AppInfo appInfo);
    void UpdateCategoryListsCount();
    void PopulateFavoriteGamesSection();
}

public interface IAppStatusManager
{
    void SetMainWindow(MainWindow mainWindow, MainWindowViewModel viewModel);
    void ResetPlayButtonToChecking();
    void RestoreGameStatus(AppInfo appInfo);
    bool TryStartUpdateForNewerBuild(AppInfo appInfo);
    void HideDownloadProgressUI();
    void EnsureDownloadUIHiddenForOtherGames();
    void UpdateGameStatus();
    void RefreshPlayButtonLanguage();
}

public interface IAppUtilityManager
{
    Task RefreshAppDataFromManifestAsync(AppInfo appInfo);
    Task<bool> RefreshAppBuildsFromServerAsync(AppInfo appInfo, TimeSpan? maxAge = null);

    Task AutoRefreshInstallationPathAsync(AppInfo appInfo);
    Task ShowGameInExplorerAsync(AppInfo appInfo);
}
