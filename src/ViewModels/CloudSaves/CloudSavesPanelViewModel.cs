/*
 * Runs the cloud saves panel for one game. When a sync service is present, construction starts a
 * load. The load reads local sync state (toggle, last sync time, stored error), then asks the
 * service for server status to fill the quota bar and version list. Sync-now and version restore
 * both hold the spinner for at least 700 ms, reload the panel, and then turn the outcome into a
 * brief success flash or an error notice. A reactive subscription recomputes the status icon
 * whenever syncing, notice or toggle state changes. The conflict and confirm prompts are injected
 * delegates, so the view decides how to ask.
 */
namespace GameLauncher.ViewModels.CloudSaves
{
    using App = global::GameLauncher.App;
    using System;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;
    using System.Reactive;
    using System.Threading;
    using System.Threading.Tasks;
    using Avalonia.Media;
    using GameLauncher.API.Models.AppModel;
    using GameLauncher.Localization;
    using GameLauncher.Models;
    using GameLauncher.Services;
    using GameLauncher.Services.Analytics;
    using GameLauncher.Services.CloudSaves;
    using Microsoft.Extensions.DependencyInjection;
    using ReactiveUI;

    /// <summary>
    /// The Cloud Saves card content for game properties. All copy is resolved up
    /// here; the view renders and wires the conflict prompt.
    /// </summary>
    public sealed class CloudSavesPanelViewModel : ReactiveObject
    {
        private readonly AppDto _app;
        private readonly string _installDir;
        private readonly ICloudSaveSyncService? _syncService;
        /// <summary>
        /// This is passed straight into SyncUpAsync; the service calls it when it needs the player
        /// to choose a side.
        /// </summary>
        private readonly Func<CloudSaveConflictContext, Task<CloudSaveConflictChoice>> _conflictPrompt;
        private readonly Func<string, Task<bool>> _confirmPrompt;
        /// <summary>
        /// This is set while LoadAsync writes the toggle from stored state, so the setter does not
        /// write the same value back to the service.
        /// </summary>
        private bool _suppressToggleCallback;
        /// <summary>
        /// Holds the timer for the current success flash; FlashSuccess cancels it so a new success
        /// restarts the full window instead of an older timer hiding the flash early.
        /// </summary>
        private CancellationTokenSource? _resultFlashCts;
        /// <summary>
        /// This is true once local state has a last sync time; it only feeds the status visual.
        /// </summary>
        private bool _hasSyncedEver;
        /// <summary>
        /// Records the direction this panel started. RefreshStatusIcon uses it while IsSyncing is
        /// true but the service reports no transfer.
        /// </summary>
        private CloudSaveTransferDirection _panelTransfer = CloudSaveTransferDirection.None;

        /// <summary>
        /// Uses an empty AppDto, no install dir and the service from App.ServiceProvider if one is
        /// registered. The conflict prompt always answers UseLocal, and the confirm prompt always
        /// answers false, so a restore never proceeds.
        /// </summary>
        public CloudSavesPanelViewModel()
            : this(
                  new AppDto(),
                  installDir: null,
                  App.ServiceProvider?.GetService<ICloudSaveSyncService>(),
                  _ => Task.FromResult(CloudSaveConflictChoice.UseLocal),
                  _ => Task.FromResult(false))
        {
        }

        public CloudSavesPanelViewModel(
            AppDto app,
            string? installDir,
            ICloudSaveSyncService? syncService,
            Func<CloudSaveConflictContext, Task<CloudSaveConflictChoice>> conflictPrompt,
            Func<string, Task<bool>> confirmPrompt)
        {
            this._app = app;
            // The ! only hides the nullable warning; a null install dir is stored as is and later
            // handed to the service.
            this._installDir = installDir!;
            this._syncService = syncService;
            this._conflictPrompt = conflictPrompt;
            this._confirmPrompt = confirmPrompt;

            // Refresh is disabled while loading. Sync-now is disabled while IsSyncing, which
            // restores also set, so the two transfers cannot be started together from this panel.
            this.RefreshCommand = ReactiveCommand.CreateFromTask(
                this.RetryAsync,
                this.WhenAnyValue(vm => vm.IsLoading, loading => !loading));
            this.SyncNowCommand = ReactiveCommand.CreateFromTask(
                this.SyncNowAsync,
                this.WhenAnyValue(vm => vm.IsSyncing, syncing => !syncing));
            this.DismissNoticeCommand = ReactiveCommand.Create(this.DismissNotice);

            // Status icon reacts to activity transitions, sync notices, and the
            // machine toggle.
            this.WhenAnyValue(vm => vm.IsSyncing, vm => vm.HasSyncNotice, vm => vm.SyncEnabledOnThisMachine)
                .Subscribe(_ => this.RefreshStatusIcon());

            // Without a service, no load runs and the panel keeps its initial values. The task is
            // discarded because LoadAsync catches its own exceptions.
            if (this._syncService != null)
            {
                _ = this.LoadAsync();
            }
        }

