// MainWindow.axaml.cs - Main application window

using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.Media;
using Avalonia.LogicalTree;
using GameLauncher.Localization;
using Avalonia.VisualTree;
using Projektanker.Icons.Avalonia;
using System;
using System.Reactive.Linq;
using Splat;
using System.Threading.Channels;
using DiscordRPC;
using Avalonia.Platform;
using GameLauncher.Models;
using System.Collections.Generic;
using System.Threading.Tasks;
using Avalonia.Media.Imaging;
using Avalonia.Styling;
using GameLauncher.Models.Patcher;
using GameLauncher.Utilities;

namespace GameLauncher;

public partial class MainWindow : Window, ILocalizable
{
    /// <summary>
    /// Preloads the current app's cover, logo, icon, banner and background images at high priority,
    /// all at once, and finishes when every started preload has finished.
    /// </summary>
    private async Task PreloadStartupImagesHighPriorityAsync()
    {
        var app = GameLibraryService?.CurrentApp?.App;
        var appearance = app?.AppearanceSettings;
        // If the service, the current app or its appearance settings are null, the method returns
        // before any preload starts.
        if (appearance == null) return;

        var tasks = new List<Task>();

        // Each URL is checked on its own, so a blank one skips only that image; the preloads are
        // started here and run concurrently.
        if (!string.IsNullOrWhiteSpace(appearance.CoverUrl))
            tasks.Add(Utility.PreloadImageHighPriorityAsync(appearance.CoverUrl));
        if (!string.IsNullOrWhiteSpace(appearance.LogoUrl))
            tasks.Add(Utility.PreloadImageHighPriorityAsync(appearance.LogoUrl));
        if (!string.IsNullOrWhiteSpace(appearance.IconUrl))
            tasks.Add(Utility.PreloadImageHighPriorityAsync(appearance.IconUrl));
        if (!string.IsNullOrWhiteSpace(appearance.BannerUrl))
            tasks.Add(Utility.PreloadImageHighPriorityAsync(appearance.BannerUrl));
        if (!string.IsNullOrWhiteSpace(appearance.BackgroundUrl))
            tasks.Add(Utility.PreloadImageHighPriorityAsync(appearance.BackgroundUrl));

        // With no URLs the await is skipped; otherwise WhenAll waits for every preload, and if any
        // preload faults, awaiting rethrows an exception once all have ended.
        if (tasks.Count > 0)
            await Task.WhenAll(tasks);
    }
}
