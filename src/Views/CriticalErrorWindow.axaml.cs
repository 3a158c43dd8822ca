/*
 * Shows a critical error message with the path of its log file and lets the user either open that
 * log or dismiss the window; both choices close it. The view model holds the message and path, and
 * its two commands are wired to handlers that record each step through App.LogErrorToFile.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using GameLauncher.ViewModels.Windows;
using System;
using System.Diagnostics;
using System.IO;
using System.Reactive.Linq;
using GameLauncher.Services.Analytics;
namespace GameLauncher.Views;

public partial class CriticalErrorWindow : Window
{
    public CriticalErrorWindowViewModel ViewModel { get; }

    public CriticalErrorWindow()
    {
        InitializeComponent();
        ViewModel = new CriticalErrorWindowViewModel();
        DataContext = ViewModel;
    }

    /// <summary>
    /// Chains to the parameterless constructor first so ViewModel and DataContext exist before the
    /// message and path are set; only this overload subscribes the command handlers.
    /// </summary>
    public CriticalErrorWindow(string errorMessage, string logFilePath) : this()
    {
        ViewModel.ErrorMessage = errorMessage;
        ViewModel.LogFilePath = logFilePath;
        SubscribeToCommands();
        GameLauncher.App.LogErrorToFile($"[CriticalErrorWindow] Opened with error: {errorMessage}");
        GameLauncher.App.LogErrorToFile($"[CriticalErrorWindow] Log file path: {logFilePath}");
    }

    private void SubscribeToCommands()
    {
        // Each value a command emits runs its handler; the value itself is ignored.
        ViewModel.OpenLogCommand.Subscribe(_ => HandleOpenLogCommand());
        ViewModel.CloseCommand.Subscribe(_ => HandleCloseCommand());
    }

    private void HandleOpenLogCommand()
    {
        try
        {
            AnalyticsService.TrackUiClick("action-launcher", "open-error-log", "Open Error Log");
            if (File.Exists(ViewModel.LogFilePath))
            {
                GameLauncher.App.LogErrorToFile($"[CriticalErrorWindow] Opening log file: {ViewModel.LogFilePath}");
                // UseShellExecute lets the operating system open the log with the application
                // associated with its file type.
                Process.Start(new ProcessStartInfo
                {
                    FileName = ViewModel.LogFilePath,
                    UseShellExecute = true
                });
            }
            else
            {
                GameLauncher.App.LogErrorToFile($"[CriticalErrorWindow] Log file not found: {ViewModel.LogFilePath}");
            }
        }
        catch (Exception ex)
        {
            GameLauncher.App.LogErrorToFile($"[CriticalErrorWindow] Error opening log file: {ex.Message}");
        }
        // Reached after success, a missing file or a caught exception, so this button always
        // dismisses the window.
        Close();
    }

    private void HandleCloseCommand()
    {
        GameLauncher.App.LogErrorToFile("[CriticalErrorWindow] Closed by user");
        Close();
    }

    private void CloseButton_ActualThemeVariantChanged(object? sender, EventArgs e)
    {
    }

    private void CloseButton_ActualThemeVariantChanged_1(object? sender, EventArgs e)
    {
    }
}