        public string PanelTitle { get; } = DesktopLocalization.Get(DesktopLocalizationID.Desktop_CloudSaves_Title);

        public string LastSyncLabel { get; } = DesktopLocalization.Get(DesktopLocalizationID.Desktop_CloudSaves_LastSync);

        public string SyncToggleLabel { get; } = DesktopLocalization.Get(DesktopLocalizationID.Desktop_CloudSaves_SyncOnThisMachine);

        public string VersionsLabel { get; } = DesktopLocalization.Get(DesktopLocalizationID.Desktop_CloudSaves_Versions);

        public string NoVersionsText { get; } = DesktopLocalization.Get(DesktopLocalizationID.Desktop_CloudSaves_NoVersions);

        public string SyncNowText { get; } = DesktopLocalization.Get(DesktopLocalizationID.Desktop_CloudSaves_SyncNow);

        public string SyncingText { get; } = DesktopLocalization.Get(DesktopLocalizationID.Desktop_CloudSaves_Syncing);

        public string LoadFailedText { get; } = DesktopLocalization.Get(DesktopLocalizationID.Desktop_CloudSaves_LoadFailed);

        public string RetryText { get; } = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_Retry);

        public string SyncNoticeTitle { get; } = DesktopLocalization.Get(DesktopLocalizationID.Desktop_CloudSaves_Error_Title);

        public string DismissText { get; } = DesktopLocalization.Get(DesktopLocalizationID.Desktop_CloudSaves_Error_Dismiss);

        public ObservableCollection<CloudSaveVersionRowViewModel> Versions { get; } = new();

        public string AppTitle => this._app.Title;

        private bool isLoading;

        public bool IsLoading
        {
            get => this.isLoading;
            private set => this.RaiseAndSetIfChanged(ref this.isLoading, value);
        }

        private bool hasError;

        public bool HasError
        {
            get => this.hasError;
            private set => this.RaiseAndSetIfChanged(ref this.hasError, value);
        }

        private bool isSyncing;

        public bool IsSyncing
        {
            get => this.isSyncing;
            private set => this.RaiseAndSetIfChanged(ref this.isSyncing, value);
        }

        private string lastSyncText = string.Empty;

        public string LastSyncText
        {
            get => this.lastSyncText;
            private set => this.RaiseAndSetIfChanged(ref this.lastSyncText, value);
        }

        private string quotaText = string.Empty;

        public string QuotaText
        {
            get => this.quotaText;
            private set => this.RaiseAndSetIfChanged(ref this.quotaText, value);
        }

        private double quotaPercent;

        public double QuotaPercent
        {
            get => this.quotaPercent;
            private set => this.RaiseAndSetIfChanged(ref this.quotaPercent, value);
        }

        /// <summary>
        /// The initial colour matches the below-80% colour chosen in LoadAsync.
        /// </summary>
        private IBrush quotaBarBrush = new SolidColorBrush(Color.Parse("#00A8FF"));

        public IBrush QuotaBarBrush
        {
            get => this.quotaBarBrush;
            private set => this.RaiseAndSetIfChanged(ref this.quotaBarBrush, value);
        }

        // Status icon: a persistent restrained cue of sync outcome, not a live animation.
        private IBrush statusIconBrush = new SolidColorBrush(Color.Parse("#8A93A6"));

        public IBrush StatusIconBrush
        {
            get => this.statusIconBrush;
            private set => this.RaiseAndSetIfChanged(ref this.statusIconBrush, value);
        }

        private string statusIcon = "fa-solid fa-cloud";

