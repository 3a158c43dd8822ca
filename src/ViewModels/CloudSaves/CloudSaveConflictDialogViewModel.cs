/*
 * Builds every display string for the cloud save conflict dialog once, in the constructor, from a
 * CloudSaveConflictContext. It fills the localized labels and formats the local and cloud
 * timestamps, sizes, cloud device name and cloud version number. Nothing changes after
 * construction, so the properties are plain getters with no change notification. The three
 * commands are synchronous and only raise CloseRequested with their own choice. The listener
 * decides what happens next.
 */
namespace GameLauncher.ViewModels.CloudSaves
{
    using System;
    using System.Globalization;
    using System.Reactive;
    using GameLauncher.Localization;
    using GameLauncher.Models;
    using GameLauncher.Services.CloudSaves;
    using ReactiveUI;

    /// <summary>
    /// Conflict dialog content: what the server holds against what this PC has.
    /// Pure content; the window layer hosts it and relays <see cref="CloseRequested"/>.
    /// </summary>
    public sealed class CloudSaveConflictDialogViewModel : ReactiveObject
    {
        private readonly CloudSaveConflictContext _context;

        /// <summary>
        /// Chains to the main constructor with a context that sets only AppName to an empty string,
        /// so every other value comes from CloudSaveConflictContext's own defaults.
        /// </summary>
        public CloudSaveConflictDialogViewModel()
            : this(new CloudSaveConflictContext { AppName = string.Empty })
        {
        }

        public CloudSaveConflictDialogViewModel(CloudSaveConflictContext context)
        {
            // A null context throws here, before any of its members are read.
            this._context = context ?? throw new ArgumentNullException(nameof(context));
            this.IsPreLaunch = context.IsPreLaunch;
            this.TitleText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_CloudSaves_Conflict_Title);
            this.AppName = context.AppName;
            // IsPreLaunch picks between the pre-launch and post-exit wording, and IsPostExit is
            // derived from the same flag.
            this.SubtitleText = this.IsPreLaunch
                ? DesktopLocalization.Get(DesktopLocalizationID.Desktop_CloudSaves_Conflict_PreLaunchSubtitle)
                : DesktopLocalization.Get(DesktopLocalizationID.Desktop_CloudSaves_Conflict_PostExitSubtitle);
            this.LocalCardTitle = DesktopLocalization.Get(DesktopLocalizationID.Desktop_CloudSaves_Conflict_LocalCard);
            this.CloudCardTitle = DesktopLocalization.Get(DesktopLocalizationID.Desktop_CloudSaves_Conflict_CloudCard);
            this.LastModifiedLabel = DesktopLocalization.Get(DesktopLocalizationID.Desktop_CloudSaves_Conflict_LastModified);
            this.SizeLabel = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_Size);
            this.DeviceLabel = DesktopLocalization.Get(DesktopLocalizationID.Desktop_CloudSaves_Conflict_Device);
            // The local timestamp goes through FormatTimestamp, so a missing or default value
            // shows the localized Unknown text rather than a date.
            this.LocalLastModifiedText = FormatTimestamp(context.LocalLastModifiedUtc);
            this.LocalSizeText = context.LocalSizeBytes.FormatBytes();
            this.CloudLastModifiedText = FormatTimestamp(context.CloudHead.ClientTimestampUtc);
            // A null, empty or whitespace-only machine name falls back to the Unknown text. The !
            // only silences the nullable warning, because IsNullOrWhiteSpace has already excluded
            // null.
            this.CloudDeviceText = string.IsNullOrWhiteSpace(context.CloudHead.MachineName)
                ? DesktopLocalization.Get(DesktopLocalizationID.Desktop_CloudSaves_Unknown)
                : context.CloudHead.MachineName!;
            this.CloudSizeText = context.CloudHead.SizeBytes.FormatBytes();
            // The localized pattern receives VersionNumber as its only argument and is formatted
            // with the current culture.
            this.CloudVersionText = string.Format(
                CultureInfo.CurrentCulture,
                DesktopLocalization.Get(DesktopLocalizationID.Desktop_CloudSaves_VersionFormat),
                context.CloudHead.VersionNumber);
            this.UseCloudText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_CloudSaves_Conflict_UseCloud);
            this.UseLocalText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_CloudSaves_Conflict_UseLocal);
            this.CancelLaunchText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_CloudSaves_Conflict_CancelLaunch);
            this.UploadMineText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_CloudSaves_Conflict_UploadMine);
            this.KeepCloudText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_CloudSaves_Conflict_KeepCloud);

            // Each command maps one button to one CloudSaveConflictChoice value and does nothing
            // else.
            this.UseCloudCommand = ReactiveCommand.Create(() => this.RequestClose(CloudSaveConflictChoice.UseCloud));
            this.UseLocalCommand = ReactiveCommand.Create(() => this.RequestClose(CloudSaveConflictChoice.UseLocal));
            this.CancelLaunchCommand = ReactiveCommand.Create(() => this.RequestClose(CloudSaveConflictChoice.CancelLaunch));
        }

        /// <summary>Raised when the user picks an action; carries the chosen direction.</summary>
        public event EventHandler<CloudSaveConflictChoice>? CloseRequested;

        public string TitleText { get; }

        public string AppName { get; }

        public string SubtitleText { get; }

        public bool IsPreLaunch { get; }

        /// <summary>
        /// This is the complement of IsPreLaunch, so exactly one of the two is true for any
        /// instance.
        /// </summary>
        public bool IsPostExit => !this.IsPreLaunch;

        public string LocalCardTitle { get; }

        public string CloudCardTitle { get; }

        public string LastModifiedLabel { get; }

        public string SizeLabel { get; }

        public string DeviceLabel { get; }

        public string LocalLastModifiedText { get; }

        public string LocalSizeText { get; }

        public string CloudLastModifiedText { get; }

        public string CloudDeviceText { get; }

        public string CloudSizeText { get; }

        public string CloudVersionText { get; }

        public string UseCloudText { get; }

        public string UseLocalText { get; }

        public string CancelLaunchText { get; }

        public string UploadMineText { get; }

        public string KeepCloudText { get; }

        public ReactiveCommand<Unit, Unit> UseCloudCommand { get; }

        public ReactiveCommand<Unit, Unit> UseLocalCommand { get; }

        public ReactiveCommand<Unit, Unit> CancelLaunchCommand { get; }

        /// <summary>
        /// With no subscriber, the null-conditional makes this a no-op, so the commands then have
        /// no visible effect.
        /// </summary>
        private void RequestClose(CloudSaveConflictChoice choice) => this.CloseRequested?.Invoke(this, choice);

        private static string FormatTimestamp(DateTimeOffset? timestamp)
        {
            // Both null and default(DateTimeOffset) count as unknown, so an unset timestamp never
            // prints as the year 1 date.
            if (timestamp == null || timestamp.Value == default(DateTimeOffset))
            {
                return DesktopLocalization.Get(DesktopLocalizationID.Desktop_CloudSaves_Unknown);
            }

            // The value is converted to the machine's time zone and then formatted with "g", which
            // gives short date plus short time in the current culture.
            return timestamp.Value.ToLocalTime()
                .ToString("g", CultureInfo.CurrentCulture);
        }
    }
}
