/*
 * Applies a selected game's appearance settings to the main window: theme and background, a radial
 * accent glow with blur, and the left-panel logo. ApplyGameVisualsAsync runs theme and background
 * first, then the accent gradient, then raises VisualsUpdated. LoadGameLogoAsync is called
 * separately; it waits for the left panel, loads the logo, and falls back to a bundled image.
 * Control changes are pushed to the UI thread through the Avalonia Dispatcher, partly with Post,
 * which does not wait for them to run.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Animation.Easings;
using Avalonia.Layout;
using GameLauncher.Models;
using GameLauncher.Models.Window;
using Avalonia.Threading;
using GameLauncher.Models.App;

namespace GameLauncher.Services.App
{
    using App = GameLauncher.App;

    public class AppVisualsService : IAppVisualsService
    {
        private readonly MainWindow _mainWindow;

        public event EventHandler<GameLauncher.Models.App.AppInfo>? VisualsUpdated;

        public AppVisualsService(MainWindow mainWindow)
        {
            _mainWindow = mainWindow ?? throw new ArgumentNullException(nameof(mainWindow));
        }

        public async Task ApplyGameVisualsAsync(GameLauncher.Models.App.AppInfo appInfo)
        {
            // Without appearance settings neither theme nor accent is applied, and VisualsUpdated
            // is not raised.
            if (appInfo?.App.AppearanceSettings == null)
                return;

            // Theme and background are awaited before the accent step, which then replaces
            // Background_Blur's fill with its own gradient.
            await ApplyThemeAndBackgroundAsync(appInfo);
            await ApplyAccentColorsAndGradientAsync(appInfo);

            VisualsUpdated?.Invoke(this, appInfo);
        }

        public async Task LoadGameLogoAsync(GameLauncher.Models.App.AppInfo appInfo)
        {
            if (appInfo == null)
                return;

            // Polls up to 20 times at 100 ms, so it waits roughly two seconds at most for the left
            // panel to exist before giving up.
            for (int attempts = 0; _mainWindow.LeftPanelContainer == null && attempts < 20; attempts++)
            {
                await Task.Delay(100);
            }

            if (_mainWindow.LeftPanelContainer == null)
            {
                App.LogErrorToFile($"GameVisualsService.LoadGameLogoAsync(): LeftPanelContainer is null");
                return;
            }

            var logoImage = _mainWindow.LeftPanelContainer.LogoImage;
            if (logoImage == null)
            {
                App.LogErrorToFile($"GameVisualsService.LoadGameLogoAsync(): Logo control not found");
                return;
            }

            // The old image source is disposed before the new load, so a failed load and failed
            // fallback leave the logo without its previous image.
            Models.Utility.DisposeOldImageSource(logoImage);

            // Height is set before the image arrives, so the layout reserves the clamped size
            // while loading.
            var logoHeight = GetValidLogoHeight(appInfo);
            logoImage.Height = logoHeight;

            // Capture the loaded bitmap for UI update on dispatcher thread
            Bitmap? loadedImage = null;
            var imageUrl = GetLogoImageUrl(appInfo);

            // A null result counts as a failed load; the UI update below is then skipped and the
            // fallback image is tried instead.
            loadedImage = await Models.Utility.LoadImageAsBitmapAsync(imageUrl, logoImage);

            // UI update on dispatcher thread - just set source and opacity
            await Dispatcher.UIThread.InvokeAsync(() =>
            {
                if (loadedImage != null)
                {
                    logoImage.Source = loadedImage;
                    logoImage.Opacity = 1;
                }
            });

            // Fallback: load default image if custom image failed
            if (loadedImage == null)
            {
                // Same bundled path that GetLogoImageUrl returns last, loaded through
                // LoadImageAsync rather than the bitmap loader.
                var fallbackUrl = "/Assets/Images/Examples/example_logo_game_launcher.png";
                var defaultImage = await Models.Utility.LoadImageAsync(fallbackUrl);

                await Dispatcher.UIThread.InvokeAsync(() =>
                {
                    if (defaultImage != null)
                    {
                        logoImage.Source = defaultImage;
                        logoImage.Opacity = 1;
                    }
                });
            }

            await Task.CompletedTask;
        }

        public async Task ApplyAccentColorsAndGradientAsync(GameLauncher.Models.App.AppInfo appInfo)
        {
            if (appInfo?.App.AppearanceSettings == null)
                return;

            // The three colors share the accent's RGB with alpha 0xFF, 0x0C and 0x00, so the glow
            // fades from opaque to nearly invisible to transparent.
            var mainColor = ExtractAccentColor(appInfo);
            // Opacity is used only as the target of the Blur fade-in when accent blur is enabled.
            var opacity = appInfo.App.AppearanceSettings.AccentColorOpacity;

            var color1 = Color.FromArgb(0xff, mainColor.R, mainColor.G, mainColor.B);
            var color2 = Color.FromArgb(0x0C, mainColor.R, mainColor.G, mainColor.B);
            var color3 = Color.FromArgb(0x00, mainColor.R, mainColor.G, mainColor.B);

            var gradientBrush = CreateGradientBrush(color1, color2, color3);

            // Small delay to allow the background to initialize before setting accent colors
            await Task.Delay(50);

            // Queued with Post and not awaited, so this method returns before the brush is
            // applied.
            Dispatcher.UIThread.Post(() =>
            {
                _mainWindow.Background_Blur.Fill = gradientBrush;

                // Enabled: Blur fades to the configured opacity and Background_Blur to 1, both
                // over 0.5. Disabled: both fade to 0, Background_Blur faster at 0.15.
                if (appInfo.App.AppearanceSettings.AccentBlurEnabled)
                {
                    Models.Utility.FadeIn(_mainWindow.Blur, 0.5, opacity);
                    Models.Utility.FadeIn(_mainWindow.Background_Blur, 0.5, 1);
                }
                else
                {
                    Models.Utility.FadeOut(_mainWindow.Blur, 0.5, 0);
                    Models.Utility.FadeOut(_mainWindow.Background_Blur, 0.15, 0);
                }
            });
        }

        private async Task ApplyThemeAndBackgroundAsync(GameLauncher.Models.App.AppInfo appInfo)
        {
            var settings = appInfo.App.AppearanceSettings;

            await Models.Window.ThemeManager.ApplyAppBackgroundAsync(
                settings.BackgroundUrl,
                settings.UseCustomBackground,
                settings.ThemeColor,
                settings.AccentColor,
                settings.AccentBlurEnabled,
                settings.ProgressBarPrimaryColor,
                settings.ProgressBarSecondaryColor,
                settings.AccentColorOpacity);

            // Component variants are queued to the UI thread only after the background call has
            // completed.
            Dispatcher.UIThread.Post(() =>
            {
                Models.Window.ThemeManager.ApplyAppComponentVariants(settings);
            });
        }

        /// <summary>
        /// Clamps the configured logo height to 60–300; for example 40 becomes 60, 500 becomes 300,
        /// and 120 stays 120.
        /// </summary>
        private static int GetValidLogoHeight(GameLauncher.Models.App.AppInfo appInfo)
        {
            var height = appInfo.App.AppearanceSettings.LogoHeight;
            if (height < 60) height = 60;
            if (height > 300) height = 300;
            return height;
        }

        /// <summary>
        /// Preference order is LogoUrl, then IconUrl, then the bundled example logo, so a string is
        /// always returned.
        /// </summary>
        private static string GetLogoImageUrl(GameLauncher.Models.App.AppInfo appInfo)
        {
            var settings = appInfo.App.AppearanceSettings;

            if (!string.IsNullOrEmpty(settings.LogoUrl))
                return settings.LogoUrl;

            // Fall back to icon URL if no logo URL is set
            if (!string.IsNullOrEmpty(settings.IconUrl))
                return settings.IconUrl;

            return "/Assets/Images/Examples/example_logo_game_launcher.png";
        }

        private void OnLogoLoadComplete(bool success)
        {
        }

        private static Color ExtractAccentColor(GameLauncher.Models.App.AppInfo appInfo)
        {
            Color mainColor;
            // An empty accent falls back to the fixed gray #4A5568.
            if (string.IsNullOrEmpty(appInfo.App.AppearanceSettings.AccentColor))
            {
                mainColor = Color.Parse("#4A5568");
            }
            else
            {
                var parsedColor = Color.Parse(appInfo.App.AppearanceSettings.AccentColor);
                // Any alpha in the parsed color is dropped, so an accent written with transparency
                // still yields an opaque base color.
                mainColor = Color.FromRgb(parsedColor.R, parsedColor.G, parsedColor.B);
            }
            mainColor = Color.FromArgb(0xff, mainColor.R, mainColor.G, mainColor.B);
            return mainColor;
        }

        private static RadialGradientBrush CreateGradientBrush(Color mainColor, Color secondColor, Color thirdColor)
        {
            // Non-mirrored: origin at x 0.125 with the center at the bottom-left corner (0, 1);
            // mirrored: origin at x 0.875 with the center at the bottom-right corner (1, 1).
            bool isMirrored = ThemeManager.IsMirroredPanel;
            var gradientBrush = new RadialGradientBrush
            {
                // Mirror layout moves the app panel (and its right-aligned
                // action icons) from the left edge to the right edge. The
                // radial glow has to follow along with the source anchored
                // off-screen on the same side as the panel so the brighter
                // half of the gradient lands under the icon row instead
                // of stranded behind the news panel on the opposite side.
                GradientOrigin = isMirrored ? new RelativePoint(0.875, 0.05, RelativeUnit.Relative) : new RelativePoint(0.125, 0.05, RelativeUnit.Relative),
                Center = isMirrored ? new RelativePoint(1, 1, RelativeUnit.Relative) : new RelativePoint(0, 1, RelativeUnit.Relative),
                RadiusX = new RelativeScalar(0.7, RelativeUnit.Relative),
                RadiusY = new RelativeScalar(0.8, RelativeUnit.Relative)
            };

            // Stops run from the opaque main color at 0, through the faint 0x0C color at 0.4, to
            // fully transparent at 1.
            gradientBrush.GradientStops.Add(new GradientStop(Colors.Black, 0));
            gradientBrush.GradientStops.Add(new GradientStop(mainColor, 0));
            gradientBrush.GradientStops.Add(new GradientStop(secondColor, 0.4));
            gradientBrush.GradientStops.Add(new GradientStop(thirdColor, 1));

            return gradientBrush;
        }
    }
}
