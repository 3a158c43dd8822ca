using System.IO;
using System.Reactive;
using ReactiveUI;

namespace GameLauncher.ViewModels.Windows;

/// <summary>
/// Fatal-error screen. Texts are fixed English: localization may be what failed.
/// The window subscribes to both commands.
/// </summary>
public class CriticalErrorWindowViewModel : ReactiveObject
{
    private string _errorMessage = string.Empty;
    private string _logFilePath = string.Empty;

    public string WindowTitle => "Critical Error";
    public string HeaderText => "The launcher ran into a critical error";
    public string OpenLogButtonText => "Open Log";
    public string CloseButtonText => "Close";

    public string ErrorMessage { get => _errorMessage; set => this.RaiseAndSetIfChanged(ref _errorMessage, value ?? string.Empty); }

    public string LogFilePath
    {
        get => _logFilePath;
        set
        {
            this.RaiseAndSetIfChanged(ref _logFilePath, value ?? string.Empty);
            this.RaisePropertyChanged(nameof(HasLogFile));
        }
    }

    public bool HasLogFile => !string.IsNullOrEmpty(LogFilePath) && File.Exists(LogFilePath);

    public ReactiveCommand<Unit, Unit> OpenLogCommand { get; } = ReactiveCommand.Create(() => { });
    public ReactiveCommand<Unit, Unit> CloseCommand { get; } = ReactiveCommand.Create(() => { });
}
