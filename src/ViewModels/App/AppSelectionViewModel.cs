using System;
using System.Threading.Tasks;
using GameLauncher.Models.App.Interfaces;
using GameLauncher.Services.App;
using GameLauncher.ViewModels.Base;
using ReactiveUI;
using System.Reactive;
using System.Reactive.Linq;
using GameLauncher.Models.App;

namespace GameLauncher.ViewModels.App
{
    
    /// <summary>
    /// ViewModel for game selection and environment management
    /// Handles game selection, environment management and visuals updates ONLY
    /// </summary>
    public class AppSelectionViewModel : ControlViewModelBase
    {
        /// <summary>
        /// These hold the last values pushed by the selection and environment service events. They
        /// are not fetched here.
        /// </summary>
        private GameLauncher.Models.App.AppInfo _currentGame;
        private GameLauncher.Models.App.AppInfo _previousGame;
        private GameLauncher.Models.App.AppEnvironmentDto _currentEnvironment;
        private bool _isLoadingGame;
        /// <summary>
        /// Once set, this flag stays true until a caller resets it. Nothing here clears it when
        /// CurrentGame changes.
        /// </summary>
        private bool _hasAutoVerifiedCurrentGame = false;

        private readonly IAppSelectionService _gameSelectionService;
        private readonly IAppEnvironmentManager _environmentService;
        private readonly IAppVisualsService _visualsService;
        private readonly IAppStatusManager _statusService;
        private readonly IAppUtilityManager _utilityService;
        /// <summary>
        /// The main window is held and null-checked, but no member shown here uses it.
        /// </summary>
        private readonly MainWindow _mainWindow;

        /// <summary>
        /// Currently selected game
        /// </summary>
        public GameLauncher.Models.App.AppInfo CurrentGame
        {
            get => _currentGame;
            set => this.RaiseAndSetIfChanged(ref _currentGame, value);
        }

        /// <summary>
        /// Previously selected game (for restoration scenarios)
        /// </summary>
        public GameLauncher.Models.App.AppInfo PreviousGame
        {
            get => _previousGame;
            set => this.RaiseAndSetIfChanged(ref _previousGame, value);
        }

        /// <summary>
        /// Current environment
        /// </summary>
        public GameLauncher.Models.App.AppEnvironmentDto CurrentEnvironment
        {
            get => _currentEnvironment;
            set => this.RaiseAndSetIfChanged(ref _currentEnvironment, value);
        }

        /// <summary>
        /// Whether a game is currently being loaded/updated
        /// </summary>
        public bool IsLoadingGame
        {
            get => _isLoadingGame;
            set => this.RaiseAndSetIfChanged(ref _isLoadingGame, value);
        }

        /// <summary>
        /// Whether this app has received its initial automatic verification request.
        /// Prevents the verification button from reappearing after automatic verification is triggered.
        /// </summary>
        public bool HasAutoVerifiedCurrentGame
        {
            get => _hasAutoVerifiedCurrentGame;
            set => this.RaiseAndSetIfChanged(ref _hasAutoVerifiedCurrentGame, value);
        }

        /// <summary>
        /// Reactive command for selecting a game
        /// </summary>
        public ReactiveCommand<GameLauncher.Models.App.AppInfo, Unit> SelectGameCommand { get; }

        /// <summary>
        /// Event fired when a game is selected
        /// </summary>
        public event EventHandler<GameLauncher.Models.App.AppInfo> GameSelected;

        /// <summary>
        /// Event fired when environment is loaded
        /// </summary>
        public event EventHandler<GameLauncher.Models.App.AppEnvironmentDto> EnvironmentLoaded;

        /// <summary>
        /// Event fired when game visuals are updated
        /// </summary>
        public event EventHandler<GameLauncher.Models.App.AppInfo> GameVisualsUpdated;

        /// <summary>
        /// Event fired when game status is restored
        /// </summary>
        public event EventHandler<GameLauncher.Models.App.AppInfo> GameStatusRestored;

        /// <summary>
        /// Every dependency is required. A null argument throws ArgumentNullException before any
        /// command or event handler is created.
        /// </summary>
        public AppSelectionViewModel(
            IAppSelectionService gameSelectionService,
            IAppEnvironmentManager environmentService,
            IAppVisualsService visualsService,
            IAppStatusManager statusService,
            IAppUtilityManager utilityService,
            MainWindow mainWindow)
        {
            _gameSelectionService = gameSelectionService ?? throw new ArgumentNullException(nameof(gameSelectionService));
            _environmentService = environmentService ?? throw new ArgumentNullException(nameof(environmentService));
            _visualsService = visualsService ?? throw new ArgumentNullException(nameof(visualsService));
            _statusService = statusService ?? throw new ArgumentNullException(nameof(statusService));
            _utilityService = utilityService ?? throw new ArgumentNullException(nameof(utilityService));
            _mainWindow = mainWindow ?? throw new ArgumentNullException(nameof(mainWindow));

            // Initialize commands with thread safety
            SelectGameCommand = ReactiveCommand.CreateFromTask<GameLauncher.Models.App.AppInfo>(
                appInfo => HandleSelectGameAsync(appInfo), this.WhenAnyValue(x => x.IsLoadingGame, loading => !loading));

            // Wire up service events
            WireUpServiceEvents();
        }

        /// <summary>
        /// Wire up events from services
        /// </summary>
        private void WireUpServiceEvents()
        {
            // CurrentGame is set before GameSelected is raised, so subscribers that read
            // CurrentGame see the new game.
            _gameSelectionService.GameSelected += (sender, appInfo) =>
            {
                CurrentGame = appInfo;
                GameSelected?.Invoke(this, appInfo);
            };

            _gameSelectionService.GameStatusRestored += (sender, appInfo) =>
            {
                GameStatusRestored?.Invoke(this, appInfo);
            };

            _visualsService.VisualsUpdated += (sender, appInfo) =>
            {
                GameVisualsUpdated?.Invoke(this, appInfo);
            };

            // CurrentEnvironment is likewise set before EnvironmentLoaded is raised.
            _environmentService.EnvironmentLoaded += (sender, environment) =>
            {
                CurrentEnvironment = environment;
                EnvironmentLoaded?.Invoke(this, environment);
            };
        }

        /// <summary>
        /// Handle game selection command
        /// </summary>
        private async Task HandleSelectGameAsync(GameLauncher.Models.App.AppInfo appInfo)
        {
            // A null selection is logged and ignored. IsLoadingGame is not touched, so the command
            // stays enabled.
            if (appInfo == null)
            {
                GameLauncher.App.LogErrorToFile("GameSelectionViewModel: Attempted to select null game");
                return;
            }

            try
            {
                // The flag is set before the await, which disables the command for the whole
                // selection.
                IsLoadingGame = true;
                
                GameLauncher.App.LogErrorToFile($"GameSelectionViewModel: Starting game selection for '{appInfo.App.Title}'");
                
                // Use service to handle the actual selection
                await _gameSelectionService.SelectGameAsync(appInfo);
                
                GameLauncher.App.LogErrorToFile($"GameSelectionViewModel: Game '{appInfo.App.Title}' selected successfully");
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so the command never faults and callers are
                // not told that the selection failed.
                GameLauncher.App.LogErrorToFile($"GameSelectionViewModel: Error selecting game: {ex.Message}");
            }
            finally
            {
                // This is cleared in finally, so a failed selection still re-enables the command.
                IsLoadingGame = false;
            }
        }
    }
}
