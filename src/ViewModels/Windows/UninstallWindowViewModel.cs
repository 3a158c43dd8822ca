/*
 * View model for a game's uninstall window. It moves through four states: Confirmation,
 * Uninstalling, then Success or Error. Four read-only visibility flags are derived from
 * CurrentState, so the view follows whatever state is set. The main constructor loads the icon and
 * localized text. ConfirmCommand then stops this game's active download, runs the installation
 * service's uninstall with per-file progress posted to the UI thread, and closes through
 * RequestClose two seconds after success. Cancel and Close raise the same RequestClose
 * interaction, so the view's handler for it decides how the window closes.
 */
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using GameLauncher.Localization;
using GameLauncher.Models.App;
using GameLauncher.Services.Analytics;
using GameLauncher.Services.App;
using GameLauncher.Services.Dialog;
using ReactiveUI;
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using AvaloniaBrireTro.Helpers;

namespace GameLauncher.ViewModels.Windows;

public class UninstallWindowViewModel : ReactiveObject
{
    /// <summary>
    /// Resource path handed to ImageHelper.LoadFromResource whenever the game has no icon URL or
    /// its URL yields no bitmap.
    /// </summary>
    private const string DEFAULT_GAME_ICON = "/Assets/App/Icon.png";
    
    private readonly AppInfo _gameInfo;
    private readonly IAppInstallationService _installationService;
    private readonly IDialogService _dialogService;
    /// <summary>
    /// May be null. RefreshLanguage treats a null environment and one with an empty Name alike, and
    /// the uninstall path is resolved with this value as given.
    /// </summary>
    private readonly AppEnvironmentDto? _currentEnvironment;

    /// <summary>
    /// These English strings are only initial values; the main constructor overwrites all but the
    /// progress, error and success messages with localized text through RefreshLanguage.
    /// </summary>
    private string _titleText = "Title";
    private string _warningMessageText = "Are you sure to remove this game completely?";
    private string _environmentWarningText = string.Empty;
    private string _uninstallingText = "Uninstalling";
    private string _successText = "Success!";
    private string _cancelText = "No";
    private string _uninstallText = "Yes";
    private string _uninstallMessage = "Uninstall this game?";
    private string _environmentName = string.Empty;
    private Bitmap? _gameIcon;
    /// <summary>
    /// Set to true when the uninstall work begins and back to false if it throws; nothing here
    /// reads it.
    /// </summary>
    private bool _confirmed;
    private UninstallState _currentState = UninstallState.Confirmation;
    private string _progressMessage = string.Empty;
    private string _errorMessage = string.Empty;
    private string _successMessage = string.Empty;
    private string _closeText = "Close";

    /// <summary>
    /// Progress fields written only by UpdateProgress, apart from FilesProgressText, which
    /// ExecuteUninstallAsync clears when it starts.
    /// </summary>
    private int _currentFileCount = 0;
    private int _totalFileCount = 0;
    private double _progressPercentage = 0;
    private string _filesProgressText = "0 / 0 files deleted";
    private double _progressBarWidth = 0;

    /// <summary>
    /// Backing helpers for the visibility flags, each fed by a WhenAnyValue subscription on
    /// CurrentState. At most one flag is true, since each tests a different state value.
    /// </summary>
    private readonly ObservableAsPropertyHelper<bool> _isConfirmationVisible;
    private readonly ObservableAsPropertyHelper<bool> _isUninstallingVisible;
    private readonly ObservableAsPropertyHelper<bool> _isSuccessVisible;
    private readonly ObservableAsPropertyHelper<bool> _isErrorVisible;
    
    /// <summary>
    /// Raised after success and by both Cancel and Close. The window's handler must be registered
    /// before these run.
    /// </summary>
    public Interaction<Unit, Unit> RequestClose { get; } = new();

    public string TitleText
    {
        get => _titleText;
        set => this.RaiseAndSetIfChanged(ref _titleText, value);
    }

    public string WarningMessageText
    {
        get => _warningMessageText;
        set => this.RaiseAndSetIfChanged(ref _warningMessageText, value);
    }

