using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform;
using GameLauncher.ViewModels;

namespace GameLauncher.Models.Window;

/// <summary>
/// The main window sizes offered in the settings (16:9, indexes 0-13) and their application to
/// the main window. The window content is a fixed 1600x900 layout scaled by a Viewbox.
/// </summary>
public static class WindowResolution
{
    private static readonly (int Width, int Height)[] Resolutions =
    {
        (640, 360), (800, 450), (960, 540), (1024, 576), (1280, 720), (1440, 810), (1600, 900),
        (1920, 1080), (2240, 1260), (2560, 1440), (3200, 1800), (3840, 2160), (5120, 2880), (7680, 4320)
    };

    private const int DefaultIndex = 6;

    /// <summary>
    /// Raised after the main window took a new size.
    /// </summary>
    public static event EventHandler<(int Width, int Height)>? ResolutionChanged;

    /// <summary>
    /// An index out of range gives the default 1600x900.
    /// </summary>
    public static (int Width, int Height) GetResolutionDimensionsByIndex(int index)
    {
        return index >= 0 && index < Resolutions.Length ? Resolutions[index] : Resolutions[DefaultIndex];
    }

    /// <summary>
    /// True when the size fits the primary screen's working area (in device-independent pixels).
    /// With no screen information every size counts as valid.
    /// </summary>
    public static bool IsResolutionValidForCurrentScreen(int index)
    {
        var area = GetWorkingArea();
        if (area == null) return index >= 0 && index < Resolutions.Length;
        var (width, height) = GetResolutionDimensionsByIndex(index);
        return index >= 0 && index < Resolutions.Length && width <= area.Value.Width && height <= area.Value.Height;
    }

    /// <summary>
    /// The largest size that fits the screen, at most the default 1600x900.
    /// </summary>
    public static int GetBestResolutionForCurrentScreen()
    {
        for (int i = DefaultIndex; i > 0; i--)
        {
            if (IsResolutionValidForCurrentScreen(i)) return i;
        }
        return 0;
    }

    /// <summary>
    /// Returns the index unchanged when it fits the screen, else the best size that does.
    /// </summary>
    public static int ValidateAndCorrectResolution(int index, bool logCorrection)
    {
        if (IsResolutionValidForCurrentScreen(index)) return index;
        int corrected = GetBestResolutionForCurrentScreen();
        if (logCorrection)
        {
            GameLauncher.App.LogErrorToFile($"[WindowResolution] Resolution index {index} does not fit the screen, using {corrected}");
        }
        return corrected;
    }

    /// <summary>
    /// Resizes the main window to the indexed size, keeps it on screen (or centres it) and
    /// raises ResolutionChanged. The caller saves the index.
    /// </summary>
    public static void SetResolutionByIndex(int index, bool recenter = false)
    {
        var (width, height) = GetResolutionDimensionsByIndex(index);
        var window = GetMainWindow();
        if (window != null)
        {
            if (window.DataContext is MainWindowViewModel vm)
            {
                vm.Width = width;
                vm.Height = height;
            }
            window.Width = width;
            window.Height = height;

            var screen = window.Screens.ScreenFromWindow(window) ?? window.Screens.Primary;
            if (screen != null)
            {
                var area = screen.WorkingArea;
                double scale = screen.Scaling;
                int pixelWidth = (int)(width * scale), pixelHeight = (int)(height * scale);
                var pos = window.Position;
                if (recenter || pos.X < area.X || pos.Y < area.Y || pos.X + pixelWidth > area.Right || pos.Y + pixelHeight > area.Bottom)
                {
                    window.Position = new PixelPoint(area.X + Math.Max(0, (area.Width - pixelWidth) / 2),
                        area.Y + Math.Max(0, (area.Height - pixelHeight) / 2));
                }
            }
        }
        ResolutionChanged?.Invoke(null, (width, height));
    }

    /// <summary>
    /// Applies the saved size, corrected (and saved) when it no longer fits the screen.
    /// </summary>
    public static void ApplySavedResolutionWithValidation()
    {
        int saved = SettingsManager.Settings.CurrentResolution;
        int corrected = ValidateAndCorrectResolution(saved, true);
        if (corrected != saved)
        {
            SettingsManager.Settings.CurrentResolution = corrected;
            SettingsManager.SaveSettings();
        }
        SetResolutionByIndex(corrected, true);
    }

    private static Avalonia.Controls.Window? GetMainWindow()
    {
        return (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
    }

    private static (double Width, double Height)? GetWorkingArea()
    {
        var window = GetMainWindow();
        Screen? screen = window == null ? null : window.Screens.ScreenFromWindow(window) ?? window.Screens.Primary;
        if (screen == null) return null;
        return (screen.WorkingArea.Width / screen.Scaling, screen.WorkingArea.Height / screen.Scaling);
    }
}
