/*
 * Drives the uninstall dialog through four mutually exclusive panels: confirmation, in progress,
 * success and error. The constructor fills localized texts with English fallbacks, loads an icon
 * and creates the commands, then shows the confirmation panel. Confirm starts
 * UninstallApiService.UninstallGameAsync on a worker thread. Its progress callbacks and the final
 * outcome are posted back to the UI dispatcher before any bound property is touched. Cancel and
 * Close both close the hosting window, with Cancelled or Completed as the result so the caller can
 * tell them apart.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using GameLauncher.Helpers;
using GameLauncher.Localization;
using GameLauncher.Models.Dlc;
using GameLauncher.Services;
using GameLauncher.Windows.Helpers;
using ReactiveUI;

// ReSharper disable once CheckNamespace
namespace GameLauncher.ViewModels.Windows;

/// <summary>
/// ViewModel for the UninstallWindow that manages the view state and user interactions
/// for game uninstallation confirmation and status display.
/// </summary>
public class UninstallWindowViewModel : ViewModelBase
{
    #region Private Fields

    /// <summary>
    /// The window this view model closes; CancelCommand and CloseCommand pass their result to its
    /// Close call.
    /// </summary>
    private readonly Window _window;
    private string _titleText = string.Empty;
    private Bitmap? _gameIcon = null;
    private string _warningMessageText = string.Empty;
    private string _cancelText = string.Empty;
    private string _confirmText = string.Empty;
    private bool _isConfirmationVisible;
    private string _uninstallText = string.Empty;
    private string _uninstallingText = string.Empty;
    private string _progressMessage = string.Empty;
    private double _progressBarWidth;
    private string _filesProgressText = string.Empty;
    private bool _isUninstallingVisible;
    private string _successText = string.Empty;
    private string _successMessage = string.Empty;
    private bool _isSuccessVisible;
    private string _closeText = string.Empty;
    private string _errorMessage = string.Empty;
    private bool _isErrorVisible;

    private bool _isGameInstalled;
    
    #endregion

    #region Constructor

    /// <summary>
    /// Initializes a new instance of the UninstallWindowViewModel class.
    /// </summary>
    /// <param name="window">The window instance to close when done.</param>
    /// <param name="isGameInstalled">Whether the game is installed or not.</param>
    public UninstallWindowViewModel(Window window, bool isGameInstalled)
    {
        _window = window;
        
        _isGameInstalled = isGameInstalled;

        // Initialize text properties with default fallback
        PopulateLocalizedText();

        LoadGameIcon();

        // The commands start as null! and are only assigned here, so this call must finish before
        // the view binds to them.
        InitializeCommands();
        
        // Show initial confirmation view
        IsConfirmationVisible = true;
        
        // Uninstall process will start when user clicks confirm button
    }

    #endregion

    #region Properties

    public string TitleText
    {
        get => _titleText;
        set => this.RaiseAndSetIfChanged(ref _titleText, value);
    }

    public Bitmap? GameIcon
    {
        get => _gameIcon;
        set => this.RaiseAndSetIfChanged(ref _gameIcon, value);
    }

    public string WarningMessageText
    {
        get => _warningMessageText;
        set => this.RaiseAndSetIfChanged(ref _warningMessageText, value);
    }

    public string CancelText
    {
        get => _cancelText;
        set => this.RaiseAndSetIfChanged(ref _cancelText, value);
    }

    public ReactiveCommand<Unit, Unit> CancelCommand { get; private set; } = null!;

    public string ConfirmText
    {
        get => _confirmText;
        set => this.RaiseAndSetIfChanged(ref _confirmText, value);
    }

    public ReactiveCommand<Unit, Unit> ConfirmCommand { get; private set; } = null!;

    public bool IsConfirmationVisible
    {
        get => _isConfirmationVisible;
        private set => this.RaiseAndSetIfChanged(ref _isConfirmationVisible, value);
    }

    public string UninstallText
    {
        get => _uninstallText;
        set => this.RaiseAndSetIfChanged(ref _uninstallText, value);
    }

    public string UninstallingText
    {
        get => _uninstallingText;
        set => this.RaiseAndSetIfChanged(ref _uninstallingText, value);
    }

    public bool IsUninstallingVisible
    {
        get => _isUninstallingVisible;
        private set => this.RaiseAndSetIfChanged(ref _isUninstallingVisible, value);
    }

    public string ProgressMessage
    {
        get => _progressMessage;
        set => this.RaiseAndSetIfChanged(ref _progressMessage, value);
    }

    public double ProgressBarWidth
    {
        get => _progressBarWidth;
        set => this.RaiseAndSetIfChanged(ref _progressBarWidth, value);
    }

    public string FilesProgressText
    {
        get => _filesProgressText;
        set => this.RaiseAndSetIfChanged(ref _filesProgressText, value);
    }

    public bool IsSuccessVisible
    {
        get => _isSuccessVisible;
        private set => this.RaiseAndSetIfChanged(ref _isSuccessVisible, value);
    }

    public string SuccessText
    {
        get => _successText;
        set => this.RaiseAndSetIfChanged(ref _successText, value);
    }

    public string SuccessMessage
    {
        get => _successMessage;
        set => this.RaiseAndSetIfChanged(ref _successMessage, value);
    }

    public ReactiveCommand<Unit, Unit> CloseCommand { get; private set; } = null!;

    public string CloseText
    {
        get => _closeText;
        set => this.RaiseAndSetIfChanged(ref _closeText, value);
    }

    public bool IsErrorVisible
    {
        get => _isErrorVisible;
        private set => this.RaiseAndSetIfChanged(ref _isErrorVisible, value);
    }

    public string ErrorMessage
    {
        get => _errorMessage;
        set => this.RaiseAndSetIfChanged(ref _errorMessage, value);
    }

    #endregion

    #region Commands

    /// <summary>
    /// Initializes reactive commands for user interactions.
    /// </summary>
    private void InitializeCommands()
    {
        // Set up reactive commands
        CancelCommand = ReactiveCommand.Create(() =>
        {
            // Cancel action - close the window
            var parentWindow = GetParentWindow();
            parentWindow?.Close(UninstallWindowResult.Cancelled);
        });

        CloseCommand = ReactiveCommand.Create(() =>
        {
            var parentWindow = GetParentWindow();
            
            // Close the UninstallWindow with Completed result after success
            if (parentWindow != null)
            {
                parentWindow.Close(UninstallWindowResult.Completed);
            }
        });

        // The panel flags are set on the UI thread before the work starts, so the progress panel
        // appears at once.
        ConfirmCommand = ReactiveCommand.Create(() =>
        {
            // Confirmation action - start uninstall
            IsConfirmationVisible = false;
            IsUninstallingVisible = true;
            // Task.Run keeps the uninstall off the UI thread. The task is discarded, so
            // PerformUninstallAsync catches every exception itself and reports it through
            // ShowError.
            _ = Task.Run(() => PerformUninstallAsync());
        });
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Loads the game icon using the existing IconFactory system.
    /// </summary>
    private void LoadGameIcon()
    {
        // Any exception from loading the game bitmap is swallowed, leaving GameIcon null so the
        // fallback below takes over.
        try
        {
            GameIcon = IconFactory.GetGameIconBitmap();
        }
        catch
        {
            // Continue with default icon if loading fails
        }
        
        // If no custom icon found, create default icon
        GameIcon ??= IconFactory.CreateIcon(
            new System.Drawing.Size(32, 32),
            System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic,
            IconFactory.WindowsBuild.Windows11);
    }

    /// <summary>
    /// Populates the UI with localized text.
    /// </summary>
    private void PopulateLocalizedText()
    {
        // Each text takes the localized resource when it is non-null and otherwise falls back to
        // the English literal.
        TitleText = DesktopUI.TaskBarContextMenuUninstallGame != null 
            ? $"{DesktopUI.LauncherBrandName} - {DesktopUI.TaskBarContextMenuUninstallGame}"
            : $"{DesktopUI.LauncherBrandName} - Uninstall Game";
        UninstallMessage = DesktopUI.UninstallingGame ?? "Uninstalling game...";
        WarningMessageText = DesktopUI.UninstallWarningMessage ?? "Are you sure you want to uninstall the game?";
        CancelText = DesktopUI.UninstallCancelButton ?? "Cancel";
        ConfirmText = DesktopUI.UninstallConfirmButton ?? "Uninstall";
        UninstallText = DesktopUI.UninstallingGame ?? "Uninstalling game...";
        UninstallingText = DesktopUI.UninstallingText ?? "Uninstalling...";
        // The progress text starts from the English "Preparing" text.
        ProgressMessage = "Preparing to uninstall...";
        FilesProgressText = "0/0 files";
        SuccessText = DesktopUI.UninstallSuccessTitle ?? "Uninstall Complete!";
        SuccessMessage = DesktopUI.UninstallSuccessMessage ?? "The game has been successfully uninstalled.";
        CloseText = DesktopUI.UninstallCloseButton ?? "Close";
        ErrorMessage = DesktopUI.UninstallErrorMessage ?? "Uninstall failed. Please try again.";
    }

    public string UninstallMessage { get; set; } = string.Empty;

    /// <summary>
    /// Returns the window that hosts this view model for window operations (close, etc).
    /// </summary>
    private Window? GetParentWindow()
    {
        return _window;
    }

    /// <summary>
    /// Both outcomes are posted to Dispatcher.UIThread because this method runs on a thread-pool
    /// thread. A validation exception shows its own message unchanged, and any other exception is
    /// shown with an "Uninstall failed:" prefix.
    /// </summary>
    private async Task PerformUninstallAsync()
    {
        try
        {
            // Start real uninstall
            await UninstallApiService.UninstallGameAsync((filesProcessed, totalFiles, currentFile, progressPercent) =>
            {
                // The percentage is truncated by the int cast, so 49.9 shows as 49. filesProcessed
                // and totalFiles are not used.
                UpdateProgress((int)progressPercent, currentFile);
            });

            // Show success
            Dispatcher.UIThread.Post(() => ShowSuccess());
        }
        catch (UninstallApiService.UninstallValidationException ex)
        {
            // Validation failed - show error with specific message
            Dispatcher.UIThread.Post(() => ShowError(ex.Message));
        }
        catch (Exception ex)
        {
            Dispatcher.UIThread.Post(() => ShowError($"Uninstall failed: {ex.Message}"));
        }
    }

    /// <summary>
    /// The callback may fire on the worker thread, so every property update is marshalled to the UI
    /// thread. Worked example: 50% gives (560 - 40) * 0.5 = 260 pixels of bar width.
    /// </summary>
    private void UpdateProgress(int percentage, string currentFile)
    {
        Dispatcher.UIThread.Post(() =>
        {
            // Update progress bar (parent window width is 560px, progress bar padding is 20px each side)
            ProgressBarWidth = (560 - 40) * (percentage / 100.0);
            FilesProgressText = $"{percentage}%";
            
            // An empty file name leaves the previous "Processing:" line in place rather than
            // blanking it.
            if (!string.IsNullOrEmpty(currentFile))
            {
                ProgressMessage = $"Processing: {currentFile}";
            }
        });
    }

    /// <summary>
    /// Runs on the UI thread via Post. Hiding all panels first keeps exactly one visible, and the
    /// localized title is replaced with a fixed English one.
    /// </summary>
    private void ShowSuccess()
    {
        UninstallText = "Uninstall Complete!";
        HideAllContainers();
        
        IsSuccessVisible = true;
        TitleText = "GameLauncher NG - Uninstalled";
    }

    /// <summary>
    /// Clears the percentage text so no stale progress remains beside the error message.
    /// </summary>
    private void ShowError(string errorMessage)
    {
        UninstallText = "Uninstall Failed";
        HideAllContainers();
        
        IsErrorVisible = true;
        TitleText = "Error - GameLauncher NG";
        ErrorMessage = errorMessage;
        FilesProgressText = string.Empty;
    }

    private void HideAllContainers()
    {
        IsConfirmationVisible = false;
        IsUninstallingVisible = false;
        IsSuccessVisible = false;
        IsErrorVisible = false;
    }

    #endregion
}
