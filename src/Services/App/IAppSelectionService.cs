/*
 * Contract for choosing the current game, either directly or automatically from a library manager.
 * It raises events on selection and on status restore and keeps the current and previous game.
 */
using GameLauncher.Models.App;
using GameLauncher.Models.App.Interfaces;

namespace GameLauncher.Services.App;

public interface IAppSelectionService
{
    event EventHandler<AppInfo> GameSelected;
    event EventHandler<AppInfo> GameStatusRestored;

    Task SelectGameAsync(AppInfo appInfo);
    Task AutoSelectGameAsync(IAppLibraryManager gameLibrary);
    void UpdateSelectedGameStatus();

    bool HasAutoVerifiedCurrentGame { get; set; }
    AppInfo CurrentGame { get; }
    AppInfo PreviousGame { get; }
    AppEnvironmentDto CurrentEnvironment { get; }
}