        public string StatusIcon
        {
            get => this.statusIcon;
            private set => this.RaiseAndSetIfChanged(ref this.statusIcon, value);
        }

        private bool statusCheckVisible;

        public bool StatusCheckVisible
        {
            get => this.statusCheckVisible;
            private set => this.RaiseAndSetIfChanged(ref this.statusCheckVisible, value);
        }

        private bool syncEnabledOnThisMachine;

        public bool SyncEnabledOnThisMachine
        {
            get => this.syncEnabledOnThisMachine;
            // The UI value means enabled, while the service stores the inverse. Turning the toggle
            // off writes true as the per-machine disabled flag. Raising first also lets the status
            // icon subscription rerun.
            set
            {
                this.RaiseAndSetIfChanged(ref this.syncEnabledOnThisMachine, value);
                if (!this._suppressToggleCallback)
                {
                    this._syncService!.SetSyncDisabledOnThisMachine(this._app.Id, !value);
                }
            }
        }

        private bool hasVersions;

        public bool HasVersions
        {
            get => this.hasVersions;
            private set => this.RaiseAndSetIfChanged(ref this.hasVersions, value);
        }

        // Transient "saved" notice after a successful sync; cleared by a timer.
        private bool showSyncSuccess;

        public bool ShowSyncSuccess
        {
            get => this.showSyncSuccess;
            private set => this.RaiseAndSetIfChanged(ref this.showSyncSuccess, value);
        }

        private bool hasSyncNotice;

        public bool HasSyncNotice
        {
            get => this.hasSyncNotice;
            private set => this.RaiseAndSetIfChanged(ref this.hasSyncNotice, value);
        }

        private string syncNoticeText = string.Empty;

        public string SyncNoticeText
        {
            get => this.syncNoticeText;
            private set => this.RaiseAndSetIfChanged(ref this.syncNoticeText, value);
        }

        private string syncNoticeDetail = string.Empty;

        public string SyncNoticeDetail
        {
            get => this.syncNoticeDetail;
            private set => this.RaiseAndSetIfChanged(ref this.syncNoticeDetail, value);
        }

        public ReactiveCommand<Unit, Unit> RefreshCommand { get; }

        public ReactiveCommand<Unit, Unit> SyncNowCommand { get; }

        public ReactiveCommand<Unit, Unit> DismissNoticeCommand { get; }

        private async Task LoadAsync()
        {
            // HasError is reset at the start, so a retry hides the previous failure while it runs.
            this.IsLoading = true;
            this.HasError = false;
            try
            {
                var local = this._syncService!.GetLocalState(this._app.Id);
                this._suppressToggleCallback = true;
                this.SyncEnabledOnThisMachine = !local.PerMachineDisabled;
                this._suppressToggleCallback = false;
                // The last sync time shows in local "g" format, or as the localized Never text
                // when no sync has been recorded.
                this.LastSyncText = local.LastSyncTimeUtc.HasValue
                    ? local.LastSyncTimeUtc.Value.ToLocalTime().ToString("g", CultureInfo.CurrentCulture)
                    : DesktopLocalization.Get(DesktopLocalizationID.Desktop_CloudSaves_Never);
                this._hasSyncedEver = local.LastSyncTimeUtc.HasValue;
                // The stored notice and the icon are refreshed before the network call, so local
                // state is visible even if the status request fails.
                this.ShowStoredSyncNotice(local);
                this.RefreshStatusIcon();

                var result = await this._syncService!.GetStatusAsync(this._app.Id, CancellationToken.None);
                // A failed or empty result sets HasError and returns before the quota and version
                // rows are touched, so the previous values stay on screen.
                if (!result.IsSuccess || result.Data == null)
                {
                    this.HasError = true;
                    return;
                }

                this.QuotaText = DesktopLocalization.Get(
                    DesktopLocalizationID.Desktop_CloudSaves_QuotaFormat,
                    result.Data.UsedBytes.FormatBytes(),
                    result.Data.PerPlayerQuotaBytes.FormatBytes());
                // For example, 450 MB used of a 500 MB quota gives 90. Usage over the quota is
                // capped at 100. A quota of zero gives 0 instead of dividing by zero.
                this.QuotaPercent = result.Data.PerPlayerQuotaBytes > 0
                    ? Math.Min(100, (double)result.Data.UsedBytes / result.Data.PerPlayerQuotaBytes * 100.0)
                    : 0;
                // At 95% or more the bar is red, at 80% or more amber, and below that blue; 90
                // gives amber.
                this.QuotaBarBrush = new SolidColorBrush(Color.Parse(
                    this.QuotaPercent >= 95 ? "#E5484D" : this.QuotaPercent >= 80 ? "#F5A524" : "#00A8FF"));

                // Rows are rebuilt newest first by CreatedAt, and each row receives
                // RestoreVersionAsync as its restore callback.
                this.Versions.Clear();
                foreach (var version in result.Data.Versions.OrderByDescending(v => v.CreatedAt))
                {
                    this.Versions.Add(new CloudSaveVersionRowViewModel(version, this.RestoreVersionAsync));
                }

                this.HasVersions = this.Versions.Count > 0;
            }
            catch (Exception ex)
            {
                // Only the exception message is logged; the panel shows the generic load-failed
                // state.
                App.LogErrorToFile("[CloudSavesPanel] Load error: " + ex.Message);
                this.HasError = true;
            }
            finally
            {
                // Clearing IsLoading in finally re-enables RefreshCommand on every path, including
                // the early return.
                this.IsLoading = false;
            }
        }

