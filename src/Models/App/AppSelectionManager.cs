/*
 * Gives the app one shared entry point for choosing the current game. Initialize builds a
 * selection service and its helpers (environment, visuals, status and utility managers) around the
 * main window, and it needs the window's library service and an IAppExecutionService to exist
 * already. Until Initialize succeeds, the read-only properties return null, status updates do
 * nothing and SelectGameAsync throws. GameSelected and GameStatusRestored are re-raised from the
 * inner service.
 */
using GameLauncher.Models.App.Interfaces;
using GameLauncher.Models.Patcher;
using GameLauncher.Services.App;
using System;
using System.Threading.Tasks;

namespace GameLauncher.Models.App;

public class AppSelectionManager
{
    private static AppSelectionManager? _instance;
    private static readonly object _lock = new();

    /// <summary>
    /// The lock is taken only while no instance exists, and ??= inside it stops two threads that
    /// both saw null from each creating one.
    /// </summary>
    public static AppSelectionManager Instance
    {
        get
        {
            if (_instance == null)
            {
                lock (_lock)
                {
                    _instance ??= new AppSelectionManager();
                }
            }
            return _instance;
        }
    }

    private MainWindow? _mainWindow;
    /// <summary>
    /// Null until Initialize succeeds, and its presence is what marks the manager as initialized.
    /// </summary>
    private IAppSelectionService? _gameSelectionService;

    public AppInfo? CurrentGame => _gameSelectionService?.CurrentGame;
    public AppInfo? PreviousGame => _gameSelectionService?.PreviousGame;
    public AppEnvironmentDto? CurrentEnvironment => _gameSelectionService?.CurrentEnvironment;

    public event EventHandler<AppInfo?>? GameSelected;
    public event EventHandler<AppEnvironmentDto?>? EnvironmentLoaded;
    public event EventHandler<AppInfo?>? GameVisualsUpdated;
    public event EventHandler<AppInfo?>? GameStatusRestored;

    private AppSelectionManager()
    {
        GameLauncher.App.LogErrorToFile("GameSelectionManager: Initialized");
    }

    /// <summary>
    /// Only the first successful call takes effect; later calls are ignored even with a different window.
    /// </summary>
    public void Initialize(MainWindow mainWindow)
    {
        if (_gameSelectionService != null)
        {
            GameLauncher.App.LogErrorToFile("GameSelectionManager: Already initialized, skipping re-initialization");
            return;
        }

        // If either lookup below throws, the service stays null, so a later Initialize call can
        // try again.
        _mainWindow = mainWindow ?? throw new ArgumentNullException(nameof(mainWindow));

        IAppLibraryManager gameLibraryService = (mainWindow.GameLibraryService ?? throw new InvalidOperationException("GameLibraryManager must be initialized before GameSelectionManager"));
        IAppExecutionService gameExecutionService = ((mainWindow.ServiceProvider?.GetService(typeof(IAppExecutionService)) as IAppExecutionService) ?? throw new InvalidOperationException("AppExecutionService must be initialized before GameSelectionManager"));

        // One utility manager instance is shared by the environment manager and the selection
        // service.
        AppUtilityManager appUtilityManager = new AppUtilityManager();
        AppEnvironmentManager environmentService = new AppEnvironmentManager(mainWindow, gameLibraryService, appUtilityManager);
        AppVisualsService gameVisualService = new AppVisualsService(mainWindow);
        AppStatusManager gameStatusService = new AppStatusManager(mainWindow, gameLibraryService, gameExecutionService);

        _gameSelectionService = new AppSelectionService(mainWindow, environmentService, gameVisualService, gameStatusService, appUtilityManager);

        // These handlers pass this manager as sender, so subscribers never receive the inner
        // service.
        _gameSelectionService.GameSelected += (sender, appInfo) => GameSelected?.Invoke(this, appInfo);
        _gameSelectionService.GameStatusRestored += (sender, appInfo) => GameStatusRestored?.Invoke(this, appInfo);

        GameLauncher.App.LogErrorToFile($"GameSelectionManager: Initialized with MainWindow reference and services");
    }

    public async Task SelectGameAsync(AppInfo? appInfo)
    {
        if (_gameSelectionService == null)
        {
            throw new InvalidOperationException("GameSelectionManager: Service not initialized. Call Initialize() first.");
        }

        await _gameSelectionService.SelectGameAsync(appInfo);
    }

    /// <summary>
    /// Does no loading itself: it logs and returns a completed task, and a null argument is logged
    /// and ignored.
    /// </summary>
    public async Task LoadEnvironmentAsync(AppInfo appInfo)
    {
        if (appInfo == null)
        {
            GameLauncher.App.LogErrorToFile("GameSelectionManager: Cannot load environment - appInfo is null");
            return;
        }

        GameLauncher.App.LogErrorToFile($"GameSelectionManager: LoadEnvironmentAsync called directly for '{appInfo.App.Title}' - environment already loaded during SelectGameAsync");
        await Task.CompletedTask;
    }

    public void UpdateSelectedGameStatus()
    {
        _gameSelectionService?.UpdateSelectedGameStatus();
    }

    /// <summary>
    /// Before Initialize this reads false and ignores writes.
    /// </summary>
    public bool HasAutoVerifiedCurrentGame
    {
        get => _gameSelectionService?.HasAutoVerifiedCurrentGame ?? false;
        set
        {
            if (_gameSelectionService != null)
            {
                _gameSelectionService.HasAutoVerifiedCurrentGame = value;
            }
        }
    }
}
