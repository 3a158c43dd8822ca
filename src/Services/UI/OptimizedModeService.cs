using System.Collections.Generic;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using GameLauncher.ViewModels.News;

namespace GameLauncher.Services.UI
{
    /// <summary>
    /// Compact "game running" view: hides the launcher panels, shows the optimized-mode control and
    /// pauses the news slideshow; ExitOptimizedMode puts every panel back as it was.
    /// </summary>
    public class OptimizedModeService
    {
        private readonly Dictionary<Control, bool> _savedVisibility = new();

        /// <summary>Window state before entering, restored when leaving the tray.</summary>
        public WindowState? CachedWindowState { get; private set; }

        public Task EnterOptimizedModeAsync(Window window, NewsSlideshowViewModel? slideshow, Control? refreshButton,
            Control? libraryControl, Control? favoritesSection, Control? gameLibrary, Control? downloadsPage,
            Control? rightPanel, Control? leftPanel, Control? optimizedModeControl)
        {
            CachedWindowState = window.WindowState == WindowState.Minimized ? WindowState.Normal : window.WindowState;
            slideshow?.PauseSlideshow();

            foreach (var control in new[] { refreshButton, libraryControl, favoritesSection, gameLibrary, downloadsPage, rightPanel, leftPanel })
            {
                if (control == null) continue;
                _savedVisibility[control] = control.IsVisible;
                // SetCurrentValue keeps the XAML bindings alive for the way back.
                control.SetCurrentValue(Visual.IsVisibleProperty, false);
            }

            optimizedModeControl?.SetCurrentValue(Visual.IsVisibleProperty, true);
            return Task.CompletedTask;
        }

        public void ExitOptimizedMode(Window window, NewsSlideshowViewModel? slideshow, Control? refreshButton,
            Control? libraryControl, Control? favoritesSection, Control? rightPanel, Control? leftPanel,
            Control? optimizedModeControl)
        {
            optimizedModeControl?.SetCurrentValue(Visual.IsVisibleProperty, false);
            foreach (var (control, wasVisible) in _savedVisibility)
                control.SetCurrentValue(Visual.IsVisibleProperty, wasVisible);
            _savedVisibility.Clear();

            if (CachedWindowState.HasValue && window.WindowState == WindowState.Minimized)
                window.WindowState = CachedWindowState.Value;
        }
    }
}