    public string EnvironmentWarningText
    {
        get => _environmentWarningText;
        set => this.RaiseAndSetIfChanged(ref _environmentWarningText, value);
    }

    public string UninstallingText
    {
        get => _uninstallingText;
        set => this.RaiseAndSetIfChanged(ref _uninstallingText, value);
    }

    public string SuccessText
    {
        get => _successText;
        set => this.RaiseAndSetIfChanged(ref _successText, value);
    }

    public string CancelText
    {
        get => _cancelText;
        set => this.RaiseAndSetIfChanged(ref _cancelText, value);
    }

    public string UninstallText
    {
        get => _uninstallText;
        set => this.RaiseAndSetIfChanged(ref _uninstallText, value);
    }

    public string UninstallMessage
    {
        get => _uninstallMessage;
        set => this.RaiseAndSetIfChanged(ref _uninstallMessage, value);
    }

    public string EnvironmentName
    {
        get => _environmentName;
        set => this.RaiseAndSetIfChanged(ref _environmentName, value);
    }

    public Bitmap? GameIcon
    {
        get => _gameIcon;
        set => this.RaiseAndSetIfChanged(ref _gameIcon, value);
    }

    public bool Confirmed
    {
        get => _confirmed;
        set => this.RaiseAndSetIfChanged(ref _confirmed, value);
    }

    public UninstallState CurrentState
    {
        get => _currentState;
        set => this.RaiseAndSetIfChanged(ref _currentState, value);
    }

    public string ProgressMessage
    {
        get => _progressMessage;
        set => this.RaiseAndSetIfChanged(ref _progressMessage, value);
    }

    public string ErrorMessage
    {
        get => _errorMessage;
        set => this.RaiseAndSetIfChanged(ref _errorMessage, value);
    }

    public string SuccessMessage
    {
        get => _successMessage;
        set => this.RaiseAndSetIfChanged(ref _successMessage, value);
    }

    public string CloseText
    {
        get => _closeText;
        set => this.RaiseAndSetIfChanged(ref _closeText, value);
    }

    public int CurrentFileCount
    {
        get => _currentFileCount;
        set => this.RaiseAndSetIfChanged(ref _currentFileCount, value);
    }

    public int TotalFileCount
    {
        get => _totalFileCount;
        set => this.RaiseAndSetIfChanged(ref _totalFileCount, value);
    }

    public double ProgressPercentage
    {
        get => _progressPercentage;
        set => this.RaiseAndSetIfChanged(ref _progressPercentage, value);
    }

    public string FilesProgressText
    {
        get => _filesProgressText;
        set => this.RaiseAndSetIfChanged(ref _filesProgressText, value);
    }

    public double ProgressBarWidth
    {
        get => _progressBarWidth;
        set => this.RaiseAndSetIfChanged(ref _progressBarWidth, value);
    }

    public bool IsConfirmationVisible => _isConfirmationVisible.Value;
    public bool IsUninstallingVisible => _isUninstallingVisible.Value;
    public bool IsSuccessVisible => _isSuccessVisible.Value;
    public bool IsErrorVisible => _isErrorVisible.Value;

    public ReactiveCommand<Unit, Unit> ConfirmCommand { get; }
    public ReactiveCommand<Unit, Unit> CancelCommand { get; }
    public ReactiveCommand<Unit, Unit> CloseCommand { get; }