        private async Task SyncNowAsync()
        {
            // Upload bursts are sub-second, so the spinner is held for a perceptual
            // minimum.
            this._panelTransfer = CloudSaveTransferDirection.Upload;
            // _panelTransfer is set before IsSyncing, because the IsSyncing change triggers
            // RefreshStatusIcon, which needs the direction already in place.
            this.IsSyncing = true;
            // The delay starts before the upload, so the two overlap. A 200 ms upload waits about
            // 500 ms more, and a 2 s upload waits nothing extra.
            var minVisible = Task.Delay(700);
            CloudSaveSyncResult result;
            try
            {
                result = await this._syncService!.SyncUpAsync(this._app, this._installDir, this._conflictPrompt, CancellationToken.None);
            }
            catch (Exception ex)
            {
                App.LogErrorToFile("[CloudSavesPanel] Sync error: " + ex.Message);
                result = CloudSaveSyncResult.Failed();
            }
            finally
            {
                // The floor is awaited even when the upload throws, so the spinner never flickers
                // off early on failure.
                await minVisible;
                this.IsSyncing = false;
                this._panelTransfer = CloudSaveTransferDirection.None;
            }

            // The reload comes first because LoadAsync reapplies the stored notice. ApplyResult
            // then runs last, so this attempt's outcome overrides whatever the reload showed.
            await this.LoadAsync();
            this.ApplyResult(result);
        }

        private async Task RestoreVersionAsync(CloudSaveVersionRowViewModel row)
        {
            // Declining the confirmation returns before any state changes, so no spinner appears.
            if (!await this._confirmPrompt(DesktopLocalization.Get(DesktopLocalizationID.Desktop_CloudSaves_RestoreConfirm)))
            {
                return;
            }

            this._panelTransfer = CloudSaveTransferDirection.Download;
            this.IsSyncing = true;
            var minVisible = Task.Delay(700);
            // The result starts as Failed, so the value handed to ApplyResult is Failed unless the
            // service call completes and returns an outcome of its own.
            CloudSaveSyncResult result = CloudSaveSyncResult.Failed();
            try
            {
                result = await this._syncService!.RestoreVersionAsync(this._app, this._installDir, row.VersionId, CancellationToken.None);
                if (result.Outcome == CloudSaveSyncOutcome.Synced)
                {
                    // Only a Synced outcome is tracked, with the restored version id as the
                    // entity.
                    AnalyticsService.TrackAppEvent(this._app.Id, 22, this._app.Title, entityId: row.VersionId);
                }
            }
            catch (Exception ex)
            {
                App.LogErrorToFile("[CloudSavesPanel] Restore error: " + ex.Message);
                result = CloudSaveSyncResult.Failed();
            }
            finally
            {
                await minVisible;
                this.IsSyncing = false;
                this._panelTransfer = CloudSaveTransferDirection.None;
            }

            await this.LoadAsync();
            this.ApplyResult(result);
        }

