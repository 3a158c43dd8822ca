/*
 * Shows a compact set of controls while the current app runs, one group for its primary executable
 * and one for its secondary. It decides which close, close-all, launch and launch-another controls
 * are visible and what they say, and it carries out those actions through the execution service.
 * StartProcessMonitoring subscribes to the current app's IsPlaying and CurrentStatus changes.
 * Those changes, successful launches, completed closes and process-exit callbacks all lead to
 * UpdateButtonStates, which re-derives the controls from the processes found running. When neither
 * executable is running, it asks the view once, through RequestExitOptimizedMode, to leave this
 * mode; StopProcessMonitoring tears the monitoring down and re-arms that request. Confirmations
 * and launch errors go to the view through ReactiveUI interactions, and other installed games are
 * listed for cross-game launch and polled every two seconds.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using GameLauncher.API.Models.AppModel;
using GameLauncher.Helpers;
using GameLauncher.Localization;
using GameLauncher.Models.App;
using GameLauncher.Models.App.Interfaces;
using GameLauncher.Models.Patcher.Manifest;
using GameLauncher.Services;
using GameLauncher.Services.App;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;

namespace GameLauncher.ViewModels.UI
{
    using App = global::GameLauncher.App;
    /// <summary>
    /// Each app has two executable slots, primary and secondary. If both slots have the same file
    /// path and the same base arguments, the slots are told apart by the execution service's
    /// per-slot tracking. Otherwise a process is assigned to a slot by matching its path and its
    /// arguments after instance overrides.
    /// </summary>
    public class OptimizedModeViewModel : ReactiveObject
    {
        /// <summary>
        /// Every running check, instance count, monitored process handle and launch in this class
        /// goes through this service.
        /// </summary>
        private readonly IAppExecutionService _executionService;
        /// <summary>
        /// CurrentApp is read again on every call and never cached in a field. Each command and
        /// update therefore acts on whichever app is current at that moment, and returns early when
        /// it is null.
        /// </summary>
        private readonly IAppLibraryManager _libraryManager;
        /// <summary>
        /// UpdateGameStatus runs after each launch, close and exit callback, before the buttons are
        /// recomputed.
        /// </summary>
        private readonly IAppStatusManager _statusManager;
        /// <summary>
        /// Stored as a delegate and evaluated on each use, so a changed directory takes effect on
        /// the next update without rebuilding the view model.
        /// </summary>
        private readonly Func<string> _getMainAppDirectory;
        /// <summary>
        /// May return null. The result is handed as is to GetPlatformSettings, whose settings
        /// supply the names, paths, arguments and limits used throughout.
        /// </summary>
        private readonly Func<AppEnvironmentDto?> _getCurrentEnvironment;

        /// <summary>
        /// Set by StartProcessMonitoring and disposed by StopProcessMonitoring.
        /// </summary>
        private IDisposable? _statusSubscription;
        /// <summary>
        /// Exists only while at least one other game is listed; it refreshes those items' running
        /// state.
        /// </summary>
        private Timer? _otherGamesTimer;
        /// <summary>
        /// Latch that ensures RequestExitOptimizedMode is raised once when nothing is running, even
        /// though later events keep calling UpdateButtonStates. Only StopProcessMonitoring clears
        /// it.
        /// </summary>
        private bool _isExitingOptimizedMode = false;

        /// <summary>
        /// Format and fallback strings are kept in fields because every update combines them with
        /// display names and counts. RefreshLocalization reloads them, so a language change shows
        /// up on the next UpdateButtonStates.
        /// </summary>
        private string _closeButtonFormatText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_OptimizedMode_CloseButton_Format);
        private string _launchButtonFormatText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_OptimizedMode_LaunchButton_Format);
        private string _confirmCloseMessageFormatText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_OptimizedMode_ConfirmClose_Message);
        private string _primaryFallbackText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_OptimizedMode_Primary);
        private string _secondaryFallbackText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_OptimizedMode_Secondary);
        private string _launchAnotherFormatText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_OptimizedMode_LaunchAnother_Format);
        private string _closeAllFormatText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_OptimizedMode_CloseAll_Format);
        private string _instanceCountFormatText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_OptimizedMode_InstanceCount_Format);
        private string _maxInstancesReachedText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_OptimizedMode_MaxInstancesReached);

        private string _titleText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_OptimizedMode_Title);
        private string _subtitleText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_OptimizedMode_Subtitle);

        private bool _closePrimaryButtonVisible;
        private bool _closePrimaryButtonEnabled = true;
        /// <summary>
        /// Starts with the localized Primary fallback as the name. UpdateButtonStates replaces it
        /// with the configured display name once it finds the slot running.
        /// </summary>
        private string _closePrimaryButtonText = string.Format(DesktopLocalization.Get(DesktopLocalizationID.Desktop_OptimizedMode_CloseButton_Format), DesktopLocalization.Get(DesktopLocalizationID.Desktop_OptimizedMode_Primary));

        private bool _closeSecondaryButtonVisible;
        private bool _closeSecondaryButtonEnabled = true;
        private string _closeSecondaryButtonText = string.Format(DesktopLocalization.Get(DesktopLocalizationID.Desktop_OptimizedMode_CloseButton_Format), DesktopLocalization.Get(DesktopLocalizationID.Desktop_OptimizedMode_Secondary));

        private bool _launchButtonVisible;
        private string _launchButtonText = string.Format(DesktopLocalization.Get(DesktopLocalizationID.Desktop_OptimizedMode_LaunchButton_Format), DesktopLocalization.Get(DesktopLocalizationID.Desktop_OptimizedMode_Primary));

        private string _confirmCloseTitleText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_OptimizedMode_ConfirmClose_Title);
        private string _errorTitleText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_Error);
        private string _closingText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_OptimizedMode_Closing_Ellipsis);
        private string _launchFailedText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_OptimizedMode_LaunchFailed);

        /// <summary>
        /// Count and launch-another texts stay empty until UpdateButtonStates finds the slot
        /// running with multiple executions enabled.
        /// </summary>
        private string _primaryInstanceCountText = "";
        private bool _primaryInstanceCountVisible;
        private string _secondaryInstanceCountText = "";
        private bool _secondaryInstanceCountVisible;

        private string _launchAnotherPrimaryText = "";
        private bool _launchAnotherPrimaryVisible;
        private string _launchAnotherSecondaryText = "";
        private bool _launchAnotherSecondaryVisible;

        private string _closeAllPrimaryText = "";
        private bool _closeAllPrimaryVisible;
        /// <summary>
        /// True while a close-all runs for the primary slot. This stops UpdateButtonStates from
        /// overwriting the closing label with a new count. It is cleared in
        /// CloseAllInstancesAsync's finally block, or by UpdateButtonStates when the slot is no
        /// longer running.
        /// </summary>
        private bool _isClosingPrimary;
        private string _closeAllSecondaryText = "";
        private bool _closeAllSecondaryVisible;
        private bool _isClosingSecondary;

        public ICommand ClosePrimaryCommand { get; }
        public ICommand CloseSecondaryCommand { get; }
        public ICommand LaunchCommand { get; }
        public ICommand LaunchAnotherPrimaryCommand { get; }
        public ICommand LaunchAnotherSecondaryCommand { get; }
        public ICommand CloseAllPrimaryCommand { get; }
        public ICommand CloseAllSecondaryCommand { get; }

        private bool _hasOtherGames;
        private string _otherGamesTitleText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_OptimizedMode_OtherGames_Title);

        /// <summary>
        /// Rebuilt by PopulateOtherGames each time monitoring starts. Each item holds a reference
        /// to this view model and to the execution service.
        /// </summary>
        public ObservableCollection<OtherGameItem> OtherGames { get; } = new ObservableCollection<OtherGameItem>();

        /// <summary>
        /// The view answers the formatted message with the user's choice. Both close paths stop
        /// without touching any process when the answer is false.
        /// </summary>
        public Interaction<string, bool> ConfirmClose { get; } = new Interaction<string, bool>();
        /// <summary>
        /// Receives the full launch failure text. It is used only when LaunchGameAsync reports
        /// failure; caught exceptions are only logged.
        /// </summary>
        public Interaction<string, Unit> ShowError { get; } = new Interaction<string, Unit>();
        /// <summary>
        /// Raised from a background task once both slots are stopped. ReactiveUI's Handle throws
        /// when no handler is registered, and that exception is caught and logged where it is
        /// raised.
        /// </summary>
        public Interaction<Unit, Unit> RequestExitOptimizedMode { get; } = new Interaction<Unit, Unit>();

        public string TitleText
        {
            get => _titleText;
            set => this.RaiseAndSetIfChanged(ref _titleText, value);
        }

        public string SubtitleText
        {
            get => _subtitleText;
            set => this.RaiseAndSetIfChanged(ref _subtitleText, value);
        }

        public bool ClosePrimaryButtonVisible
        {
            get => _closePrimaryButtonVisible;
            set => this.RaiseAndSetIfChanged(ref _closePrimaryButtonVisible, value);
        }

        public bool ClosePrimaryButtonEnabled
        {
            get => _closePrimaryButtonEnabled;
            set => this.RaiseAndSetIfChanged(ref _closePrimaryButtonEnabled, value);
        }

        public string ClosePrimaryButtonText
        {
            get => _closePrimaryButtonText;
            set => this.RaiseAndSetIfChanged(ref _closePrimaryButtonText, value);
        }

        public bool CloseSecondaryButtonVisible
        {
            get => _closeSecondaryButtonVisible;
            set => this.RaiseAndSetIfChanged(ref _closeSecondaryButtonVisible, value);
        }

        public bool CloseSecondaryButtonEnabled
        {
            get => _closeSecondaryButtonEnabled;
            set => this.RaiseAndSetIfChanged(ref _closeSecondaryButtonEnabled, value);
        }

        public string CloseSecondaryButtonText
        {
            get => _closeSecondaryButtonText;
            set => this.RaiseAndSetIfChanged(ref _closeSecondaryButtonText, value);
        }

        public bool LaunchButtonVisible
        {
            get => _launchButtonVisible;
            set => this.RaiseAndSetIfChanged(ref _launchButtonVisible, value);
        }

        public string LaunchButtonText
        {
            get => _launchButtonText;
            set => this.RaiseAndSetIfChanged(ref _launchButtonText, value);
        }

        public string ConfirmCloseTitleText
        {
            get => _confirmCloseTitleText;
            set => this.RaiseAndSetIfChanged(ref _confirmCloseTitleText, value);
        }

        public string ErrorTitleText
        {
            get => _errorTitleText;
            set => this.RaiseAndSetIfChanged(ref _errorTitleText, value);
        }

        public string ClosingText
        {
            get => _closingText;
            set => this.RaiseAndSetIfChanged(ref _closingText, value);
        }

        public string LaunchFailedText
        {
            get => _launchFailedText;
            set => this.RaiseAndSetIfChanged(ref _launchFailedText, value);
        }

        public string PrimaryInstanceCountText
        {
            get => _primaryInstanceCountText;
            set => this.RaiseAndSetIfChanged(ref _primaryInstanceCountText, value);
        }

        public bool PrimaryInstanceCountVisible
        {
            get => _primaryInstanceCountVisible;
            set => this.RaiseAndSetIfChanged(ref _primaryInstanceCountVisible, value);
        }

        public string SecondaryInstanceCountText
        {
            get => _secondaryInstanceCountText;
            set => this.RaiseAndSetIfChanged(ref _secondaryInstanceCountText, value);
        }

        public bool SecondaryInstanceCountVisible
        {
            get => _secondaryInstanceCountVisible;
            set => this.RaiseAndSetIfChanged(ref _secondaryInstanceCountVisible, value);
        }

        public bool LaunchAnotherPrimaryVisible
        {
            get => _launchAnotherPrimaryVisible;
            set => this.RaiseAndSetIfChanged(ref _launchAnotherPrimaryVisible, value);
        }

        public string LaunchAnotherPrimaryText
        {
            get => _launchAnotherPrimaryText;
            set => this.RaiseAndSetIfChanged(ref _launchAnotherPrimaryText, value);
        }

        public bool LaunchAnotherSecondaryVisible
        {
            get => _launchAnotherSecondaryVisible;
            set => this.RaiseAndSetIfChanged(ref _launchAnotherSecondaryVisible, value);
        }

        public string LaunchAnotherSecondaryText
        {
            get => _launchAnotherSecondaryText;
            set => this.RaiseAndSetIfChanged(ref _launchAnotherSecondaryText, value);
        }

        public bool CloseAllPrimaryVisible
        {
            get => _closeAllPrimaryVisible;
            set => this.RaiseAndSetIfChanged(ref _closeAllPrimaryVisible, value);
        }

        /// <summary>
        /// Also bindable, so the view can reflect a close-all in progress for the primary slot.
        /// </summary>
        public bool IsClosingPrimary
        {
            get => _isClosingPrimary;
            set => this.RaiseAndSetIfChanged(ref _isClosingPrimary, value);
        }

        public string CloseAllPrimaryText
        {
            get => _closeAllPrimaryText;
            set => this.RaiseAndSetIfChanged(ref _closeAllPrimaryText, value);
        }

        public bool CloseAllSecondaryVisible
        {
            get => _closeAllSecondaryVisible;
            set => this.RaiseAndSetIfChanged(ref _closeAllSecondaryVisible, value);
        }

        public bool IsClosingSecondary
        {
            get => _isClosingSecondary;
            set => this.RaiseAndSetIfChanged(ref _isClosingSecondary, value);
        }

        public string CloseAllSecondaryText
        {
            get => _closeAllSecondaryText;
            set => this.RaiseAndSetIfChanged(ref _closeAllSecondaryText, value);
        }

        public bool HasOtherGames
        {
            get => _hasOtherGames;
            set => this.RaiseAndSetIfChanged(ref _hasOtherGames, value);
        }

        public string OtherGamesTitleText
        {
            get => _otherGamesTitleText;
            set => this.RaiseAndSetIfChanged(ref _otherGamesTitleText, value);
        }

        /// <summary>
        /// All five dependencies are required. The commands are created before RefreshLocalization,
        /// whose trailing UpdateButtonStates call returns early while CurrentApp is null.
        /// </summary>
        public OptimizedModeViewModel(
            IAppExecutionService executionService,
            IAppLibraryManager libraryManager,
            IAppStatusManager statusManager,
            Func<string> getMainAppDirectory,
            Func<AppEnvironmentDto?> getCurrentEnvironment)
        {
            _executionService = executionService ?? throw new ArgumentNullException(nameof(executionService));
            _libraryManager = libraryManager ?? throw new ArgumentNullException(nameof(libraryManager));
            _statusManager = statusManager ?? throw new ArgumentNullException(nameof(statusManager));
            _getMainAppDirectory = getMainAppDirectory ?? throw new ArgumentNullException(nameof(getMainAppDirectory));
            _getCurrentEnvironment = getCurrentEnvironment ?? throw new ArgumentNullException(nameof(getCurrentEnvironment));

            // A ReactiveCommand reports itself as not executable while its task runs, so the same
            // button cannot start a second run until the first finishes. The CancellationToken it
            // supplies reaches the Task.Run and Task.Delay calls in the close paths.
            ClosePrimaryCommand = ReactiveCommand.CreateFromTask(ClosePrimaryAsync);
            CloseSecondaryCommand = ReactiveCommand.CreateFromTask(CloseSecondaryAsync);
            LaunchCommand = ReactiveCommand.CreateFromTask(LaunchAsync);
            LaunchAnotherPrimaryCommand = ReactiveCommand.CreateFromTask(LaunchAnotherPrimaryAsync);
            LaunchAnotherSecondaryCommand = ReactiveCommand.CreateFromTask(LaunchAnotherSecondaryAsync);
            CloseAllPrimaryCommand = ReactiveCommand.CreateFromTask(CloseAllPrimaryAsync);
            CloseAllSecondaryCommand = ReactiveCommand.CreateFromTask(CloseAllSecondaryAsync);

            RefreshLocalization();
        }

        /// <summary>
        /// Returns without subscribing when there is no current app. It should be paired with
        /// StopProcessMonitoring, which disposes the subscription and the timer created here.
        /// </summary>
        public void StartProcessMonitoring()
        {
            var currentGame = _libraryManager.CurrentApp;
            if (currentGame == null)
                return;

            // Only IsPlaying and CurrentStatus changes trigger a recompute; every other property
            // change of the app is ignored. Without ObserveOn, the handler runs on whichever
            // thread raises PropertyChanged.
            _statusSubscription = Observable
                .FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(
                    handler => currentGame.PropertyChanged += handler,
                    handler => currentGame.PropertyChanged -= handler)
                .Where(e => e.EventArgs.PropertyName == nameof(AppInfo.IsPlaying) || e.EventArgs.PropertyName == nameof(AppInfo.CurrentStatus))
                .Subscribe(_ => UpdateButtonStates());

            // Runs once right away so the controls match processes that are already running,
            // because the subscription only reacts to later changes.
            UpdateButtonStates();
            // Must run before the HasOtherGames check below, because it sets that flag.
            PopulateOtherGames();

            if (HasOtherGames)
            {
                // System.Threading.Timer callbacks run on a thread-pool thread, so each tick posts
                // the item refresh to the Avalonia UI thread. The first tick comes after two
                // seconds, then one every two seconds.
                _otherGamesTimer = new Timer(_ =>
                {
                    Avalonia.Threading.Dispatcher.UIThread.Post(UpdateOtherGamesState);
                }, null, TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(2));
            }
        }

        /// <summary>
        /// Reloads every localized text, both the bound properties and the private format strings.
        /// It then lets each other-game item reload its own texts and recomputes the buttons.
        /// Without that last step, texts built from the old formats would keep the old language
        /// until the next state change.
        /// </summary>
        public void RefreshLocalization()
        {
            TitleText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_OptimizedMode_Title);
            SubtitleText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_OptimizedMode_Subtitle);
            ConfirmCloseTitleText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_OptimizedMode_ConfirmClose_Title);
            ErrorTitleText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_Error);
            ClosingText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_OptimizedMode_Closing_Ellipsis);
            LaunchFailedText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_OptimizedMode_LaunchFailed);
            _closeButtonFormatText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_OptimizedMode_CloseButton_Format);
            _launchButtonFormatText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_OptimizedMode_LaunchButton_Format);
            _confirmCloseMessageFormatText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_OptimizedMode_ConfirmClose_Message);
            _primaryFallbackText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_OptimizedMode_Primary);
            _secondaryFallbackText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_OptimizedMode_Secondary);
            _launchAnotherFormatText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_OptimizedMode_LaunchAnother_Format);
            _closeAllFormatText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_OptimizedMode_CloseAll_Format);
            _instanceCountFormatText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_OptimizedMode_InstanceCount_Format);
            _maxInstancesReachedText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_OptimizedMode_MaxInstancesReached);
            OtherGamesTitleText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_OptimizedMode_OtherGames_Title);

            // Items refresh their own localized texts; this loop only forwards the call.
            foreach (var og in OtherGames)
                og.RefreshLocalization();
            UpdateButtonStates();
        }

        /// <summary>
        /// Disposes the subscription and the timer, each only if present, and nulls both so a later
        /// start creates fresh ones. A dispose failure is logged and does not stop the latch reset
        /// below.
        /// </summary>
        public void StopProcessMonitoring()
        {
            App.LogErrorToFile("[OptimizedModeVM] StopProcessMonitoring - Cleaning up resources");
            try
            {
                _statusSubscription?.Dispose();
                _statusSubscription = null;
                _otherGamesTimer?.Dispose();
                _otherGamesTimer = null;
            }
            catch (Exception ex)
            {
                App.LogErrorToFile($"[OptimizedModeVM] Error disposing status subscription: {ex.Message}");
            }
            // Re-arms the exit request, so a later StartProcessMonitoring can ask to leave the
            // mode again.
            _isExitingOptimizedMode = false;
            App.LogErrorToFile("[OptimizedModeVM] StopProcessMonitoring - Cleanup completed");
        }

        /// <summary>
        /// Timer target, always reached through the UI-thread post in StartProcessMonitoring.
        /// </summary>
        private void UpdateOtherGamesState()
        {
            foreach (var og in OtherGames)
                og.UpdateRunningState();
        }

        /// <summary>
        /// Rebuilds the controls from the current process state, so it can be called any number of
        /// times from events, commands and exit callbacks. Exceptions are logged and swallowed; any
        /// properties set before the failure keep their new values.
        /// </summary>
        public void UpdateButtonStates()
        {
            try
            {
                var currentGame = _libraryManager.CurrentApp;
                if (currentGame == null)
                    return;

                // The environment is read fresh each time, so the active platform's settings
                // decide names, paths and limits.
                var currentEnv = _getCurrentEnvironment();
                var platformSettings = currentGame.GetPlatformSettings(currentEnv);

                // CloseExecutableAsync, LaunchAsync, LaunchAnotherInstanceAsync and
                // UpdateIsPlayingFlag build paths the same way. A change here must be made in all
                // of them, or the slots will be matched against different paths.
                string primaryExtension = ExecutableExtensionHelper.Resolve(platformSettings.ExecutableExtension);
                string secondaryExtension = ExecutableExtensionHelper.Resolve(platformSettings.SecondaryExecutableExtension);

                string mainAppDirectory = _getMainAppDirectory();
                string primaryExecPath = Path.Combine(mainAppDirectory, platformSettings.ExecutableName + primaryExtension);
                string secondaryExecPath = Path.Combine(mainAppDirectory, platformSettings.SecondaryExecutableName + secondaryExtension);

                // Base arguments without instance overrides. Only these decide whether both slots
                // count as the same executable.
                string primaryLaunchArgs = BuildLaunchArguments(currentGame, platformSettings, useSecondaryExecutable: false);
                string secondaryLaunchArgs = BuildLaunchArguments(currentGame, platformSettings, useSecondaryExecutable: true);

                // Arguments after the slot's instance overrides are applied. They are used to
                // recognise a running process by its command line.
                string primaryArgsForMatching = LaunchArgumentsHelper.GetArgsForProcessMatching(primaryLaunchArgs, platformSettings.InstanceArgumentOverrides);
                string secondaryArgsForMatching = LaunchArgumentsHelper.GetArgsForProcessMatching(secondaryLaunchArgs, platformSettings.SecondaryInstanceArgumentOverrides);

                // Example: both slots name the same file, with the same base arguments and
                // differing only by instance overrides or not at all. Path matching could not tell
                // them apart, so the execution service's per-slot flag is asked instead. Both
                // comparisons ignore case.
                bool sameExecutable = string.Equals(primaryExecPath, secondaryExecPath, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(primaryLaunchArgs, secondaryLaunchArgs, StringComparison.OrdinalIgnoreCase);

                bool isPrimaryRunning = sameExecutable
                    ? _executionService.IsExecutableRunning(currentGame.App.Id, false)
                    : _executionService.IsExecutableRunning(currentGame.App.Id, primaryExecPath, primaryArgsForMatching);
                bool isSecondaryRunning = sameExecutable
                    ? _executionService.IsExecutableRunning(currentGame.App.Id, true)
                    : _executionService.IsExecutableRunning(currentGame.App.Id, secondaryExecPath, secondaryArgsForMatching);

                // Instance counts always come from per-slot tracking, whichever way the running
                // state was found above.
                int primaryCount = _executionService.GetRunningInstanceCount(currentGame.App.Id, false);
                int secondaryCount = _executionService.GetRunningInstanceCount(currentGame.App.Id, true);

                bool hasSecondary = platformSettings.EnableSecondaryExecutable;
                bool allowSimultaneous = platformSettings.AllowSimultaneousExecution;
                bool multiPrimary = platformSettings.EnableMultipleExecutions;
                bool multiSecondary = platformSettings.EnableSecondaryMultipleExecutions;
                int primaryMax = platformSettings.MaxSimultaneousExecutions;
                int secondaryMax = platformSettings.SecondaryMaxSimultaneousExecutions;

                // A limit of -1 means unlimited and becomes 100 for the launch-another comparison.
                // Example: -1 with 3 instances gives 3 < 100, so the button stays visible; a limit
                // of 2 with 2 instances hides it.
                int primaryMaxForCount = primaryMax == -1 ? 100 : primaryMax;
                int secondaryMaxForCount = secondaryMax == -1 ? 100 : secondaryMax;

                // The configured display name is used first, then the abbreviated name, then the
                // localized Primary or Secondary text.
                string primaryDisplayNameValue = GetDisplayName(platformSettings.DisplayName, platformSettings.AbbreviatedName, _primaryFallbackText);
                string secondaryDisplayNameValue = GetDisplayName(platformSettings.SecondaryDisplayName, platformSettings.SecondaryAbbreviatedName, _secondaryFallbackText);

                App.LogErrorToFile($"[OptimizedModeVM] UpdateButtonStates - isPrimaryRunning: {isPrimaryRunning} ({primaryCount}), isSecondaryRunning: {isSecondaryRunning} ({secondaryCount}), multiPrimary: {multiPrimary}, multiSecondary: {multiSecondary}");

                // Primary executable logic
                if (isPrimaryRunning)
                {
                    // With multiple executions, one close-all button replaces the single close
                    // button, and its label carries the name and the instance count.
                    if (multiPrimary)
                    {
                        ClosePrimaryButtonVisible = false;
                        CloseAllPrimaryVisible = true;
                        // Skipped while a close-all is in progress, so its closing label stays
                        // until it finishes.
                        if (!IsClosingPrimary)
                            CloseAllPrimaryText = string.Format(_closeAllFormatText, primaryDisplayNameValue, primaryCount);
                    }
                    else
                    {
                        // Resetting the text and enabled state here also undoes the disabled,
                        // closing look that CloseExecutableAsync leaves behind when the process
                        // keeps running.
                        ClosePrimaryButtonText = GetCloseButtonText(primaryDisplayNameValue);
                        ClosePrimaryButtonVisible = true;
                        ClosePrimaryButtonEnabled = true;
                        CloseAllPrimaryVisible = false;
                    }
                }
                else
                {
                    ClosePrimaryButtonVisible = false;
                    CloseAllPrimaryVisible = false;
                    // With nothing left running in this slot, any close-all in progress for it is
                    // treated as finished.
                    IsClosingPrimary = false;
                }

                // Secondary executable logic
                if (hasSecondary && isSecondaryRunning)
                {
                    // The secondary group follows the same branch shape as the primary one, but is
                    // only shown when the secondary executable is enabled in the settings as well
                    // as running.
                    if (multiSecondary)
                    {
                        CloseSecondaryButtonVisible = false;
                        CloseAllSecondaryVisible = true;
                        if (!IsClosingSecondary)
                            CloseAllSecondaryText = string.Format(_closeAllFormatText, secondaryDisplayNameValue, secondaryCount);
                    }
                    else
                    {
                        CloseSecondaryButtonText = GetCloseButtonText(secondaryDisplayNameValue);
                        CloseSecondaryButtonVisible = true;
                        CloseSecondaryButtonEnabled = true;
                        CloseAllSecondaryVisible = false;
                    }
                }
                else
                {
                    CloseSecondaryButtonVisible = false;
                    CloseAllSecondaryVisible = false;
                    IsClosingSecondary = false;
                }

                // Instance count display
                if (multiPrimary && isPrimaryRunning)
                {
                    // Format arguments are name, count and limit. Example: 2 running with limit -1
                    // gives (name, 2, "∞"); with limit 4 it gives (name, 2, "4").
                    string maxDisplay = (primaryMax == -1) ? "∞" : primaryMaxForCount.ToString();
                    PrimaryInstanceCountText = string.Format(_instanceCountFormatText, primaryDisplayNameValue, primaryCount, maxDisplay);
                    PrimaryInstanceCountVisible = true;
                }
                else
                {
                    PrimaryInstanceCountVisible = false;
                }

                if (multiSecondary && hasSecondary && isSecondaryRunning)
                {
                    string maxDisplay = (secondaryMax == -1) ? "∞" : secondaryMaxForCount.ToString();
                    SecondaryInstanceCountText = string.Format(_instanceCountFormatText, secondaryDisplayNameValue, secondaryCount, maxDisplay);
                    SecondaryInstanceCountVisible = true;
                }
                else
                {
                    SecondaryInstanceCountVisible = false;
                }

                // Launch another button visibility
                if (multiPrimary && isPrimaryRunning && primaryCount < primaryMaxForCount)
                {
                    // Shown only while this slot runs with multiple executions and stays below its
                    // limit. This is the only place that limit is applied.
                    LaunchAnotherPrimaryText = string.Format(_launchAnotherFormatText, primaryDisplayNameValue);
                    LaunchAnotherPrimaryVisible = true;
                }
                else
                {
                    LaunchAnotherPrimaryVisible = false;
                }

                if (multiSecondary && hasSecondary && isSecondaryRunning && secondaryCount < secondaryMaxForCount)
                {
                    // Same rule for the secondary slot, which additionally requires the secondary
                    // executable to be enabled.
                    LaunchAnotherSecondaryText = string.Format(_launchAnotherFormatText, secondaryDisplayNameValue);
                    LaunchAnotherSecondaryVisible = true;
                }
                else
                {
                    LaunchAnotherSecondaryVisible = false;
                }

                // Both slots stopped is the signal to leave this mode. Both running checks count
                // here regardless of hasSecondary.
                if (!isPrimaryRunning && !isSecondaryRunning)
                {
                    if (!_isExitingOptimizedMode)
                    {
                        // The latch is set before the task starts, so calls made while the handler
                        // is pending do not queue a second request.
                        _isExitingOptimizedMode = true;
                        App.LogErrorToFile("[OptimizedModeVM] All processes closed - requesting exit from optimized mode");
                        // The request runs on a thread-pool task that is not awaited, so this
                        // method returns at once. Any failure from the handler is only logged.
                        _ = Task.Run(async () =>
                        {
                            try
                            {
                                App.LogErrorToFile("[OptimizedModeVM] Calling RequestExitOptimizedMode.Handle() async");
                                await RequestExitOptimizedMode.Handle(Unit.Default);
                                App.LogErrorToFile("[OptimizedModeVM] RequestExitOptimizedMode.Handle() completed successfully");
                            }
                            catch (Exception ex)
                            {
                                App.LogErrorToFile($"[OptimizedModeVM] ERROR calling RequestExitOptimizedMode.Handle(): {ex.Message}");
                            }
                        });
                    }
                    // Returns early and skips the launch button and the other-game refresh,
                    // because the mode is being left.
                    return;
                }

                // Launch button visibility (only when simultaneous execution and the secondary executable are enabled)
                if (allowSimultaneous && hasSecondary)
                {
                    // Launch is offered only for the slot that is stopped while the other one
                    // runs, matching the slot LaunchAsync picks. When both run, the button is
                    // hidden.
                    if (isPrimaryRunning && !isSecondaryRunning)
                    {
                        LaunchButtonText = GetLaunchButtonText(secondaryDisplayNameValue);
                        LaunchButtonVisible = true;
                    }
                    else if (isSecondaryRunning && !isPrimaryRunning)
                    {
                        LaunchButtonText = GetLaunchButtonText(primaryDisplayNameValue);
                        LaunchButtonVisible = true;
                    }
                    else
                    {
                        LaunchButtonVisible = false;
                    }
                }
                else
                {
                    LaunchButtonVisible = false;
                }

                // Same refresh the timer performs, so the other games also update on every state
                // change of this app.
                foreach (var og in OtherGames)
                    og.UpdateRunningState();
            }
            catch (Exception ex)
            {
                App.LogErrorToFile($"[OptimizedModeVM] Error in UpdateButtonStates: {ex.Message}");
            }
        }

        /// <summary>
        /// Each bound close command is a thin wrapper that fixes the slot name passed on.
        /// </summary>
        private async Task ClosePrimaryAsync(CancellationToken ct)
        {
            await CloseExecutableAsync("primary", ct);
        }

        private async Task CloseSecondaryAsync(CancellationToken ct)
        {
            await CloseExecutableAsync("secondary", ct);
        }

        /// <summary>
        /// executableType is "primary" or any other value, which means secondary. The close needs a
        /// tracked process for the slot, found the same way as in UpdateButtonStates, and it asks
        /// for confirmation first.
        /// </summary>
        private async Task CloseExecutableAsync(string executableType, CancellationToken ct)
        {
            try
            {
                var currentGame = _libraryManager.CurrentApp;
                if (currentGame == null)
                    return;

                // The click is recorded before any lookup, so it counts even when no process is
                // found or the user declines.
                GameLauncher.Services.Analytics.AnalyticsService.TrackUiClick(
                    "action-app",
                    $"optimized-close-{executableType}",
                    "Close (Optimized Mode)",
                    appId: currentGame.App?.Id);

                var currentEnv = _getCurrentEnvironment();
                var platformSettings = currentGame.GetPlatformSettings(currentEnv);
                var mainAppDirectory = _getMainAppDirectory();

                // Paths and arguments of both slots, as in UpdateButtonStates.
                string primaryExecPath = Path.Combine(mainAppDirectory, platformSettings.ExecutableName + ExecutableExtensionHelper.Resolve(platformSettings.ExecutableExtension));
                string secondaryExecPath = Path.Combine(mainAppDirectory, platformSettings.SecondaryExecutableName + ExecutableExtensionHelper.Resolve(platformSettings.SecondaryExecutableExtension));
                string primaryLaunchArgs = BuildLaunchArguments(currentGame, platformSettings, useSecondaryExecutable: false);
                string secondaryLaunchArgs = BuildLaunchArguments(currentGame, platformSettings, useSecondaryExecutable: true);

                // Empty defaults; the branch below always fills all three.
                string executablePath = "";
                var processDisplayName = "";
                string argsForMatching = "";

                if (executableType == "primary")
                {
                    executablePath = primaryExecPath;
                    processDisplayName = GetDisplayName(platformSettings.DisplayName, platformSettings.AbbreviatedName, _primaryFallbackText);
                    argsForMatching = LaunchArgumentsHelper.GetArgsForProcessMatching(primaryLaunchArgs, platformSettings.InstanceArgumentOverrides);
                }
                else
                {
                    executablePath = secondaryExecPath;
                    processDisplayName = GetDisplayName(platformSettings.SecondaryDisplayName, platformSettings.SecondaryAbbreviatedName, _secondaryFallbackText);
                    argsForMatching = LaunchArgumentsHelper.GetArgsForProcessMatching(secondaryLaunchArgs, platformSettings.SecondaryInstanceArgumentOverrides);
                }

                // Matching here uses the arguments after instance overrides, as in
                // UpdateButtonStates. When both slots share file and base arguments, per-slot
                // tracking is used instead.
                bool sameExecutable = string.Equals(primaryExecPath, secondaryExecPath, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(primaryLaunchArgs, secondaryLaunchArgs, StringComparison.OrdinalIgnoreCase);
                // In the per-slot case, only the first tracked process of the slot is closed. With
                // several instances, each click closes one.
                var process = sameExecutable
                    ? _executionService.GetAllMonitoredProcesses(currentGame.App.Id, isSecondaryExecutable: executableType != "primary").FirstOrDefault()
                    : _executionService.GetMonitoredProcessByExecutable(currentGame.App.Id, executablePath, argsForMatching);

                // With nothing to close, it returns without asking the user and without changing
                // the button. The next UpdateButtonStates hides the button if the slot is found
                // stopped.
                if (process == null || process.HasExited)
                {
                    App.LogErrorToFile($"[OptimizedModeVM] Process not found or already exited: {processDisplayName}");
                    return;
                }

                // The display name fills the placeholder of the confirmation format, for example
                // "Close {0}?" with the primary name.
                var confirmMessage = string.Format(_confirmCloseMessageFormatText, processDisplayName);
                var confirmed = await ConfirmClose.Handle(confirmMessage);

                // Declining leaves the button enabled and its label unchanged.
                if (!confirmed)
                    return;

                // The button is disabled and shows the closing text only after confirmation, which
                // also blocks a second close for that slot.
                if (executableType == "primary")
                {
                    ClosePrimaryButtonEnabled = false;
                    ClosePrimaryButtonText = ClosingText;
                }
                else
                {
                    CloseSecondaryButtonEnabled = false;
                    CloseSecondaryButtonText = ClosingText;
                }

                // The blocking waits run off the UI thread. The token can only stop the task
                // before it starts; once it is running, the waits rely on their own timeouts.
                await Task.Run(() =>
                {
                    // CloseMainWindow asks the app to close its main window. It returns false when
                    // there is no window or the request cannot be sent, and in that case Kill is
                    // used immediately.
                    if (!process.CloseMainWindow())
                    {
                        App.LogErrorToFile($"[OptimizedModeVM] CloseMainWindow failed for {processDisplayName}, using Kill()");
                        process.Kill();
                    }

                    // Up to 5 s is allowed for a graceful exit; after that, Kill(true) ends the
                    // whole process tree and waits up to 2 s more. The worst case is about 7 s
                    // before monitoring stops.
                    if (!process.WaitForExit(5000))
                    {
                        App.LogErrorToFile($"[OptimizedModeVM] Process did not exit within timeout, forcing kill");
                        process.Kill(true);
                        process.WaitForExit(2000);
                    }

                    App.LogErrorToFile($"[OptimizedModeVM] Process terminated successfully: {processDisplayName}");
                }, ct);

                // Monitoring is dropped by PID whether or not the last wait saw the process exit.
                // After a short pause, IsPlaying, status and buttons are refreshed in that order.
                _executionService.StopMonitoringProcess(currentGame.App.Id, process.Id);
                // The pause can be cancelled by the token, which throws into the catch block below
                // and restores the button.
                await Task.Delay(100, ct);
                UpdateIsPlayingFlag();
                _statusManager.UpdateGameStatus();
                UpdateButtonStates();
            }
            catch (Exception ex)
            {
                // Failures, including cancellation and an interaction with no handler, re-enable
                // this slot's close button. Its text is rebuilt from freshly read settings, so the
                // button is usable again.
                App.LogErrorToFile($"[OptimizedModeVM] Error closing executable: {ex.Message}");

                if (executableType == "primary")
                {
                    var currentGame = _libraryManager.CurrentApp;
                    if (currentGame != null)
                    {
                        var currentEnv = _getCurrentEnvironment();
                        var platformSettings = currentGame.GetPlatformSettings(currentEnv);
                        string primaryDisplayNameValue = GetDisplayName(platformSettings.DisplayName, platformSettings.AbbreviatedName, _primaryFallbackText);

                        // Only the single close button is restored here; IsPlaying and the status
                        // are left as they were.
                        ClosePrimaryButtonEnabled = true;
                        ClosePrimaryButtonText = GetCloseButtonText(primaryDisplayNameValue);
                    }
                }
                else
                {
                    var currentGame = _libraryManager.CurrentApp;
                    if (currentGame != null)
                    {
                        var currentEnv = _getCurrentEnvironment();
                        var platformSettings = currentGame.GetPlatformSettings(currentEnv);
                        string secondaryDisplayNameValue = GetDisplayName(platformSettings.SecondaryDisplayName, platformSettings.SecondaryAbbreviatedName, _secondaryFallbackText);

                        CloseSecondaryButtonEnabled = true;
                        CloseSecondaryButtonText = GetCloseButtonText(secondaryDisplayNameValue);
                    }
                }
            }
        }

        /// <summary>
        /// Starts whichever slot is stopped while the other runs. With both running or both
        /// stopped, it returns without launching. Detection repeats UpdateButtonStates, so the slot
        /// started is the one the launch button named.
        /// </summary>
        private async Task LaunchAsync(CancellationToken ct)
        {
            try
            {
                var currentGame = _libraryManager.CurrentApp;
                if (currentGame == null)
                    return;

                GameLauncher.Services.Analytics.AnalyticsService.TrackUiClick(
                    "action-app",
                    "optimized-launch",
                    "Launch (Optimized Mode)",
                    appId: currentGame.App?.Id);

                var currentEnv = _getCurrentEnvironment();
                var platformSettings = currentGame.GetPlatformSettings(currentEnv);

                string primaryExtension = ExecutableExtensionHelper.Resolve(platformSettings.ExecutableExtension);
                string secondaryExtension = ExecutableExtensionHelper.Resolve(platformSettings.SecondaryExecutableExtension);

                string mainAppDirectory = _getMainAppDirectory();
                string primaryExecPath = Path.Combine(mainAppDirectory, platformSettings.ExecutableName + primaryExtension);
                string secondaryExecPath = Path.Combine(mainAppDirectory, platformSettings.SecondaryExecutableName + secondaryExtension);

                string primaryLaunchArgs = BuildLaunchArguments(currentGame, platformSettings, useSecondaryExecutable: false);
                string secondaryLaunchArgs = BuildLaunchArguments(currentGame, platformSettings, useSecondaryExecutable: true);

                string primaryArgsForMatching = LaunchArgumentsHelper.GetArgsForProcessMatching(primaryLaunchArgs, platformSettings.InstanceArgumentOverrides);
                string secondaryArgsForMatching = LaunchArgumentsHelper.GetArgsForProcessMatching(secondaryLaunchArgs, platformSettings.SecondaryInstanceArgumentOverrides);

                bool sameExecutable = string.Equals(primaryExecPath, secondaryExecPath, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(primaryLaunchArgs, secondaryLaunchArgs, StringComparison.OrdinalIgnoreCase);

                bool isPrimaryRunning = sameExecutable
                    ? _executionService.IsExecutableRunning(currentGame.App.Id, false)
                    : _executionService.IsExecutableRunning(currentGame.App.Id, primaryExecPath, primaryArgsForMatching);
                bool isSecondaryRunning = sameExecutable
                    ? _executionService.IsExecutableRunning(currentGame.App.Id, true)
                    : _executionService.IsExecutableRunning(currentGame.App.Id, secondaryExecPath, secondaryArgsForMatching);

                string executablePath = "";
                bool useSecondaryExecutable = false;

                // Example: primary running and secondary stopped selects the secondary path with
                // useSecondaryExecutable true; the reverse selects the primary path.
                if (isPrimaryRunning && !isSecondaryRunning)
                {
                    executablePath = secondaryExecPath;
                    useSecondaryExecutable = true;
                }
                else if (isSecondaryRunning && !isPrimaryRunning)
                {
                    executablePath = primaryExecPath;
                    useSecondaryExecutable = false;
                }
                else
                {
                    return;
                }

                // Instance numbers start at 1 and follow the slot's tracked count. Example: no
                // tracked secondary process gives instance 1; two give instance 3.
                var launchInstanceNumber = _executionService.GetRunningInstanceCount(currentGame.App.Id, useSecondaryExecutable) + 1;
                // The raw arguments, with null treated as empty, are checked only for auth
                // placeholders. The arguments actually passed come from
                // ResolveInstanceLaunchArguments.
                string rawLaunchArguments = useSecondaryExecutable
                    ? platformSettings.SecondaryLaunchArguments ?? string.Empty
                    : platformSettings.LaunchArguments ?? string.Empty;

                // A token is requested only when placeholders are present and a session service
                // can be resolved from App.ServiceProvider; otherwise null is passed on.
                GameLauncher.Helpers.AppLaunchTokenContext? authContext = null;
                if (LaunchArgumentsHelper.ContainsAuthPlaceholders(rawLaunchArguments))
                {
                    var session = App.ServiceProvider?.GetService<GameLauncher.Services.Session.IUserSessionService>();
                    if (session != null)
                        authContext = await GameLauncher.Services.Auth.AppLaunchTokenService.RequestTokenAsync(session);
                }

                // Builds the final arguments for this slot and instance number, including the
                // token context when one was obtained.
                var launchArguments = LaunchArgumentsHelper.ResolveInstanceLaunchArguments(
                    currentGame,
                    platformSettings,
                    useSecondaryExecutable,
                    launchInstanceNumber,
                    authContext);

                // The start callback only logs the PID. The exit callback repeats the refresh done
                // after a manual close, so the buttons and the exit request follow the game when
                // it quits on its own.
                var result = await _executionService.LaunchGameAsync(
                    currentGame,
                    _getCurrentEnvironment(),
                    executablePath,
                    launchArguments,
                    useSecondaryExecutable,
                    (process) =>
                    {
                        App.LogErrorToFile($"[OptimizedModeVM] Executable started - PID: {process.Id}");
                    },
                    () =>
                    {
                        App.LogErrorToFile($"[OptimizedModeVM] Executable exited");
                        UpdateIsPlayingFlag();
                        _statusManager.UpdateGameStatus();
                        UpdateButtonStates();
                    });

                // On success the status and buttons are recomputed at once, without waiting for a
                // property change on the app.
                if (result.Success)
                {
                    _statusManager.UpdateGameStatus();
                    UpdateButtonStates();
                }
                else
                {
                    // Example: LaunchFailedText "Launch failed" with error "file missing" becomes
                    // "Launch failed: file missing". A null error shows LaunchFailedText alone.
                    var errorMessage = result.ErrorMessage != null
                        ? $"{LaunchFailedText}: {result.ErrorMessage}"
                        : LaunchFailedText;
                    await ShowError.Handle(errorMessage);
                }
            }
            catch (Exception ex)
            {
                // Exceptions, including ones from the token request, are only logged; the user
                // sees no error for them.
                App.LogErrorToFile($"[OptimizedModeVM] Error in LaunchAsync: {ex.Message}");
            }
        }

        /// <summary>
        /// The launch-another commands are wrappers that fix the slot as a bool, with true meaning
        /// secondary.
        /// </summary>
        private async Task LaunchAnotherPrimaryAsync(CancellationToken ct)
        {
            await LaunchAnotherInstanceAsync(false, ct);
        }

        private async Task LaunchAnotherSecondaryAsync(CancellationToken ct)
        {
            await LaunchAnotherInstanceAsync(true, ct);
        }

        /// <summary>
        /// Starts one more instance of the given slot without checking whether it runs or whether
        /// its limit is reached. The matching button is only visible in UpdateButtonStates while
        /// both conditions allow it.
        /// </summary>
        private async Task LaunchAnotherInstanceAsync(bool isSecondary, CancellationToken ct)
        {
            try
            {
                var currentGame = _libraryManager.CurrentApp;
                if (currentGame == null)
                    return;

                GameLauncher.Services.Analytics.AnalyticsService.TrackUiClick(
                    "action-app",
                    isSecondary ? "optimized-launch-another-secondary" : "optimized-launch-another",
                    "Launch Another (Optimized Mode)",
                    appId: currentGame.App?.Id);

                var currentEnv = _getCurrentEnvironment();
                var platformSettings = currentGame.GetPlatformSettings(currentEnv);

                // Only the chosen slot's path is built, in the same way as in UpdateButtonStates.
                var extension = ExecutableExtensionHelper.Resolve(isSecondary ? platformSettings.SecondaryExecutableExtension : platformSettings.ExecutableExtension);
                var mainAppDirectory = _getMainAppDirectory();
                string executableName = isSecondary ? platformSettings.SecondaryExecutableName : platformSettings.ExecutableName;
                string executablePath = Path.Combine(mainAppDirectory, executableName + extension);

                // Example: three primary instances tracked gives this launch the number 4, which
                // is passed to ResolveInstanceLaunchArguments.
                var launchInstanceNumber = _executionService.GetRunningInstanceCount(currentGame.App.Id, isSecondary) + 1;
                string rawLaunchArguments = isSecondary
                    ? platformSettings.SecondaryLaunchArguments ?? string.Empty
                    : platformSettings.LaunchArguments ?? string.Empty;

                GameLauncher.Helpers.AppLaunchTokenContext? authContext = null;
                if (LaunchArgumentsHelper.ContainsAuthPlaceholders(rawLaunchArguments))
                {
                    var session = App.ServiceProvider?.GetService<GameLauncher.Services.Session.IUserSessionService>();
                    if (session != null)
                        authContext = await GameLauncher.Services.Auth.AppLaunchTokenService.RequestTokenAsync(session);
                }

                var launchArguments = LaunchArgumentsHelper.ResolveInstanceLaunchArguments(
                    currentGame,
                    platformSettings,
                    isSecondary,
                    launchInstanceNumber,
                    authContext);

                App.LogErrorToFile($"[OptimizedModeVM] LaunchAnotherInstance - isSecondary: {isSecondary}, instanceNumber: {launchInstanceNumber}");

                // Same callback pair and result handling as LaunchAsync, with the slot included in
                // the log lines.
                var result = await _executionService.LaunchGameAsync(
                    currentGame,
                    _getCurrentEnvironment(),
                    executablePath,
                    launchArguments,
                    isSecondary,
                    (process) =>
                    {
                        App.LogErrorToFile($"[OptimizedModeVM] Another instance started - PID: {process.Id}, isSecondary: {isSecondary}");
                    },
                    () =>
                    {
                        App.LogErrorToFile($"[OptimizedModeVM] Instance exited - isSecondary: {isSecondary}");
                        UpdateIsPlayingFlag();
                        _statusManager.UpdateGameStatus();
                        UpdateButtonStates();
                    });

                if (result.Success)
                {
                    _statusManager.UpdateGameStatus();
                    UpdateButtonStates();
                }
                else
                {
                    var errorMessage = result.ErrorMessage != null
                        ? $"{LaunchFailedText}: {result.ErrorMessage}"
                        : LaunchFailedText;
                    await ShowError.Handle(errorMessage);
                }
            }
            catch (Exception ex)
            {
                App.LogErrorToFile($"[OptimizedModeVM] Error in LaunchAnotherInstanceAsync: {ex.Message}");
            }
        }

        /// <summary>
        /// The close-all commands are wrappers that fix the slot as a bool, with true meaning
        /// secondary.
        /// </summary>
        private async Task CloseAllPrimaryAsync(CancellationToken ct)
        {
            await CloseAllInstancesAsync(false, ct);
        }

        private async Task CloseAllSecondaryAsync(CancellationToken ct)
        {
            await CloseAllInstancesAsync(true, ct);
        }

        /// <summary>
        /// Closes every tracked process of one slot after a single confirmation. The finally block
        /// clears that slot's closing flag on every path, including a decline, an error or a
        /// cancellation.
        /// </summary>
        private async Task CloseAllInstancesAsync(bool isSecondary, CancellationToken ct)
        {
            try
            {
                var currentGame = _libraryManager.CurrentApp;
                if (currentGame == null)
                    return;

                GameLauncher.Services.Analytics.AnalyticsService.TrackUiClick(
                    "action-app",
                    isSecondary ? "optimized-close-all-secondary" : "optimized-close-all",
                    "Close All (Optimized Mode)",
                    appId: currentGame.App?.Id);

                var currentEnv = _getCurrentEnvironment();
                var platformSettings = currentGame.GetPlatformSettings(currentEnv);
                var displayName = isSecondary ? GetDisplayName(platformSettings.SecondaryDisplayName, platformSettings.SecondaryAbbreviatedName, _secondaryFallbackText) : GetDisplayName(platformSettings.DisplayName, platformSettings.AbbreviatedName, _primaryFallbackText);
                var instanceCount = _executionService.GetRunningInstanceCount(currentGame.App.Id, isSecondary);

                // The instance count is appended to the name before formatting. Example: name
                // "Server" with 3 instances puts "Server (3)" into the placeholder.
                var confirmMessage = string.Format(_confirmCloseMessageFormatText, $"{displayName} ({instanceCount})");
                var confirmed = await ConfirmClose.Handle(confirmMessage);

                if (!confirmed)
                    return;

                // Read directly from localization rather than from ClosingText; both come from the
                // same entry.
                var closingText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_OptimizedMode_Closing_Ellipsis);
                if (isSecondary) { IsClosingSecondary = true; CloseAllSecondaryText = closingText; }
                else { IsClosingPrimary = true; CloseAllPrimaryText = closingText; }

                // This same sequence is walked once for closing and once afterwards for stopping
                // monitoring.
                var processes = _executionService.GetAllMonitoredProcesses(currentGame.App.Id, isSecondary);

                // Processes are closed one after another, each given up to 3 s before the tree
                // kill, so n instances can take about 3n seconds. A failure on one process is
                // logged and the loop moves on.
                await Task.Run(() =>
                {
                    foreach (var process in processes)
                    {
                        try
                        {
                            if (!process.HasExited)
                            {
                                if (!process.CloseMainWindow())
                                    process.Kill();
                                if (!process.WaitForExit(3000))
                                    process.Kill(true);
                            }
                        }
                        catch (Exception ex)
                        {
                            App.LogErrorToFile($"[OptimizedModeVM] Error killing process PID {process.Id}: {ex.Message}");
                        }
                    }
                }, ct);

                // Monitoring is dropped for every listed process, including any that failed to
                // close.
                foreach (var process in processes)
                    _executionService.StopMonitoringProcess(currentGame.App.Id, process.Id);

                // Cancelling during this pause skips the refreshes and goes to the catch block,
                // but the flag is still cleared in finally.
                await Task.Delay(100, ct);
                UpdateIsPlayingFlag();
                _statusManager.UpdateGameStatus();
                UpdateButtonStates();
            }
            catch (Exception ex)
            {
                App.LogErrorToFile($"[OptimizedModeVM] Error in CloseAllInstancesAsync: {ex.Message}");
            }
            finally
            {
                // Runs after the refresh above. If some processes survived, their closing label
                // stays until the next UpdateButtonStates call rewrites it with a count.
                if (isSecondary) IsClosingSecondary = false; else IsClosingPrimary = false;
            }
        }

        /// <summary>
        /// Clears IsPlaying on the current app only when neither slot is found running; it never
        /// sets it to true. IsPlaying is one of the two properties the StartProcessMonitoring
        /// subscription listens to.
        /// </summary>
        private void UpdateIsPlayingFlag()
        {
            var currentGame = _libraryManager.CurrentApp;
            if (currentGame == null)
                return;

            var currentEnv = _getCurrentEnvironment();
            var platformSettings = currentGame.GetPlatformSettings(currentEnv);

            string primaryExtension = ExecutableExtensionHelper.Resolve(platformSettings.ExecutableExtension);
            string secondaryExtension = ExecutableExtensionHelper.Resolve(platformSettings.SecondaryExecutableExtension);

            var mainAppDirectory = _getMainAppDirectory();
            var primaryExecPath = Path.Combine(mainAppDirectory, platformSettings.ExecutableName + primaryExtension);
            var secondaryExecPath = Path.Combine(mainAppDirectory, platformSettings.SecondaryExecutableName + secondaryExtension);

            string primaryLaunchArgs = BuildLaunchArguments(currentGame, platformSettings, useSecondaryExecutable: false);
            string secondaryLaunchArgs = BuildLaunchArguments(currentGame, platformSettings, useSecondaryExecutable: true);

            string primaryArgsForMatching = LaunchArgumentsHelper.GetArgsForProcessMatching(primaryLaunchArgs, platformSettings.InstanceArgumentOverrides);
            string secondaryArgsForMatching = LaunchArgumentsHelper.GetArgsForProcessMatching(secondaryLaunchArgs, platformSettings.SecondaryInstanceArgumentOverrides);

            bool sameExecutable = string.Equals(primaryExecPath, secondaryExecPath, StringComparison.OrdinalIgnoreCase)
                && string.Equals(primaryLaunchArgs, secondaryLaunchArgs, StringComparison.OrdinalIgnoreCase);

            bool isPrimaryRunning = sameExecutable
                ? _executionService.IsExecutableRunning(currentGame.App.Id, false)
                : _executionService.IsExecutableRunning(currentGame.App.Id, primaryExecPath, primaryArgsForMatching);
            // Unlike UpdateButtonStates, a blank SecondaryExecutableName makes the secondary slot
            // count as stopped without asking the execution service.
            bool isSecondaryRunning = !string.IsNullOrEmpty(platformSettings.SecondaryExecutableName) &&
                (sameExecutable
                    ? _executionService.IsExecutableRunning(currentGame.App.Id, true)
                    : _executionService.IsExecutableRunning(currentGame.App.Id, secondaryExecPath, secondaryArgsForMatching));

            // When either slot still runs, IsPlaying is left unchanged.
            if (!isPrimaryRunning && !isSecondaryRunning)
            {
                App.LogErrorToFile("[OptimizedModeVM] All processes closed - setting IsPlaying = false");
                currentGame.IsPlaying = false;
            }
        }

        /// <summary>
        /// Whitespace-only names count as missing. Example: ("  ", "Editor", fallback) returns
        /// "Editor"; (null, "", fallback) returns fallback.
        /// </summary>
        private static string GetDisplayName(string? displayName, string? abbreviatedName, string fallback)
        {
            if (!string.IsNullOrWhiteSpace(displayName))
                return displayName;
            if (!string.IsNullOrWhiteSpace(abbreviatedName))
                return abbreviatedName;
            return fallback;
        }

        /// <summary>
        /// Base arguments without instance overrides. The sameExecutable checks compare these, and
        /// GetArgsForProcessMatching derives the matching arguments from them.
        /// </summary>
        private static string BuildLaunchArguments(AppInfo appInfo, AppPlatformConfiguration platformSettings, bool useSecondaryExecutable)
        {
            return LaunchArgumentsHelper.BuildBaseLaunchArguments(appInfo, platformSettings, useSecondaryExecutable);
        }

        /// <summary>
        /// Both text helpers use the format fields as they are now, so their results follow the
        /// last RefreshLocalization.
        /// </summary>
        private string GetCloseButtonText(string displayName)
        {
            return string.Format(_closeButtonFormatText, displayName);
        }

        private string GetLaunchButtonText(string displayName)
        {
            return string.Format(_launchButtonFormatText, displayName);
        }

        /// <summary>
        /// Fills OtherGames for cross-game launch, starting empty on every call. HasOtherGames
        /// stays false unless every check below passes and at least one game qualifies.
        /// </summary>
        private void PopulateOtherGames()
        {
            OtherGames.Clear();
            HasOtherGames = false;

            // A null manifest fails this check too, because its lifted Type is null and so differs
            // from MultiGame.
            var manifest = LauncherManifestFunctions.CurrentManifest;
            if (manifest?.Type != LauncherType.MultiGame)
                return;

            // Cross-game launch must be explicitly true; a missing settings block counts as
            // disabled.
            if (manifest?.AdvancedSettings?.EnableCrossGameLaunch != true)
                return;

            var currentGame = _libraryManager.CurrentApp;
            if (currentGame == null)
                return;

            // The current app is excluded by id. A game with no control panel settings passes both
            // filters below; otherwise it must be enabled and not in maintenance mode.
            var allGames = _libraryManager.AvailableGames.Where(g => g.App.Id != currentGame.App.Id);

            foreach (var game in allGames.Where(g => g.App.ControlPanelSettings == null || g.App.ControlPanelSettings.IsEnabled)
                                         .Where(g => g.App.ControlPanelSettings == null || !g.App.ControlPanelSettings.MaintenanceMode))
            {
                // A game is listed only if it has at least one installed environment that is not
                // hidden. A null environment list counts as none.
                var installedEnvs = game.App.Environments?
                    .Where(e => e.IsInstalled && !e.IsHidden)
                    .ToList() ?? new List<AppEnvironmentDto>();

                if (installedEnvs.Count == 0)
                    continue;

                // The timer and UpdateButtonStates later call UpdateRunningState on each item
                // created here.
                var item = new OtherGameItem(game, installedEnvs, this, _executionService);
                OtherGames.Add(item);
            }

            // StartProcessMonitoring reads this right after the call to decide whether to start
            // the polling timer.
            HasOtherGames = OtherGames.Count > 0;
            App.LogErrorToFile($"[OptimizedModeVM] PopulateOtherGames: Found {OtherGames.Count} other launchable games");
        }
    }
}