    /// <summary>
    /// Rejects null game info and services with ArgumentNullException. It then builds the commands
    /// and the visibility bindings, and last fills icon and text, which need _gameInfo already set.
    /// </summary>
    public UninstallWindowViewModel(
        AppInfo gameInfo,
        IAppInstallationService installationService,
        IDialogService dialogService,
        AppEnvironmentDto? currentEnvironment = null)
    {
        _gameInfo = gameInfo ?? throw new ArgumentNullException(nameof(gameInfo));
        _installationService = installationService ?? throw new ArgumentNullException(nameof(installationService));
        _dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
        _currentEnvironment = currentEnvironment;

        // ReactiveCommand disables itself while its task runs, so a second confirm cannot start
        // another uninstall until the first finishes.
        ConfirmCommand = ReactiveCommand.CreateFromTask(ExecuteUninstallAsync);
        CancelCommand = ReactiveCommand.CreateFromTask(async () => await RequestClose.Handle(Unit.Default));
        CloseCommand = ReactiveCommand.CreateFromTask(async () => await RequestClose.Handle(Unit.Default));

        _isConfirmationVisible = this.WhenAnyValue(x => x.CurrentState)
            .Select(state => state == UninstallState.Confirmation)
            .ToProperty(this, x => x.IsConfirmationVisible);

        _isUninstallingVisible = this.WhenAnyValue(x => x.CurrentState)
            .Select(state => state == UninstallState.Uninstalling)
            .ToProperty(this, x => x.IsUninstallingVisible);

        _isSuccessVisible = this.WhenAnyValue(x => x.CurrentState)
            .Select(state => state == UninstallState.Success)
            .ToProperty(this, x => x.IsSuccessVisible);

        _isErrorVisible = this.WhenAnyValue(x => x.CurrentState)
            .Select(state => state == UninstallState.Error)
            .ToProperty(this, x => x.IsErrorVisible);

        InitializeGameData();
    }

    /// <summary>
    /// Parameterless form: it uses an empty AppInfo, and its commands finish without doing
    /// anything. The services stay unset and InitializeGameData is not called, so the text
    /// properties keep their English defaults and GameIcon stays null.
    /// </summary>
    public UninstallWindowViewModel()
    {
        _gameInfo = new AppInfo();

        ConfirmCommand = ReactiveCommand.CreateFromTask(async () => await Task.CompletedTask);
        CancelCommand = ReactiveCommand.CreateFromTask(async () => await Task.CompletedTask);
        CloseCommand = ReactiveCommand.CreateFromTask(async () => await Task.CompletedTask);

        // Same visibility wiring as the main constructor, so state changes through the Set methods
        // still switch the visible panel here.
        _isConfirmationVisible = this.WhenAnyValue(x => x.CurrentState)
            .Select(state => state == UninstallState.Confirmation)
            .ToProperty(this, x => x.IsConfirmationVisible);

        _isUninstallingVisible = this.WhenAnyValue(x => x.CurrentState)
            .Select(state => state == UninstallState.Uninstalling)
            .ToProperty(this, x => x.IsUninstallingVisible);

        _isSuccessVisible = this.WhenAnyValue(x => x.CurrentState)
            .Select(state => state == UninstallState.Success)
            .ToProperty(this, x => x.IsSuccessVisible);

        _isErrorVisible = this.WhenAnyValue(x => x.CurrentState)
            .Select(state => state == UninstallState.Error)
            .ToProperty(this, x => x.IsErrorVisible);
    }
    
    private void InitializeGameData()
    {
        LoadGameIcon();
        RefreshLanguage();
    }

    /// <summary>
    /// Uses a URL when one is present and falls back to the bundled icon otherwise.
    /// Utility.LoadImage reports through a callback, so GameIcon may be set after this method
    /// returns.
    /// </summary>
    private void LoadGameIcon()
    {
        // _gameInfo is non-null from both constructors, so this guard only matters if that
        // changes.
        if (_gameInfo == null)
        {
            GameLauncher.App.LogErrorToFile("[UninstallWindowViewModel] Cannot load icon - gameInfo is null");
            return;
        }

        var iconUrl = _gameInfo?.App?.AppearanceSettings?.IconUrl;
        GameLauncher.App.LogErrorToFile($"[UninstallWindowViewModel] Loading icon from URL: {iconUrl ?? "null"}");

        try
        {
            if (!string.IsNullOrEmpty(iconUrl))
            {
                Models.Utility.LoadImage(iconUrl, bitmap =>
                {
                    // A null bitmap in the callback counts as a failed load and switches to the
                    // default icon.
                    if (bitmap != null)
                    {
                        GameIcon = bitmap;
                        GameLauncher.App.LogErrorToFile("[UninstallWindowViewModel] Icon loaded successfully");
                    }
                    else
                    {
                        GameLauncher.App.LogErrorToFile("[UninstallWindowViewModel] Failed to load icon, using fallback");
                        LoadDefaultIcon();
                    }
                });
            }
            else
            {
                LoadDefaultIcon();
            }
        }
        catch (Exception ex)
        {
            GameLauncher.App.LogErrorToFile($"[UninstallWindowViewModel] Error loading icon: {ex.Message}");
            LoadDefaultIcon();
        }
    }