        // "Nothing to sync" is silent — in-sync is the steady state, not news.
        private void ApplyResult(CloudSaveSyncResult result)
        {
            // Synced and CancelledByPlayer both clear the notice and flash success. Any other
            // outcome with no case here leaves the notice as the preceding reload set it.
            switch (result.Outcome)
            {
                case CloudSaveSyncOutcome.Synced:
                case CloudSaveSyncOutcome.CancelledByPlayer:
                    this.ClearNotice();
                    this.FlashSuccess();
                    break;
                case CloudSaveSyncOutcome.Failed:
                    // A failure shows the described error code with no detail line.
                    this.SetNotice(
                        CloudSaveErrorText.Describe(result.ErrorCode),
                        string.Empty);
                    break;
            }
        }

        private void ShowStoredSyncNotice(CloudSaveLocalState local)
        {
            // When no error is stored, any visible notice is cleared, so a later successful state
            // wipes older messages on reload.
            if (string.IsNullOrEmpty(local.LastErrorCode))
            {
                this.ClearNotice();
                return;
            }

            // The detail shows the last attempt time in local "g" format, or stays empty when no
            // error time was stored.
            var detail = local.LastErrorTimeUtc.HasValue
                ? DesktopLocalization.Get(
                    DesktopLocalizationID.Desktop_CloudSaves_Error_LastAttempt,
                    local.LastErrorTimeUtc.Value.ToLocalTime().ToString("g", CultureInfo.CurrentCulture))
                : string.Empty;
            this.SetNotice(
                CloudSaveErrorText.Describe(local.LastErrorCode),
                detail);
        }

        private void RefreshStatusIcon()
        {
            // The service's live transfer takes priority. The panel's own direction is used only
            // when the service reports none while this panel is syncing.
            var transfer = this._syncService?.CurrentTransfer ?? CloudSaveTransferDirection.None;
            if (transfer == CloudSaveTransferDirection.None && this.IsSyncing)
            {
                transfer = this._panelTransfer;
            }

            var visual = CloudSaveStatusVisual.For(transfer, this.HasSyncNotice, this.IsSyncActive(), this._hasSyncedEver);
            this.StatusIconBrush = new SolidColorBrush(Color.Parse(visual.Colour));
            this.StatusIcon = visual.Icon;
            this.StatusCheckVisible = visual.ShowCheck;
        }

        private bool IsSyncActive()
        {
            try
            {
                // Any exception from the eligibility check counts as inactive, so refreshing the
                // icon from the subscription cannot throw.
                return this._syncService != null && this._syncService.IsEligible(this._app, this._installDir);
            }
            catch
            {
                return false;
            }
        }

        private void SetNotice(string text, string detail)
        {
            // Text and detail are set before the flag, so anything reacting to HasSyncNotice
            // turning true already sees the new text.
            this.SyncNoticeText = text;
            this.SyncNoticeDetail = detail;
            this.HasSyncNotice = true;
        }

        private void ClearNotice()
        {
            // The flag is cleared first, so the notice is hidden before its text is blanked.
            this.HasSyncNotice = false;
            this.SyncNoticeText = string.Empty;
            this.SyncNoticeDetail = string.Empty;
        }

        private void DismissNotice()
        {
            // Clearing the stored error as well means the next LoadAsync does not bring the same
            // notice back.
            this.ClearNotice();
            this._syncService?.ClearLastError(this._app.Id);
        }

        private void FlashSuccess()
        {
            // Cancelling the previous timer makes its RunSuccessFlashAsync return without hiding
            // the flash that this call is about to show.
            this._resultFlashCts?.Cancel();
            this._resultFlashCts = new CancellationTokenSource();
            _ = this.RunSuccessFlashAsync(this._resultFlashCts.Token);
        }

        private async Task RunSuccessFlashAsync(CancellationToken token)
        {
            this.ShowSyncSuccess = true;
            try
            {
                // A cancelled delay throws TaskCanceledException. Returning there leaves
                // ShowSyncSuccess untouched, because a newer flash now owns it.
                await Task.Delay(2500, token);
            }
            catch (TaskCanceledException)
            {
                return;
            }

            this.ShowSyncSuccess = false;
        }

        private async Task RetryAsync()
        {
            // The 700 ms floor applies to the command's execution only. IsLoading is cleared as
            // soon as LoadAsync finishes, even if the delay is still running.
            var minVisible = Task.Delay(700);
            await this.LoadAsync();
            await minVisible;
        }
    }
}
