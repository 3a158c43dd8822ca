/*
 * Code-behind for one library tile that shows an app's cover, logo, icon, title, subtitle,
 * installed badge and favorite heart. The public properties write to an AppCoverViewModel, which
 * is also the DataContext, and some of them also write straight into named XAML elements. Setting
 * an image URL starts a load that falls back to bundled resources. The heart toggles the app's
 * favorite flag, refreshes the main window's library sections and saves to disk, while a press on
 * the background selects the app and navigates. The AppInfo constructor chains to the
 * parameterless one, so the elements and the view model exist before the favorite icon is set up.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;
using AvaloniaBrireTro.Helpers;
using GameLauncher.Localization;
using GameLauncher.Models;
using GameLauncher.Models.App;
using GameLauncher.ViewModels.App;
using GameLauncher.Views.Dialogs;
using Projektanker.Icons.Avalonia;
using System;
using System.Linq;
using System.Security.Cryptography;
using Avalonia.Media.Imaging;

namespace GameLauncher.Views.App
{
    public partial class AppCoverControl : UserControl
    {
        /// <summary>
        /// Resource paths used when no image URL is given and the view model's default source is
        /// null or empty.
        /// </summary>
        private const string DEFAULT_COVER_IMAGE = "/Assets/Images/Examples/project_cover.png";
        private const string DEFAULT_LOGO_IMAGE = "/Assets/Images/Examples/project_logo.png";

        /// <summary>
        /// These hold the last value passed to each URL setter, so assigning the same URL again
        /// does not reload the image.
        /// </summary>
        private string? _loadedCoverUrl;
        private string? _loadedLogoUrl;
        private string? _loadedIconUrl;
        /// <summary>
        /// Created once in the constructor and shared as DataContext, so bindings and the property
        /// setters see the same state.
        /// </summary>
        private readonly AppCoverViewModel _viewModel;

        public AppCoverViewModel ViewModel => _viewModel;
        /// <summary>
        /// Only the AppInfo constructor sets this. On a tile built without it, the favorite button
        /// stays hidden and both click handlers return early.
        /// </summary>
        public AppInfo GameInfo { get; }

        public AppCoverControl()
        {
            // Named elements such as FavoriteButtonBorder are only resolved after
            // InitializeComponent, so it must run first.
            InitializeComponent();
            _viewModel = new AppCoverViewModel();
            DataContext = _viewModel;

            // Ensure overlay is hidden initially until game info is set
            if (FavoriteButtonBorder != null)
            {
                FavoriteButtonBorder.IsVisible = false;
            }

            if (InstalledText != null)
            {
                // The same localized label is re-read later by RefreshLocalization.
                InstalledText.Text = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_Installed);
            }
        }

        public AppCoverControl(AppInfo gameInfo) : this()
        {
            GameInfo = gameInfo;
            // The null-conditional accesses keep this log line from throwing when gameInfo or its
            // App is null.
            GameLauncher.App.LogErrorToFile($"[AppCoverControl] Created with GameInfo: {gameInfo?.App?.Title}, IsFavorite: {gameInfo?.IsFavorite}");
            UpdateFavoriteIcon();
        }

        /// <summary>
        /// Updates the favorite icon state and applies saturation tint.
        /// </summary>
        private void UpdateFavoriteIcon()
        {
            // Without an app there is nothing to mark, so the border stays hidden as the
            // constructor left it.
            if (GameInfo == null)
            {
                return;
            }

            if (FavoriteButtonBorder == null || FavoriteButtonIcon == null)
            {
                // If the elements are not resolved yet, the update is retried once at Loaded
                // priority. If they are still null then, the button simply stays hidden.
                Dispatcher.UIThread.Post(() =>
                {
                    if (FavoriteButtonBorder != null && FavoriteButtonIcon != null)
                    {
                        FavoriteButtonBorder.IsVisible = true;
                        UpdateFavoriteIconState();
                    }
                }, DispatcherPriority.Loaded);
                return;
            }

            FavoriteButtonBorder.IsVisible = true;
            UpdateFavoriteIconState();
        }

        /// <summary>
        /// Public so that callers which change IsFavorite elsewhere can repaint the heart. A
        /// favorite gets a solid red heart, and anything else gets a grey outline.
        /// </summary>
        public void UpdateFavoriteIconState()
        {
            if (FavoriteButtonIcon == null || GameInfo == null)
            {
                return;
            }

            if (GameInfo.IsFavorite)
            {
                FavoriteButtonIcon.Value = "fa-solid fa-heart";
                FavoriteButtonIcon.Foreground = new SolidColorBrush(Color.FromRgb(220, 53, 69)); 
            }
            else
            {
                FavoriteButtonIcon.Value = "fa-regular fa-heart";
                FavoriteButtonIcon.Foreground = new SolidColorBrush(Color.FromRgb(176, 176, 176));
            }
        }

        public string? CoverUrl
        {
            get => _viewModel.CoverUrl;
            set
            {
                // For example, assigning "a.png" twice loads only once, while assigning null after
                // "a.png" counts as a change and shows the default cover.
                if (_loadedCoverUrl != value)
                {
                    _viewModel.CoverUrl = value;
                    _loadedCoverUrl = value;
                    LoadCoverImageWithFallback(value);
                }
            }
        }

        public string? LogoUrl
        {
            get => _viewModel.LogoUrl;
            set
            {
                if (_loadedLogoUrl != value)
                {
                    _viewModel.LogoUrl = value;
                    _loadedLogoUrl = value;
                    LoadLogoImageWithFallback(value);
                }
            }
        }

        public string? IconUrl
        {
            get => _viewModel.IconUrl;
            set
            {
                if (_loadedIconUrl != value)
                {
                    _viewModel.IconUrl = value;
                    _loadedIconUrl = value;
                    LoadIconImageWithFallback(value);
                }
            }
        }

        /// <summary>
        /// Read only at the next load, so changing this does not replace an image that is already
        /// shown.
        /// </summary>
        public string DefaultCoverSource
        {
            get => _viewModel.DefaultCoverSource;
            set => _viewModel.DefaultCoverSource = value;
        }

        public string DefaultLogoSource
        {
            get => _viewModel.DefaultLogoSource;
            set => _viewModel.DefaultLogoSource = value;
        }

        public string DisplayTitle
        {
            get => _viewModel.DisplayTitle;
            set
            {
                _viewModel.DisplayTitle = value;
                // A null value still reaches the view model but leaves the TextBlock's previous
                // text in place. The same applies to Subtitle below.
                if (GameDisplayTitle != null && value != null)
                {
                    GameDisplayTitle.Text = value;
                }
            }
        }

        public string Subtitle
        {
            get => _viewModel.Subtitle;
            set
            {
                _viewModel.Subtitle = value;
                if (GameSubtitle != null && value != null)
                {
                    GameSubtitle.Text = value;
                }
            }
        }
        public bool IsInstalled
        {
            get => _viewModel.IsInstalled;
            set
            {
                _viewModel.IsInstalled = value;
                // The installed text and the completed icon are always shown or hidden together.
                UpdateInstalledState(value);
            }
        }

        private void UpdateInstalledState(bool isInstalled)
        {
            if (InstalledText != null)
            {
                InstalledText.IsVisible = isInstalled;
            }

            if (CompletedIcon != null)
            {
                CompletedIcon.IsVisible = isInstalled;
            }
        }

        private void LoadCoverImageWithFallback(string? imageUrl)
        {
            if (string.IsNullOrWhiteSpace(imageUrl))
            {
                SetDefaultCoverImage();
                return;
            }

            // Only a null DefaultCoverSource falls back to the constant here, whereas
            // SetDefaultCoverImage also falls back on an empty string.
            var defaultImage = _viewModel.DefaultCoverSource ?? DEFAULT_COVER_IMAGE;

            // The callback sets the stretch mode whatever the success flag is, so the fallback
            // image is stretched the same way.
            Models.Utility.LoadImageWithMirrorFallback(imageUrl, Image_Cover, defaultImage, (success) =>
            {
                Image_Cover.Stretch = Stretch.UniformToFill;
            });
        }

        private void LoadLogoImageWithFallback(string? logoUrl)
        {
            if (string.IsNullOrWhiteSpace(logoUrl))
            {
                SetDefaultLogoImage();
                return;
            }

            var defaultImage = _viewModel.DefaultLogoSource ?? DEFAULT_LOGO_IMAGE;

            Models.Utility.LoadImageWithMirrorFallback(logoUrl, Image_Logo, defaultImage, (success) =>
            {
                Image_Logo.Stretch = Stretch.Uniform;
            });
        }

        private void LoadIconImageWithFallback(string? iconUrl)
        {
            // Icons have no default image. With no URL or no element, the icon is hidden instead.
            if (string.IsNullOrWhiteSpace(iconUrl) || GameIconImage == null)
            {
                if (GameIconImage != null)
                {
                    GameIconImage.IsVisible = false;
                }
                return;
            }

            GameIconImage.IsVisible = true;

            // Null is passed as the default, and the callback checks the element again because it
            // may run after the load finishes.
            Models.Utility.LoadImageAsync(iconUrl, GameIconImage, null, (success) =>
            {
                if (success && GameIconImage != null)
                {
                    GameIconImage.Stretch = Stretch.Uniform;
                    GameIconImage.IsVisible = true;
                }
                else
                {
                    // Hide icon on load failure
                    if (GameIconImage != null)
                    {
                        GameIconImage.IsVisible = false;
                    }
                }
            });
        }

        private void SetDefaultCoverImage()
        {
            try
            {
                // A failure to load the resource is only logged, so Image_Cover keeps whatever
                // source it had before.
                var bitmap = ImageHelper.LoadFromResource(string.IsNullOrEmpty(_viewModel.DefaultCoverSource) ? DEFAULT_COVER_IMAGE : _viewModel.DefaultCoverSource);
                Image_Cover.Source = bitmap;
                Image_Cover.Stretch = Stretch.UniformToFill;
            }
            catch (Exception ex)
            {
                GameLauncher.App.LogErrorToFile("[AppCoverControl] Failed to load default cover image: " + ex.Message);
            }
        }

        private void SetDefaultLogoImage()
        {
            try
            {
                // Same fallback rule as the cover: a null or empty DefaultLogoSource selects
                // DEFAULT_LOGO_IMAGE.
                var bitmap = ImageHelper.LoadFromResource(string.IsNullOrEmpty(_viewModel.DefaultLogoSource) ? DEFAULT_LOGO_IMAGE : _viewModel.DefaultLogoSource);
                Image_Logo.Source = bitmap;
                Image_Logo.Stretch = Stretch.Uniform;
            }
            catch (Exception ex)
            {
                GameLauncher.App.LogErrorToFile("[AppCoverControl] Failed to load default logo image: " + ex.Message);
            }
        }

        /// <summary>
        /// Resets both images to their defaults, with the cover first and then the logo, each
        /// failing independently.
        /// </summary>
        private void SetDefaultImages()
        {
            SetDefaultCoverImage();
            SetDefaultLogoImage();
        }

        /// <summary>
        /// Handler for when the favorite button is clicked.
        /// </summary>
        private void FavoriteButton_Click(object? name, RoutedEventArgs? e)
        {
            // Prevent the click from bubbling up to game selection
            if (e != null)
            {
                e.Handled = true;
            }

            if (GameInfo != null)
            {
                // The analytics labels are picked after the flip, so turning a favorite off
                // reports "favorite-remove".
                GameInfo.IsFavorite = !GameInfo.IsFavorite;

                // Track favorite toggle
                Services.Analytics.AnalyticsService.TrackUiClick(
                    "action-app",
                    GameInfo.IsFavorite ? "favorite-add" : "favorite-remove",
                    GameInfo.IsFavorite ? "Add to Favorites" : "Remove from Favorites",
                    appId: GameInfo.App?.Id);

                // Update just the icon
                UpdateFavoriteIconState();

                // Without a classic desktop lifetime whose MainWindow is a MainWindow, the toggle
                // stays in memory only. The heart is repainted, but nothing is refreshed or saved.
                if (Avalonia.Application.Current?.ApplicationLifetime is not Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime desktop)
                {
                    return;
                }

                if (desktop.MainWindow is not MainWindow mainWindow)
                {
                    return;
                }

                // Update the Favorite Games section to reflect new favorite state
                mainWindow.GameLibraryService?.PopulateFavoriteGamesSection();
                // The favorites section and the category counts are updated before saving, and
                // each call is skipped when GameLibraryService is null.
                mainWindow.GameLibraryService?.UpdateCategoryListsCount();

                // Save games info to disk to persist favorite state
                mainWindow.GameLibraryService?.SaveGamesInfo();
            }
        }

        private void Background_PreviewMouseDown(object? name, Avalonia.Input.PointerPressedEventArgs? e)
        {
            // A tile without an app, or one outside a desktop MainWindow, ignores presses
            // entirely, with no analytics and no navigation.
            if (GameInfo == null)
            {
                return;
            }

            if (Avalonia.Application.Current?.ApplicationLifetime is not Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime desktop)
            {
                return;
            }

            if (desktop.MainWindow is not MainWindow mainWindow)
            {
                return;
            }

            var tab = "nav-tab";
            GameLauncher.Services.Analytics.AnalyticsService.TrackUiClick(tab, $"select-app-{GameInfo.App?.Id}-cover", $"{GameInfo.App?.Title} (Library Cover)", appId: GameInfo.App?.Id);
            // SelectGameAsync is not awaited, so the navigation below is requested right away,
            // possibly before the selection completes.
            mainWindow.GameSelectionManager?.SelectGameAsync(GameInfo);
            
            // Navigate back to main view
            GameLauncher.Services.Navigation.NavigationService.Instance.NavigateTo(GameLauncher.Services.Navigation.NavigationPage.PatchAndNews);
        }

        private void AttachHoverScale(Border border)
        {
        }

        private void HoverOverlay_MouseEnter(object? name, Avalonia.Input.PointerEventArgs? e)
        {
            if (HoverOverlay != null)
            {
                // The overlay is at 0.3 opacity while the pointer is over it and returns to 0 on
                // leave.
                HoverOverlay.Opacity = 0.3;
            }
        }

        private void HoverOverlay_MouseLeave(object? name, Avalonia.Input.PointerEventArgs? e)
        {
            if (HoverOverlay != null)
            {
                HoverOverlay.Opacity = 0;
            }
        }

        public void RefreshLocalization()
        {
            // Re-reads the same localized string the constructor set, so the badge follows the
            // current language.
            InstalledText.Text = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_Installed);
        }

        public void RefreshFavoriteButton()
        {
            // Re-runs the full visibility and icon update, including the deferred retry when the
            // elements are not ready.
            UpdateFavoriteIcon();
        }
    }
}