    private void LoadDefaultIcon()
    {
        try
        {
            GameIcon = ImageHelper.LoadFromResource(DEFAULT_GAME_ICON);
            GameLauncher.App.LogErrorToFile("[UninstallWindowViewModel] Default icon loaded");
        }
        catch (Exception ex)
        {
            GameLauncher.App.LogErrorToFile($"[UninstallWindowViewModel] Error loading default icon: {ex.Message}");
        }
    }


    /// <summary>
    /// Reads every caption from DesktopLocalization and assigns them together; calling it again
    /// re-reads them all.
    /// </summary>
    private void RefreshLanguage()
    {
        if (_gameInfo == null)
        {
            GameLauncher.App.LogErrorToFile("[UninstallWindowViewModel] Cannot refresh language - gameInfo is null");
            return;
        }
        
        string title_text = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Uninstall_Title);
        string cancel_text = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_Cancel);
        string uninstall_text = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Uninstall_UninstallButton);
        string close_text = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_Done);
        string uninstalling_text = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Uninstall_Uninstalling);
        string success_text = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Uninstall_Success);
        string uninstall_message = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Uninstall_UninstallText);

        // The localized prompt carries a "{0}" slot filled with the game title, or "Unknown Game"
        // when App or its Title is null.
        uninstall_message = uninstall_message.Replace("{0}", _gameInfo?.App?.Title ?? "Unknown Game");

        string envName = _currentEnvironment?.Name ?? string.Empty;
        // With an environment named, for example, "Staging", the environment warning's "{0}"
        // becomes "Staging"; with no name, the generic warning is used. WarningMessageText below
        // always gets the generic warning.
        string warning_text = string.IsNullOrEmpty(envName)
            ? DesktopLocalization.Get(DesktopLocalizationID.Desktop_Uninstall_WarningMessage)
            : DesktopLocalization.Get(DesktopLocalizationID.Desktop_Uninstall_EnvironmentWarning).Replace("{0}", envName);

        EnvironmentName = envName;
        TitleText = title_text;
        WarningMessageText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Uninstall_WarningMessage);
        EnvironmentWarningText = warning_text;
        CancelText = cancel_text;
        UninstallText = uninstall_text;
        UninstallMessage = uninstall_message;
        CloseText = close_text;
        UninstallingText = uninstalling_text;
        SuccessText = success_text;
        
        GameLauncher.App.LogErrorToFile($"[UninstallWindowViewModel] Language refreshed - Title: {title_text}");
    }

    /// <summary>
    /// Runs only from ConfirmCommand. Any exception from analytics, download cancellation, the
    /// uninstall or RequestClose lands in the catch and leaves the window in the Error state.
    /// </summary>
    private async Task ExecuteUninstallAsync()
    {
        try
        {
            Services.Analytics.AnalyticsService.TrackUiClick(
                "action-app",
                "uninstall-confirm",
                "Confirm Uninstall",
                null,
                _gameInfo?.App?.Id);
            GameLauncher.App.LogErrorToFile($"[UninstallWindowViewModel] Starting uninstall for {_gameInfo.App.Title}");

            // This path is computed only for the log line below; the uninstall call is given
            // _gameInfo alone.
            var envPath = _gameInfo.GetFullInstallPathForEnvironment(_currentEnvironment);
            GameLauncher.App.LogErrorToFile($"[UninstallWindowViewModel] Game IsInstalledGlobally: {_gameInfo.IsInstalledGlobally}, Environment IsInstalled: {_currentEnvironment?.IsInstalled}, Full Environment Path: '{envPath}'");

            // The state switches to Uninstalling and the message to the file-counting text before
            // any long work, so the confirmation panel is already hidden.
            CurrentState = UninstallState.Uninstalling;
            ProgressMessage = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Uninstall_CalculatingFiles);
            FilesProgressText = string.Empty;
            Confirmed = true;

            // Waits 100 ms through the UI dispatcher before touching downloads or files.
            await Dispatcher.UIThread.InvokeAsync(async () =>
            {
                await Task.Delay(100);
            });

            if (Avalonia.Application.Current is GameLauncher.App app)
            {
                var downloadService = Models.Downloads.DownloadStateManager.Instance;
                // This game's running download is cancelled only after the user has confirmed, so pressing
                // Cancel on the dialog leaves it running; another game's download goes on. This check only
                // runs when the current application is GameLauncher.App.
                if (downloadService.StateService?.HasActiveDownload == true && downloadService.CurrentDownloadingGame?.App.Id == _gameInfo.App.Id)
                {
                    GameLauncher.App.LogErrorToFile("[UninstallWindowViewModel] Cancelling download via DownloadStateManager after user confirmation");
                    await downloadService.CancelCurrentDownloadAsync();
                    GameLauncher.App.LogErrorToFile("[UninstallWindowViewModel] Download cancelled successfully");

                    // A further 200 ms pause follows a cancellation, before the uninstall starts.
                    await Task.Delay(200);
                }
            }

            ProgressMessage = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Uninstall_ProgressMessage);

            // The callback receives counts of deleted files over the total. Each update is posted
            // to the UI thread so UpdateProgress changes bound properties there. Post does not
            // wait, so late updates may still be queued when the state turns to Success.
            await _installationService.ExecuteUninstallAsync(_gameInfo, (current, total) =>
            {
                Dispatcher.UIThread.Post(() =>
                {
                    UpdateProgress(current, total);
                });
            });

            CurrentState = UninstallState.Success;
            SuccessMessage = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Uninstall_SuccessMessage);

            GameLauncher.App.LogErrorToFile($"[UninstallWindowViewModel] Uninstall completed successfully");
            
            // The success panel stays up for two seconds before the window is asked to close.
            await Task.Delay(2000);
            await RequestClose.Handle(Unit.Default);
        }
        catch (Exception ex)
        {
            // The shown error combines a localized prefix with the exception's own message. The
            // window stays open and the state is not reset to Confirmation, so a retry needs a new
            // window.
            GameLauncher.App.LogErrorToFile($"[UninstallWindowViewModel] Error during uninstall: {ex.Message}");
            CurrentState = UninstallState.Error;
            ErrorMessage = $"{DesktopLocalization.Get(DesktopLocalizationID.Desktop_Uninstall_ErrorMessage)}: {ex.Message}";
            Confirmed = false;
        }
    }

    /// <summary>
    /// The three Set methods let outside code drive the visible panel directly. They change only
    /// the state and its message; Confirmed and the progress values are untouched.
    /// </summary>
    public void SetUninstalling(string progressMessage = "Uninstalling...")
    {
        CurrentState = UninstallState.Uninstalling;
        ProgressMessage = progressMessage;
    }

    public void SetSuccess(string successMessage = "Uninstall completed successfully!")
    {
        CurrentState = UninstallState.Success;
        SuccessMessage = successMessage;
    }

    public void SetError(string errorMessage = "An error occurred during uninstall")
    {
        CurrentState = UninstallState.Error;
        ErrorMessage = errorMessage;
    }

    /// <summary>
    /// Derives all progress display values from two counts. For example, 25 of 100 gives 25
    /// percent, a bar width of 100 (400 × 25 / 100) and "25 / 100 files deleted". A total of zero
    /// gives 0 for both percentage and width, which avoids a division by zero. Values are not
    /// clamped, so a current above total pushes the percentage past 100 and the width past 400.
    /// </summary>
    public void UpdateProgress(int current, int total)
    {
        CurrentFileCount = current;
        TotalFileCount = total;
        ProgressPercentage = total > 0 ? (double)current / total * 100 : 0;
        FilesProgressText = $"{current} / {total} files deleted";
        ProgressBarWidth = total > 0 ? (400.0 * current / total) : 0;
    }
}
