using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using GameLauncher.Models.Patcher;
using static GameLauncher.Models.SettingsManager;
using GameLauncher.Models.Window;
using GameLauncher.ViewModels.Launcher;
using ReactiveUI;
using System;
using GameLauncher;

namespace GameLauncher.Views.Launcher;

public partial class LauncherAlertControl : UserControl
{
    private readonly LauncherAlertViewModel _viewModel;

    public LauncherAlertControl()
    {
        InitializeComponent();
        _viewModel = new LauncherAlertViewModel();
        DataContext = _viewModel;

        // Subscribe to manifest loaded event to update alert state
        LauncherConfig.ManifestLoaded += OnManifestLoaded;
        
        // Apply dynamic scaling when popup opens
        if (AlertPopup != null)
        {
            AlertPopup.Opened += (s, e) => ApplyPopupScaling();
        }

        // Also apply scaling when dropdown opens via ViewModel
        _viewModel.WhenAnyValue(vm => vm.IsDropdownOpen).Subscribe(isOpen =>
        {
            if (isOpen)
            {
                // Opening can also raise Popup.Opened, so scaling may run twice. Both runs give
                // the same size.
                Dispatcher.UIThread.Post(() => ApplyPopupScaling());
            }
        });
    }

    /// <summary>
    /// Handles the ManifestLoaded event to update the alert state from manifest.
    /// </summary>
    private void OnManifestLoaded(object? sender, EventArgs e)
    {
        // Posting keeps the view model updates on the UI thread, whatever thread raises the event.
        Dispatcher.UIThread.Post(() =>
        {
            _viewModel.UpdateFromManifest(
                LauncherConfig.LauncherEnabled,
                LauncherConfig.LauncherMaintenanceMode,
                LauncherConfig.LauncherAlertMessage);

            App.LogErrorToFile($"[LauncherAlertControl] Alert updated from manifest");
        });
    }

    /// <summary>
    /// The ViewModel for this control.
    /// </summary>
    public LauncherAlertViewModel ViewModel => _viewModel;
    
    /// <summary>
    /// Applies dynamic scaling to the alert popup based on current resolution.
    /// Scales proportionally to match the resolution-based scaling used across the launcher.
    /// </summary>
    private void ApplyPopupScaling()
    {
        try
        {
            var currentResolution = Settings.CurrentResolution;
            var (width, height) = WindowResolution.GetResolutionDimensionsByIndex(currentResolution);
            
            const double baseWidth = 1600.0;
            const double baseHeight = 900.0;

            // Calculate scale based on the smaller ratio to prevent overflow
            double scaleX = width / baseWidth;
            double scaleY = height / baseHeight;
            // Taking the smaller ratio keeps the popup inside the window at unusual aspect ratios.
            // At 2560x1080 the ratios are 1.6 and 1.2, so the scale is 1.2 and the ViewBox becomes
            // 420x264.
            double scale = Math.Min(scaleX, scaleY);

            // Viewbox base values
            const double baseViewboxWidth = 350;
            const double baseViewboxHeight = 220;

            // Apply scaling to Viewbox
            if (AlertPopupViewBox != null)
            {
                // The base sizes match the Width and Height set in the XAML, so at 1600x900 the
                // size is unchanged.
                AlertPopupViewBox.Width = baseViewboxWidth * scale;
                AlertPopupViewBox.Height = baseViewboxHeight * scale;
            }
            
            App.LogErrorToFile($"[LauncherAlertControl] Applied scale: {scale} (Resolution: {width}x{height}, ViewBox: {baseViewboxWidth * scale}x{baseViewboxHeight * scale})");
        }
        catch (Exception ex)
        {
            // On failure the ViewBox keeps its previous size.
            App.LogErrorToFile($"[LauncherAlertControl] ApplyPopupScaling error: {ex.Message}");
        }
    }
}
