using System;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Avalonia.Media;
using GameLauncher.Localization;
using GameLauncher.Models.App;
using ReactiveUI;

namespace GameLauncher.ViewModels.Windows;

/// <summary>
/// Per-game settings window: install folder (with move confirmation), launch arguments,
/// automatic updates and the private-beta access code. The window saves the values on close.
/// </summary>
public class AppSettingsWindowViewModel : ReactiveObject
{
    private readonly AppInfo? _gameInfo;
    private readonly AppEnvironmentDto? _currentEnvironment;

    private string _displayTitle = string.Empty;
    private string _locationPath = string.Empty;
    private bool _enableAutomaticUpdates = true;
    private bool _useAdditionalLaunchParameters;
    private string _additionalLaunchParameters = string.Empty;
    private bool _privateBetasPanelVisible;
    private string _betaAccessCode = string.Empty;
    private bool _isBetaAccessInputEnabled = true;
    private string _betaCodeMessage = string.Empty;
    private IBrush _betaCodeMessageBrush = Brushes.White;
    private bool _isBetaCodeMessageVisible;

    public string WindowTitle => DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_GameSettings);
    public string InstallLocationLabel => DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_InstallLocation);
    public string ChangeLocationLabel => DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_ChangeLocation);
    public string EnableAutomaticUpdatesLabel => DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_EnableAutomaticUpdates);
    public string UseAdditionalLaunchParametersLabel => DesktopLocalization.Get(DesktopLocalizationID.Desktop_GameSettings_UseAdditionalLaunchParameters);
    public string PrivateBetasTitle => DesktopLocalization.Get(DesktopLocalizationID.Desktop_GameSettings_PrivateBetas);
    public string PrivateBetasDescription => DesktopLocalization.Get(DesktopLocalizationID.Desktop_GameSettings_PrivateBetasDescription);
    public string VerifyBetaCodeLabel => DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_VerifyCode);
    public string DoneButtonLabel => DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_Done);

    public bool HasEnvironment => _currentEnvironment != null;
    public string EnvironmentName => _currentEnvironment == null ? string.Empty
        : string.IsNullOrEmpty(_currentEnvironment.Alias) ? _currentEnvironment.Name : _currentEnvironment.Alias;

    public string DisplayTitle { get => _displayTitle; set => this.RaiseAndSetIfChanged(ref _displayTitle, value); }
    public string LocationPath { get => _locationPath; set => this.RaiseAndSetIfChanged(ref _locationPath, value); }
    public bool EnableAutomaticUpdates { get => _enableAutomaticUpdates; set => this.RaiseAndSetIfChanged(ref _enableAutomaticUpdates, value); }
    public bool UseAdditionalLaunchParameters { get => _useAdditionalLaunchParameters; set => this.RaiseAndSetIfChanged(ref _useAdditionalLaunchParameters, value); }
    public string AdditionalLaunchParameters { get => _additionalLaunchParameters; set => this.RaiseAndSetIfChanged(ref _additionalLaunchParameters, value); }
    public bool PrivateBetasPanelVisible { get => _privateBetasPanelVisible; set => this.RaiseAndSetIfChanged(ref _privateBetasPanelVisible, value); }
    public string BetaAccessCode { get => _betaAccessCode; set => this.RaiseAndSetIfChanged(ref _betaAccessCode, value ?? string.Empty); }
    public bool IsBetaAccessInputEnabled { get => _isBetaAccessInputEnabled; set => this.RaiseAndSetIfChanged(ref _isBetaAccessInputEnabled, value); }
    public string BetaCodeMessage { get => _betaCodeMessage; set => this.RaiseAndSetIfChanged(ref _betaCodeMessage, value); }
    public IBrush BetaCodeMessageBrush { get => _betaCodeMessageBrush; set => this.RaiseAndSetIfChanged(ref _betaCodeMessageBrush, value); }
    public bool IsBetaCodeMessageVisible { get => _isBetaCodeMessageVisible; set => this.RaiseAndSetIfChanged(ref _isBetaCodeMessageVisible, value); }

    // Verify is possible while the input is open and something is typed.
    private readonly ObservableAsPropertyHelper<bool> _isVerifyBetaCodeEnabled;
    public bool IsVerifyBetaCodeEnabled => _isVerifyBetaCodeEnabled.Value;

    public ReactiveCommand<Unit, Unit> DoneCommand { get; }
    public ReactiveCommand<Unit, Unit> VerifyBetaCodeCommand { get; }
    public ReactiveCommand<Unit, Unit> ChangeLocationCommand { get; }

    public Interaction<Unit, string?> ShowFolderPicker { get; } = new();
    public Interaction<(string, string), bool> ConfirmMoveFiles { get; } = new();
    public Interaction<string, Unit> ShowError { get; } = new();

    public AppSettingsWindowViewModel() : this(null, null)
    {
    }

    public AppSettingsWindowViewModel(AppInfo? gameInfo, AppEnvironmentDto? currentEnvironment)
    {
        _gameInfo = gameInfo;
        _currentEnvironment = currentEnvironment;

        _isVerifyBetaCodeEnabled = this.WhenAnyValue(x => x.IsBetaAccessInputEnabled, x => x.BetaAccessCode,
                (enabled, code) => enabled && !string.IsNullOrWhiteSpace(code))
            .ToProperty(this, x => x.IsVerifyBetaCodeEnabled);

        // Done and Verify are handled by the window (it subscribes to their output).
        DoneCommand = ReactiveCommand.Create(() => { });
        VerifyBetaCodeCommand = ReactiveCommand.Create(() => { }, this.WhenAnyValue(x => x.IsVerifyBetaCodeEnabled));
        ChangeLocationCommand = ReactiveCommand.CreateFromTask(ExecuteChangeLocationAsync);
    }

    /// <summary>
    /// Picks a new folder; rejects protected paths and paths of other environments; when the
    /// current folder holds files, asks the move window to move them first.
    /// </summary>
    private async Task ExecuteChangeLocationAsync()
    {
        var selectedPath = await ShowFolderPicker.Handle(Unit.Default);
        if (string.IsNullOrEmpty(selectedPath) || _gameInfo == null)
            return;
        if (string.Equals(Path.GetFullPath(selectedPath), string.IsNullOrEmpty(LocationPath) ? string.Empty : Path.GetFullPath(LocationPath), StringComparison.OrdinalIgnoreCase))
            return;

        if (AppInfo.IsProtectedPath(selectedPath))
        {
            await ShowError.Handle(DesktopLocalization.Get(DesktopLocalizationID.Desktop_Install_ProtectedPath));
            return;
        }
        if (_gameInfo.GetEnvironmentUsingPath(selectedPath, _currentEnvironment) != null)
        {
            await ShowError.Handle(DesktopLocalization.Get(DesktopLocalizationID.Desktop_GameSettings_InvalidPathMessage));
            return;
        }

        var hasFiles = !string.IsNullOrEmpty(LocationPath) && Directory.Exists(LocationPath)
                       && Directory.EnumerateFileSystemEntries(LocationPath).Any();
        if (hasFiles && !await ConfirmMoveFiles.Handle((LocationPath, selectedPath)))
            return;

        LocationPath = selectedPath;
    }

    /// <summary>Folder the picker opens at: the parent of the current path, else Documents/Games.</summary>
    public string? GetInitialFolderPath()
    {
        try
        {
            var parent = string.IsNullOrEmpty(LocationPath) ? null : Path.GetDirectoryName(LocationPath);
            if (!string.IsNullOrEmpty(parent) && Directory.Exists(parent))
                return parent;
            var games = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Games");
            return Directory.Exists(games) ? games : null;
        }
        catch
        {
            return null;
        }
    }

    public void ShowBetaCodeMessage(string message, IBrush brush)
    {
        BetaCodeMessage = message;
        BetaCodeMessageBrush = brush;
        IsBetaCodeMessageVisible = !string.IsNullOrEmpty(message);
    }

    public void DisableBetaAccessInput()
    {
        IsBetaAccessInputEnabled = false;
    }
}
