/*
 * A splash window that shows a splash image, falls back to a logo and then to title text, and can
 * also show version text, loading messages and a pulsing three-dot indicator. The constructor
 * pushes the Show flags to the controls, starts image loading and then fades in the content panel
 * before starting the dot loop. Each image load is queued on the UI dispatcher, and its failure
 * callback moves one step down the chain: splash image, configured logo, default logo, title.
 * Public setters write the flag or path field at once on the calling thread and queue the matching
 * control update. FadeOut and OnClosed clear _isAnimationRunning and ShowDots to end the dot loop.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using Avalonia.Layout;
using Avalonia.Media;
using System.Threading.Tasks;
using GameLauncher.Models;

namespace GameLauncher.Views
{
    public partial class SplashScreenWindow : Window
    {
        /// <summary>
        /// Set while a dot loop runs, so a second call to StartDotsAnimation returns at once. The
        /// loop clears it when it exits, and FadeOut and OnClosed clear it to stop the loop.
        /// </summary>
        private bool _isAnimationRunning = false;

        /// <summary>
        /// Resource paths passed to ImageHelper.LoadFromResource. TryLoadLogo also compares against
        /// the logo path so it does not retry the same default twice.
        /// </summary>
        private string DEFAULT_SPLASH_IMAGE => "/Assets/App/Splash.png";
        private string DEFAULT_LOGO_IMAGE => "/Assets/App/Icon.png";

        /// <summary>
        /// These flags are read only when the Update methods run, so assigning them after
        /// construction does not change the controls; the Set methods queue that update.
        /// </summary>
        public bool ShowVersion { get; set; } = false;
        public bool ShowMessages { get; set; }
        public bool ShowDots { get; set; } = true;
        public bool ShowTitle { get; set; } = false;

        /// <summary>
        /// Object initializer values are assigned after the constructor has already loaded images,
        /// so a path set that way is not shown until SetSplashImageSource, SetLogoImageSource or
        /// ResetToDefaultImages reloads.
        /// </summary>
        public string? SplashImageSource { get; set; }
        public string? LogoImageSource { get; set; }
        public string? CustomTitleText { get; set; } = "Game Launcher";

        /// <summary>
        /// A call with no arguments binds here rather than to the titleOnly overload, because C#
        /// prefers the candidate that needs no default arguments.
        /// </summary>
        public SplashScreenWindow()
        {
            InitializeComponent();

            EnsureDefaultImagesAreSet();
            UpdateVisibilitySettings();
            LoadSplashImage();
            StartAnimations();
        }

        public SplashScreenWindow(bool titleOnly = false)
        {
            InitializeComponent();

            // Title-only mode skips image loading entirely and hides the image control.
            if (titleOnly)
            {
                // ShowTitle must be set before UpdateVisibilitySettings so the title is made
                // visible and given CustomTitleText.
                ShowTitle = true;
                UpdateVisibilitySettings();
                ShowImageFallbackToTitle();
            }
            else
            {
                EnsureDefaultImagesAreSet();
                UpdateVisibilitySettings();
                LoadSplashImage();
            }

            StartAnimations();
        }

        /// <summary>
        /// Fills each blank path with its default, so both paths are non-blank afterwards. For
        /// example, a null splash path with logo "/x.png" becomes the default splash path with
        /// "/x.png" kept.
        /// </summary>
        private void EnsureDefaultImagesAreSet()
        {
            if (string.IsNullOrWhiteSpace(SplashImageSource) && string.IsNullOrWhiteSpace(LogoImageSource))
            {
                SplashImageSource = DEFAULT_SPLASH_IMAGE;
                LogoImageSource = DEFAULT_LOGO_IMAGE;
            }
            else if (string.IsNullOrWhiteSpace(SplashImageSource) && !string.IsNullOrWhiteSpace(LogoImageSource))
            {
                SplashImageSource = DEFAULT_SPLASH_IMAGE;
            }
            else if (!string.IsNullOrWhiteSpace(SplashImageSource) && string.IsNullOrWhiteSpace(LogoImageSource))
            {
                LogoImageSource = DEFAULT_LOGO_IMAGE;
            }
        }

        /// <summary>
        /// Touches controls directly, so it must run on the UI thread, as the constructor does.
        /// </summary>
        private void UpdateVisibilitySettings()
        {
            UpdateVersionVisibility();
            UpdateMessagesVisibility();
            UpdateDotsVisibility();
            UpdateTitleVisibility();
        }

        private void UpdateVersionVisibility()
        {
            VersionText.IsVisible = ShowVersion;
        }

        private void UpdateMessagesVisibility()
        {
            LoadingText.IsVisible = ShowMessages;
        }

        private void UpdateDotsVisibility()
        {
            LoadingDots.IsVisible = ShowDots;
        }

        /// <summary>
        /// The text is replaced only when the title is shown and CustomTitleText is non-empty;
        /// otherwise the control keeps its current text.
        /// </summary>
        private void UpdateTitleVisibility()
        {
            TitleText.IsVisible = ShowTitle;
            if (ShowTitle && !string.IsNullOrEmpty(CustomTitleText))
            {
                TitleText.Text = CustomTitleText;
            }
        }

        /// <summary>
        /// Because defaults are filled first, the splash branch is the one taken: the splash path
        /// loads, and only if it fails is the logo tried.
        /// </summary>
        private void LoadSplashImage()
        {
            EnsureDefaultImagesAreSet();

            if (string.IsNullOrWhiteSpace(SplashImageSource) && string.IsNullOrWhiteSpace(LogoImageSource))
            {
                ShowImageFallbackToTitle();
            }
            else if (!string.IsNullOrWhiteSpace(SplashImageSource))
            {
                LoadImageWithUtility(SplashImageSource, () =>
                {
                    TryLoadLogo();
                });
            }
            else if (!string.IsNullOrWhiteSpace(LogoImageSource))
            {
                TryLoadLogo();
            }
            else
            {
                ShowImageFallbackToTitle();
            }
        }

        /// <summary>
        /// The logo goes into the same SplashImage control. If the configured logo fails, the
        /// default logo is tried, and if that fails too, or the configured logo already was the
        /// default, the title is shown.
        /// </summary>
        private void TryLoadLogo()
        {
            LoadImageWithUtility(LogoImageSource!, () =>
            {
                if (LogoImageSource != DEFAULT_LOGO_IMAGE)
                {
                    LoadImageWithUtility(DEFAULT_LOGO_IMAGE, () =>
                    {
                        ShowImageFallbackToTitle();
                    });
                }
                else
                {
                    ShowImageFallbackToTitle();
                }
            });
        }

        /// <summary>
        /// Returns before the image is loaded, because the work is queued on the dispatcher;
        /// success or the failure callback happens later. A null bitmap is thrown as an exception
        /// so it shares the failure path. The outer catch covers a failure to queue, and still runs
        /// onFailure on the UI thread.
        /// </summary>
        private void LoadImageWithUtility(string imageSource, Action onFailure)
        {
            try
            {
                Dispatcher.UIThread.InvokeAsync(() =>
                {
                    try
                    {
                        var bitmap = AvaloniaBrireTro.Helpers.ImageHelper.LoadFromResource(imageSource);
                        if (bitmap == null)
                        {
                            throw new Exception("Loaded bitmap is null");
                        }

                        // Success is logged through the same error-log method as failures.
                        SplashImage.Source = bitmap;
                        SplashImage.IsVisible = true;
                        GameLauncher.App.LogErrorToFile($"SplashScreen: Successfully loaded image from {imageSource}");
                    }
                    catch (Exception ex)
                    {
                        GameLauncher.App.LogErrorToFile($"SplashScreen: Failed to load image from {imageSource}: {ex.Message}");
                        onFailure?.Invoke();
                    }
                });
            }
            catch (Exception ex)
            {
                GameLauncher.App.LogErrorToFile($"SplashScreen: Exception in LoadImageWithUtility: {ex.Message}");
                Dispatcher.UIThread.InvokeAsync(() => onFailure?.Invoke());
            }
        }

        /// <summary>
        /// ShowTitle stays true afterwards; a later successful image load does not hide the title
        /// again.
        /// </summary>
        private void ShowImageFallbackToTitle()
        {
            SplashImage.IsVisible = false;
            ShowTitle = true;
            UpdateTitleVisibility();
        }

        public void SetVersionVisibility(bool show)
        {
            ShowVersion = show;
            Dispatcher.UIThread.InvokeAsync(() => UpdateVersionVisibility());
        }

        public void SetMessagesVisibility(bool show)
        {
            ShowMessages = show;
            Dispatcher.UIThread.InvokeAsync(() => UpdateMessagesVisibility());
        }

        /// <summary>
        /// Showing the dots also starts the loop; the running flag stops a duplicate loop if one is
        /// already active.
        /// </summary>
        public void SetDotsVisibility(bool show)
        {
            ShowDots = show;
            Dispatcher.UIThread.InvokeAsync(() =>
            {
                UpdateDotsVisibility();
                if (show)
                {
                    StartDotsAnimation();
                }
            });
        }

        public void SetTitleVisibility(bool show)
        {
            ShowTitle = show;
            Dispatcher.UIThread.InvokeAsync(() => UpdateTitleVisibility());
        }

        /// <summary>
        /// A null title becomes "Game Launcher". The text is written even while the title is
        /// hidden, so it appears if the title is shown later.
        /// </summary>
        public void SetTitleText(string title)
        {
            CustomTitleText = title ?? "Game Launcher";
            Dispatcher.UIThread.InvokeAsync(() => TitleText.Text = CustomTitleText);
        }

        /// <summary>
        /// A blank path is stored as null and switches straight to the title; otherwise the reload
        /// still fills a blank logo path with its default.
        /// </summary>
        public void SetSplashImageSource(string? splashSource)
        {
            SplashImageSource = splashSource;
            if (string.IsNullOrWhiteSpace(splashSource))
            {
                SplashImageSource = null;
                Dispatcher.UIThread.InvokeAsync(() => ShowImageFallbackToTitle());
            }
            else
            {
                Dispatcher.UIThread.InvokeAsync(() => LoadSplashImage());
            }
        }

        /// <summary>
        /// A new logo path triggers a reload only while no splash path is set. That reload fills in
        /// the default splash path and tries it first, so the logo is used only if that fails; with
        /// a splash path set, the new logo applies on a later reload.
        /// </summary>
        public void SetLogoImageSource(string? logoSource)
        {
            LogoImageSource = logoSource;
            if (string.IsNullOrWhiteSpace(logoSource))
            {
                LogoImageSource = null;
            }

            if (string.IsNullOrWhiteSpace(SplashImageSource))
            {
                Dispatcher.UIThread.InvokeAsync(() => LoadSplashImage());
            }
        }

        /// <summary>
        /// Any title turned on by an earlier fallback stays visible after this reload.
        /// </summary>
        public void ResetToDefaultImages()
        {
            SplashImageSource = DEFAULT_SPLASH_IMAGE;
            LogoImageSource = DEFAULT_LOGO_IMAGE;
            Dispatcher.UIThread.InvokeAsync(() => LoadSplashImage());
        }

        public void ShowTitleOnly()
        {
            Dispatcher.UIThread.InvokeAsync(() => ShowImageFallbackToTitle());
        }

        /// <summary>
        /// A value of zero or below clears the local limit instead of setting it. For example,
        /// (800, 0) sets MaxWidth to 800 and clears MaxHeight.
        /// </summary>
        public void SetImageMaxSize(double maxWidth, double maxHeight)
        {
            Dispatcher.UIThread.InvokeAsync(() =>
            {
                if (maxWidth > 0)
                    SplashImage.MaxWidth = maxWidth;
                else
                    SplashImage.ClearValue(Avalonia.Layout.Layoutable.MaxWidthProperty);

                if (maxHeight > 0)
                    SplashImage.MaxHeight = maxHeight;
                else
                    SplashImage.ClearValue(Avalonia.Layout.Layoutable.MaxHeightProperty);
            });
        }

        /// <summary>
        /// Clears all size limits and sets Stretch.None so the bitmap keeps its own size.
        /// </summary>
        public void UseNaturalImageSize()
        {
            Dispatcher.UIThread.InvokeAsync(() =>
            {
                SplashImage.ClearValue(Avalonia.Layout.Layoutable.WidthProperty);
                SplashImage.ClearValue(Avalonia.Layout.Layoutable.HeightProperty);
                SplashImage.ClearValue(Avalonia.Layout.Layoutable.MaxWidthProperty);
                SplashImage.ClearValue(Avalonia.Layout.Layoutable.MaxHeightProperty);
                SplashImage.Stretch = Avalonia.Media.Stretch.None;
            });
        }

        public void SetImageStretch(Avalonia.Media.Stretch stretch)
        {
            Dispatcher.UIThread.InvokeAsync(() => SplashImage.Stretch = stretch);
        }

        public string GetDefaultSplashImagePath()
        {
            return DEFAULT_SPLASH_IMAGE;
        }

        public string GetDefaultLogoImagePath()
        {
            return DEFAULT_LOGO_IMAGE;
        }

        public void SetVersionText(string version)
        {
            Dispatcher.UIThread.InvokeAsync(() => VersionText.Text = version);
        }

        /// <summary>
        /// The dot loop starts only after the content panel's fade-in task completes, and only if
        /// ShowDots is still true at that point.
        /// </summary>
        private void StartAnimations()
        {
            Dispatcher.UIThread.InvokeAsync(async () =>
            {
                await Utility.CreateOpacityAnimation(ContentPanel, 0, 1, 0.4);

                if (ShowDots)
                {
                    StartDotsAnimation();
                }
            });
        }

        /// <summary>
        /// The loop condition is checked after each full pass over the three dots. Any exception
        /// ends the loop, and the flag is cleared on exit so a later SetDotsVisibility(true) can
        /// start it again.
        /// </summary>
        private async void StartDotsAnimation()
        {
            if (_isAnimationRunning) return;
            _isAnimationRunning = true;

            while (IsVisible && ShowDots && _isAnimationRunning)
            {
                try
                {
                    await AnimateDotOnce(Dot1);
                    await AnimateDotOnce(Dot2);
                    await AnimateDotOnce(Dot3);
                }
                catch
                {
                    break;
                }
            }

            _isAnimationRunning = false;
        }

        /// <summary>
        /// Pulses one dot up and back down. The dot is skipped when the window is hidden or the
        /// dots are turned off.
        /// </summary>
        private async Task AnimateDotOnce(Avalonia.Controls.Shapes.Ellipse dot)
        {
            if (!IsVisible || !ShowDots) return;

            await Utility.CreateOpacityAnimation(dot, 0.3, 1, 0.3);
            await Utility.CreateOpacityAnimation(dot, 1, 0.3, 0.3);
        }

        /// <summary>
        /// The loop ends at its next check, after the current dot pass, rather than at once. The
        /// window stays open with zero opacity.
        /// </summary>
        public async Task FadeOut()
        {
            ShowDots = false;
            _isAnimationRunning = false;
            await Utility.CreateOpacityAnimation(this, 1, 0, 0.5);
        }

        /// <summary>
        /// The ShowMessages check runs on the calling thread when this is called, so text sent
        /// while messages are hidden is dropped, not queued.
        /// </summary>
        public void UpdateLoadingText(string text)
        {
            if (!ShowMessages) return;

            Dispatcher.UIThread.InvokeAsync(() => LoadingText.Text = text);
        }

        protected override void OnClosed(EventArgs e)
        {
            ShowDots = false;
            _isAnimationRunning = false;
            base.OnClosed(e);
        }

        public void DisableTopmost()
        {
            Dispatcher.UIThread.InvokeAsync(() =>
            {
                Topmost = false;
                Console.WriteLine("[SplashScreen] Topmost disabled to allow dialogs");
            });
        }

        public void EnableTopmost()
        {
            Dispatcher.UIThread.InvokeAsync(() =>
            {
                Topmost = true;
                Console.WriteLine("[SplashScreen] Topmost re-enabled");
            });
        }

        /// <summary>
        /// DisableTopmost queues a second dispatcher job, so Topmost is cleared after the window is
        /// hidden. With IsVisible false, the dot loop ends at its next check.
        /// </summary>
        public void HideTemporarily()
        {
            Dispatcher.UIThread.InvokeAsync(() =>
            {
                DisableTopmost();
                Opacity = 0;
                IsVisible = false;
                Console.WriteLine("[SplashScreen] Hidden temporarily for dialog display");
            });
        }

        /// <summary>
        /// ShowAgain restores visibility and Topmost but does not restart the dot loop.
        /// </summary>
        public void ShowAgain()
        {
            Dispatcher.UIThread.InvokeAsync(() =>
            {
                IsVisible = true;
                Opacity = 1;
                EnableTopmost();
                Console.WriteLine("[SplashScreen] Shown again after dialog closed");
            });
        }
    }
}
