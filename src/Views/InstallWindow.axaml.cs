/*
 * Runs the install flow for one app. The data constructor takes the library, installation and
 * environment services from the main window and a dialog service from the app service provider,
 * then builds the view model. It copies the view model's title, cover, logo, icon and subtitle
 * into the AppCover control and answers its folder-picker, close and redeem-key interactions.
 * Localization is registered on construction and released on Closed, together with view model
 * cleanup. If the main window or a required service is missing, the constructor logs and returns
 * early, so ViewModel stays null and no handlers or subscriptions are set up.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using Avalonia.Interactivity;
using GameLauncher.Localization;
using GameLauncher.Models.App;
using GameLauncher.ViewModels.Windows;
using System.Reactive;
using MsBox.Avalonia.Enums;
using ReactiveUI;
using GameLauncher.Models.App.Interfaces;
using GameLauncher.Services.App;
using GameLauncher.Services.Dialog;

namespace GameLauncher.Views
{
    /// <summary>
    /// Window xử lý quá trình cài đặt application với progress tracking và UI responsive
    /// Manages application installation process with progress tracking and responsive UI
    /// </summary>
    public partial class InstallWindow : Window, ILocalizable
    {
        /// <summary>
        /// Default constructor for previewer
        /// </summary>
        public InstallWindow()
        {
            InitializeComponent();
            // Builds a view model with no services and registers no interactions, so this instance
            // can render but cannot install.
            ViewModel = new InstallWindowViewModel();
            DataContext = ViewModel;
        }

        /// <summary>
        /// ViewModel cho install window với reactive progress tracking
        /// </summary>
        public InstallWindowViewModel ViewModel { get; }

        /// <summary>
        /// Khởi tạo window cài đặt với thông tin game và version URLs
        /// Initializes installation window with application information and version URLs
        /// </summary>
        /// <param name="gameInfo">Thông tin game cần cài đặt</param>
        /// <param name="versionInfoUrls">Danh sách URLs chứa thông tin phiên bản</param>
        public InstallWindow(AppInfo gameInfo, IReadOnlyList<string> versionInfoUrls)
        {
            InitializeComponent();

            // Get MainWindow from application lifetime
            if (Avalonia.Application.Current?.ApplicationLifetime is not Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime { MainWindow: MainWindow mainWindow })
            {
                // Reached when there is no desktop lifetime or its MainWindow is not a MainWindow.
                GameLauncher.App.LogErrorToFile("[InstallWindow] Cannot initialize - MainWindow is null");
                return;
            }

            var libraryManager = mainWindow.GameLibraryService;
            var installationService = mainWindow.GameInstallationService;
            // Null when the provider is absent or has no IDialogService registered.
            var dialogService = GameLauncher.App.ServiceProvider?.GetService(typeof(IDialogService)) as IDialogService;
            // The environment may be null and is passed through unchecked; only the three services
            // below are required.
            var environment = mainWindow.GameEnvironmentService?.CurrentSelectedEnvironment;

            if (libraryManager == null || installationService == null || dialogService == null)
            {
                GameLauncher.App.LogErrorToFile("[InstallWindow] Cannot initialize - Required services are null");
                return;
            }

            var viewModel = new InstallWindowViewModel(gameInfo, environment, versionInfoUrls, libraryManager, installationService, dialogService);

            // Assigned only after the checks pass; on either early return the Closed handler below
            // is never attached.
            ViewModel = viewModel;
            DataContext = ViewModel;

            // Register for localization updates
            LocalizationManager.Register(this);
            // Called once here so the title and flow direction are set before the window first
            // shows.
            RefreshLocalization();

            // Initialize window events
            Closed += InstallWindow_Closed;

            // Setup simple property bindings
            ViewModel.WhenAnyValue(vm => vm.DisplayTitle)
                .Subscribe(title => {
                    // WhenAnyValue emits the current value on subscribe, so AppCover gets the
                    // initial title and then every later change; the four subscriptions below work
                    // the same way.
                    AppCover.DisplayTitle = title;
                });

            ViewModel.WhenAnyValue(vm => vm.CoverUrl)
                .Subscribe(url => {
                    AppCover.CoverUrl = url;
                });

            ViewModel.WhenAnyValue(vm => vm.LogoUrl)
                .Subscribe(url => {
                    AppCover.LogoUrl = url;
                });

            ViewModel.WhenAnyValue(vm => vm.IconUrl)
                .Subscribe(url => {
                    AppCover.IconUrl = url;
                });

            ViewModel.WhenAnyValue(vm => vm.Subtitle)
                .Subscribe(subtitle => {
                    AppCover.Subtitle = subtitle;
                });

            // Install is always new, so IsInstalled is false
            AppCover.IsInstalled = false;

            // Setup folder picker interaction handling
            ViewModel.ShowFolderPicker.RegisterHandler(HandleShowFolderPickerAsync);

            // Setup close interaction handling
            ViewModel.RequestClose.RegisterHandler(context =>
            {
                // The handler must set an output, or the view model's Handle call would fail as
                // unhandled.
                Close();
                context.SetOutput(Unit.Default);
                return Task.CompletedTask;
            });

            // Setup redeem dialog interaction
            ViewModel.ShowRedeemDialog.RegisterHandler(async context =>
            {
                // Uses the gameInfo captured from the constructor; the dialog's result becomes the
                // interaction output.
                var result = await Views.Dialogs.RedeemKeyDialog.ShowForAppAsync(this, gameInfo);
                context.SetOutput(result);
            });
            
        }

        /// <summary>
        /// Turns the platform folder picker into a local path string, or null when there is no top
        /// level or the user picks nothing.
        /// </summary>
        private async Task HandleShowFolderPickerAsync(IInteractionContext<Unit, string?> context)
        {
            var topLevel = TopLevel.GetTopLevel(this);
            if (topLevel is null)
            {
                context.SetOutput(null);
                return;
            }

            // Get initial path from ViewModel
            var initialPath = ViewModel.GetInitialFolderPath();

            // Only the first returned folder is read below.
            var options = new FolderPickerOpenOptions
            {
                Title = $"Select installation location for {ViewModel.DisplayTitle}",
                AllowMultiple = false
            };

            // Set initial directory to appropriate location
            if (!string.IsNullOrEmpty(initialPath))
            {
                // Any failure while building the suggested start location is logged and swallowed,
                // and the picker then opens without one.
                try
                {
                    if (Directory.Exists(initialPath))
                    {
                        // Convert Windows path to proper URI format
                        Uri folderUri;
                        // A value that is already a file URI is parsed as it stands.
                        if (initialPath.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                        {
                            // Already a file:// URI
                            folderUri = new Uri(initialPath);
                        }
                        else
                        {
                            // Convert Windows path to file:// URI
                            // First ensure we have forward slashes for proper URI formatting
                            folderUri = new Uri(new Uri("file:///"), initialPath.Replace("\\", "/"));
                        }
                        
                        GameLauncher.App.LogErrorToFile($"[InstallWindow] Trying to open folder picker with URI: {folderUri}");
                        
                        // A null result leaves SuggestedStartLocation unset rather than failing.
                        var folder = await topLevel.StorageProvider.TryGetFolderFromPathAsync(folderUri);
                        if (folder is not null)
                        {
                            options.SuggestedStartLocation = folder;
                            GameLauncher.App.LogErrorToFile($"[InstallWindow] Successfully set suggested start location");
                        }
                        else
                        {
                            GameLauncher.App.LogErrorToFile($"[InstallWindow] TryGetFolderFromPathAsync returned null for: {folderUri}");
                        }
                    }
                    else
                    {
                        GameLauncher.App.LogErrorToFile($"[InstallWindow] Initial path does not exist: {initialPath}");
                    }
                }
                catch (Exception ex)
                {
                    GameLauncher.App.LogErrorToFile($"[InstallWindow] Error setting suggested start location: {ex.Message}");
                }
            }

            IReadOnlyList<IStorageFolder> result;
            try
            {
                // An ArgumentException here is taken to come from the suggested location, so the
                // call is retried once without it; other exceptions, or a second failure,
                // propagate to the interaction's caller.
                result = await topLevel.StorageProvider.OpenFolderPickerAsync(options);
            }
            catch (ArgumentException ex)
            {
                // Invalid SuggestedStartLocation path (e.g. BOM, malformed UNC)
                GameLauncher.App.LogErrorToFile($"[InstallWindow] Folder picker failed with SuggestedStartLocation, retrying without it: {ex.Message}");
                options.SuggestedStartLocation = null;
                result = await topLevel.StorageProvider.OpenFolderPickerAsync(options);
            }

            // An empty list means the user cancelled.
            if (result is not null && result.Count > 0)
            {
                var folderUri = result[0].Path;
                GameLauncher.App.LogErrorToFile($"[InstallWindow] Folder picker result - URI: {folderUri}, IsAbsoluteUri: {folderUri.IsAbsoluteUri}");
                
                string? folderPath = null;
                
                // Extract path from URI properly
                if (folderUri.IsAbsoluteUri)
                {
                    // For proper file:// URIs, use LocalPath
                    folderPath = folderUri.LocalPath;
                }
                else
                {
                    // For relative URIs, use OriginalString
                    folderPath = folderUri.OriginalString;
                }

                GameLauncher.App.LogErrorToFile($"[InstallWindow] Folder picker resolved path: {folderPath}");
                // The view model receives a plain path string, never a storage item.
                context.SetOutput(folderPath);
            }
            else
            {
                GameLauncher.App.LogErrorToFile($"[InstallWindow] Folder picker cancelled or no result");
                // Null tells the view model that no folder was chosen.
                context.SetOutput(null);
            }
        }

        private void InstallWindow_Closed(object? sender, EventArgs e)
        {
            // Releases the view model's resources when the window closes; ViewModel is not null
            // here because this handler is attached only after it is assigned.
            ViewModel.Cleanup();

            // Unregister from localization updates
            LocalizationManager.Unregister(this);
        }

        /// <summary>
        /// Closes directly, without going through the view model's RequestClose interaction.
        /// </summary>
        private void CloseWindow(object? sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// ILocalizable hook, first called from the constructor; it reapplies the text direction
        /// and the localized window title.
        /// </summary>
        public void RefreshLocalization()
        {
            try
            {
                FlowDirection = DesktopLocalization.CurrentFlowDirection;
                Title = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Install_Title);
                
                GameLauncher.App.LogErrorToFile($"[InstallWindow] RefreshLocalization completed - FlowDirection: {FlowDirection}");
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so a localization failure keeps the previous
                // title instead of breaking the window.
                GameLauncher.App.LogErrorToFile($"[InstallWindow] Error in RefreshLocalization: {ex.Message}");
            }
        }
    }
}
