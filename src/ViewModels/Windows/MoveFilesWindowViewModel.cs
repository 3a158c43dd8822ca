using System;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using GameLauncher.Localization;
using ReactiveUI;

namespace GameLauncher.ViewModels.Windows;

/// <summary>
/// Confirms and performs moving a game's files from the old install folder to the new one.
/// Result is true once every file stands in the new folder.
/// </summary>
public class MoveFilesWindowViewModel : ReactiveObject
{
    private bool _isMoving;
    private string _statusText = string.Empty;
    private string _errorMessage = string.Empty;

    public string OldPath { get; }
    public string NewPath { get; }
    public bool Result { get; private set; }

    public string WindowTitle => DesktopLocalization.Get(DesktopLocalizationID.Desktop_MoveFiles_Title);
    public string HeaderText => DesktopLocalization.Get(DesktopLocalizationID.Desktop_MoveFiles_Header);
    public string DescriptionText => DesktopLocalization.Get(DesktopLocalizationID.Desktop_MoveFiles_Description);
    public string WarningText => DesktopLocalization.Get(DesktopLocalizationID.Desktop_MoveFiles_IncludesAllEnvironments);
    public string CurrentLocationLabel => DesktopLocalization.Get(DesktopLocalizationID.Desktop_MoveFiles_From);
    public string NewLocationLabel => DesktopLocalization.Get(DesktopLocalizationID.Desktop_MoveFiles_To);
    public string CancelButtonText => DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_Cancel);
    public string MoveButtonText => DesktopLocalization.Get(IsMoving ? DesktopLocalizationID.Desktop_MoveFiles_Moving : DesktopLocalizationID.Desktop_MoveFiles_MoveButton);

    public bool IsMoving
    {
        get => _isMoving;
        private set
        {
            this.RaiseAndSetIfChanged(ref _isMoving, value);
            this.RaisePropertyChanged(nameof(MoveButtonText));
            this.RaisePropertyChanged(nameof(CanMove));
        }
    }

    public bool CanMove => !IsMoving && !string.IsNullOrEmpty(OldPath) && !string.IsNullOrEmpty(NewPath);
    public string StatusText { get => _statusText; private set => this.RaiseAndSetIfChanged(ref _statusText, value); }
    public bool HasError => !string.IsNullOrEmpty(ErrorMessage);

    public string ErrorMessage
    {
        get => _errorMessage;
        private set
        {
            this.RaiseAndSetIfChanged(ref _errorMessage, value);
            this.RaisePropertyChanged(nameof(HasError));
        }
    }

    public ReactiveCommand<Unit, Unit> MoveCommand { get; }
    public ReactiveCommand<Unit, Unit> CancelCommand { get; }
    public Interaction<Unit, Unit> RequestClose { get; } = new();

    public MoveFilesWindowViewModel() : this(string.Empty, string.Empty)
    {
    }

    public MoveFilesWindowViewModel(string oldPath, string newPath)
    {
        OldPath = oldPath ?? string.Empty;
        NewPath = newPath ?? string.Empty;
        MoveCommand = ReactiveCommand.CreateFromTask(MoveAsync, this.WhenAnyValue(x => x.CanMove));
        CancelCommand = ReactiveCommand.CreateFromTask(async () =>
        {
            Result = false;
            await RequestClose.Handle(Unit.Default);
        }, this.WhenAnyValue(x => x.IsMoving).Select(moving => !moving));
    }

    private async Task MoveAsync()
    {
        IsMoving = true;
        ErrorMessage = string.Empty;
        try
        {
            StatusText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_MoveFiles_CheckingSpace);
            var files = Directory.GetFiles(OldPath, "*", SearchOption.AllDirectories);
            var needed = files.Sum(f => new FileInfo(f).Length);
            Directory.CreateDirectory(NewPath);
            var sameDrive = string.Equals(Path.GetPathRoot(Path.GetFullPath(OldPath)), Path.GetPathRoot(Path.GetFullPath(NewPath)), StringComparison.OrdinalIgnoreCase);
            if (!sameDrive && new DriveInfo(Path.GetFullPath(NewPath)).AvailableFreeSpace < needed)
            {
                ErrorMessage = DesktopLocalization.Get(DesktopLocalizationID.Desktop_MoveFiles_ErrorInsufficientSpace);
                return;
            }

            StatusText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_MoveFiles_MovingFiles);
            var done = 0;
            await Task.Run(() =>
            {
                foreach (var file in files)
                {
                    var target = Path.Combine(NewPath, Path.GetRelativePath(OldPath, file));
                    Directory.CreateDirectory(Path.GetDirectoryName(target)!);
                    File.Move(file, target, overwrite: true);
                    var n = ++done;
                    Avalonia.Threading.Dispatcher.UIThread.Post(() => StatusText =
                        DesktopLocalization.Get(DesktopLocalizationID.Desktop_MoveFiles_MovingProgress, n, files.Length));
                }
                // Empty folders left behind in the old location go too.
                foreach (var dir in Directory.GetDirectories(OldPath, "*", SearchOption.AllDirectories).OrderByDescending(d => d.Length))
                    if (!Directory.EnumerateFileSystemEntries(dir).Any()) Directory.Delete(dir);
            });

            StatusText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_MoveFiles_Success);
            Result = true;
            await RequestClose.Handle(Unit.Default);
        }
        catch (Exception ex)
        {
            GameLauncher.App.LogErrorToFile($"[MoveFilesWindowViewModel] Move failed: {ex.Message}");
            ErrorMessage = DesktopLocalization.Get(DesktopLocalizationID.Desktop_MoveFiles_ErrorGeneral);
        }
        finally
        {
            IsMoving = false;
        }
    }
}
