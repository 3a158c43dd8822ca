/*
 * A display row for one cloud save version. It formats number, date, machine and size once in the
 * constructor, and it exposes a restore command that passes the row back to a callback supplied by
 * the owner. Restore is offered only for versions that are not the head.
 */
using System.Globalization;
using System.Reactive;
using GameLauncher.Localization;
using GameLauncher.Models;
using GameLauncher.Services.CloudSaves;
using ReactiveUI;

namespace GameLauncher.ViewModels.CloudSaves;

public sealed class CloudSaveVersionRowViewModel : ReactiveObject
{
    public long VersionId { get; }
    public string VersionText { get; }
    public string DateText { get; }
    public string MachineText { get; }
    public string SizeText { get; }
    public bool IsHead { get; }
    public bool CanRestore => !IsHead;
    public string CurrentLabel { get; } = DesktopLocalization.Get(DesktopLocalizationID.Desktop_CloudSaves_Current);
    public string RestoreLabel { get; } = DesktopLocalization.Get(DesktopLocalizationID.Desktop_CloudSaves_Restore);
    public ReactiveCommand<Unit, Unit> RestoreCommand { get; }

    public CloudSaveVersionRowViewModel(CloudSaveVersionDto version, Func<CloudSaveVersionRowViewModel, Task> restoreCallback)
    {
        VersionId = version.Id;
        VersionText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_CloudSaves_VersionFormat, version.VersionNumber);
        // Converts to local time, then uses the short date and time pattern ("g") of the current
        // culture.
        DateText = version.CreatedAt.ToLocalTime().ToString("g", CultureInfo.CurrentCulture);
        // A blank or whitespace-only machine name shows the localized unknown text instead.
        MachineText = string.IsNullOrWhiteSpace(version.MachineName)
            ? DesktopLocalization.Get(DesktopLocalizationID.Desktop_CloudSaves_Unknown)
            : version.MachineName;
        SizeText = Utility.FormatBytes(version.SizeBytes);
        IsHead = version.IsHead;
        // The callback receives this row, so the owner can read VersionId; the command is not
        // gated on CanRestore.
        RestoreCommand = ReactiveCommand.CreateFromTask(() => restoreCallback(this));
    }
}
