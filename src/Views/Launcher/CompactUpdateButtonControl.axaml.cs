using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Threading;
using Avalonia.VisualTree;
using GameLauncher.Services.Dialog;
using GameLauncher.Services.Update;
using GameLauncher.Services.Configuration;
using GameLauncher.ViewModels.Launcher;
using ReactiveUI;
using System;
using System.Reactive.Linq;
using GameLauncher.Localization;

namespace GameLauncher.Views.Launcher;
using App = global::GameLauncher.App;

public partial class CompactUpdateButtonControl : UserControl, ILocalizable
{
    /// <summary>
    /// Gets the ViewModel for this control.
    /// </summary>
    public CompactUpdateButtonViewModel? ViewModel => DataContext as CompactUpdateButtonViewModel;

    /// <summary>
    /// Optional custom color for the button (e.g. "#FF5722"). When set, it overrides the
    /// background used for the "Download" state class.
    /// Pass <c>null</c> or empty string to revert to the style's default color.
    /// </summary>
    private string? _customColor;
    private bool _iconOnly;

    /// <summary>
    /// The view model is created on attach, not here, so that each attach after a detach builds a
    /// fresh one.
    /// </summary>
    public CompactUpdateButtonControl()
    {
        InitializeComponent();

        AttachedToVisualTree += OnControlAttached;
        DetachedFromVisualTree += OnControlDetached;
    }

    private void OnControlAttached(object? sender, VisualTreeAttachmentEventArgs e)
    {
        LocalizationManager.Register(this);

        // Check showUpdateInNavBar config - if false, collapse the whole button
        var configService = App.ServiceProvider?.GetService(typeof(Services.Configuration.ILauncherConfigurationService))
            as Services.Configuration.ILauncherConfigurationService;
        // If no configuration service is registered, the button is shown.
        if (configService is not null && !configService.ShowUpdateInNavBar)
        {
            IsVisible = false;
            // Returning here leaves the control without a view model. A later
            // SetShowUpdateInNavBar(true) creates it, because ViewModel is still null then.
            return;
        }

        InitializeViewModel();
    }

    private void OnControlDetached(object? sender, VisualTreeAttachmentEventArgs e)
    {
        LocalizationManager.Unregister(this);
        // Disposing here means a later re-attach must replace DataContext, which
        // InitializeViewModel does.
        ViewModel?.Dispose();
        DataContext = null;
    }

    /// <summary>
    /// Update visibility based on configuration (called when settings change)
    /// </summary>
    public void SetShowUpdateInNavBar(bool enabled)
    {
        // Settings may call this from any thread. The change is queued on the UI thread, so it
        // takes effect after this method returns.
        Dispatcher.UIThread.Post(() =>
        {
            IsVisible = enabled;
            if (enabled && ViewModel == null)
            {
                // Re-initialize if showing but ViewModel wasn't created yet
                InitializeViewModel();
            }
        });
    }

    /// <summary>
    /// Set custom color for the button background. Pass null to reset to default (green via update state).
    /// </summary>
    public void SetCustomColor(string? hexColor)
    {
        Dispatcher.UIThread.Post(() =>
        {
            // The colour is stored even without a view model, and it is used the next time a state
            // class is applied.
            _customColor = hexColor;
            if (ViewModel != null)
            {
                // Re-apply the current state class so the custom color override can take effect
                ApplyButtonStateClass(ViewModel.ButtonStateClass);
            }
        });
    }

    /// <summary>
    /// Set compact mode (icon only, no text)
    /// </summary>
    public void SetIconOnlyMode(bool iconOnly)
    {
        Dispatcher.UIThread.Post(() =>
        {
            // This is kept so InitializeViewModel can copy it onto a view model created later.
            _iconOnly = iconOnly;
            if (ViewModel != null)
            {
                ViewModel.IsIconOnly = iconOnly;
            }
        });
    }

    private void InitializeViewModel()
    {
        if (Avalonia.Application.Current is not App app) return;
        var updateService = app.LauncherSelfUpdateService;
        // Without the App or its update service, no DataContext is set and the bindings stay
        // empty.
        if (updateService is null) return;

        var dialog = App.ServiceProvider?.GetService(typeof(GameLauncher.Services.Dialog.IDialogService)) 
            as GameLauncher.Services.Dialog.IDialogService 
            ?? throw new InvalidOperationException("IDialogService not registered");

        DataContext = new CompactUpdateButtonViewModel(updateService, dialog);

        if (ViewModel is not null)
        {
            // Apply icon-only mode if enabled
            ViewModel.IsIconOnly = _iconOnly;

            // Set up confirmation dialog interaction
            ViewModel.ShowConfirmDialog.RegisterHandler(async context =>
            {
                // Input is (title, message), but ShowConfirmationAsync takes the message first.
                var message = context.Input.Item2;
                var title = context.Input.Item1;
                var result = await dialog.ShowConfirmationAsync(message, title);
                context.SetOutput(result);
            });

            // Update button background based on state class
            ViewModel.WhenAnyValue(x => x.ButtonStateClass)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(stateClass =>
                {
                    // WhenAnyValue emits the current value on subscribe, so the starting state is
                    // applied at once.
                    ApplyButtonStateClass(stateClass);
                });
        }

        RefreshLocalization();
    }

    private void ApplyButtonStateClass(string stateClass)
    {
        var updateButton = this.FindControl<Button>("UpdateButton");
        if (updateButton is not null)
        {
            // Remove old state classes
            updateButton.Classes.Remove("Download");
            updateButton.Classes.Remove("Install");
            updateButton.Classes.Remove("Error");

            // Add new state class
            if (!string.IsNullOrEmpty(stateClass))
            {
                updateButton.Classes.Add(stateClass);
            }

            // Apply custom color override for Download state (e.g. theme accent tint)
            if (stateClass == "Download" && !string.IsNullOrEmpty(_customColor)
                && _customColor != "#4CAF50")
            {
                // Parse the hex color
                if (Avalonia.Media.Color.TryParse(_customColor, out var color))
                {
                    // Create a darker variant for gradient
                    var darkColor = DarkenColor(color, 0.85);

                    var gradientBrush = new LinearGradientBrush
                    {
                        StartPoint = new RelativePoint(0, 0, RelativeUnit.Relative),
                        EndPoint = new RelativePoint(1, 0, RelativeUnit.Relative),
                    };
                    var stops = new GradientStops();
                    stops.Add(new GradientStop(color, 0));
                    stops.Add(new GradientStop(darkColor, 1));
                    gradientBrush.GradientStops = stops;

                    updateButton.Background = gradientBrush;
                }
            }
            else
            {
                // Clear custom background override so CSS class can take effect
                updateButton.ClearValue(TemplatedControl.BackgroundProperty);
            }
        }
    }

    /// <summary>
    /// Darkens or lightens a color by the given factor (0.0 = black, 1.0 = no change, &gt;1.0 = brighter).
    /// </summary>
    private static Avalonia.Media.Color DarkenColor(Avalonia.Media.Color color, double factor)
    {
        // Work in floating-point space for accurate scaling
        double rF = color.R / 255.0;
        double gF = color.G / 255.0;
        double bF = color.B / 255.0;

        // Convert to HSV
        double max = Math.Max(rF, Math.Max(gF, bF));
        double min = Math.Min(rF, Math.Min(gF, bF));
        // Here l holds the HSV value, the largest channel.
        double h = 0, s, l = max;

        if (max == min)
        {
            h = s = 0;
        }
        else
        {
            double delta = max - min;
            s = l == 0 ? 0 : delta / max;
            if (max == rF)
                h = ((gF - bF) / delta) + (gF < bF ? 6 : 0);
            else if (max == gF)
                h = ((bF - rF) / delta) + 2;
            else
                h = ((rF - gF) / delta) + 4;
            // Hue is now in the range [0, 1).
            h /= 6;
        }

        // Scale brightness
        l = Math.Max(0, l * factor);

        // Convert back to RGB
        double rr, g, b;
        if (s == 0)
        {
            rr = g = b = l;
        }
        else
        {
            // Because h is below 1, i is in 0..5, the sector of the hue wheel.
            int i = (int)(h * 6);
            double f = h * 6 - i;
            double p = l * (1 - s);
            double q = l * (1 - f * s);
            double t = l * (1 - (1 - f) * s);
            switch (i % 6)
            {
                case 0: rr = l; g = t; b = p; break;
                case 1: rr = q; g = l; b = p; break;
                case 2: rr = p; g = l; b = t; break;
                case 3: rr = p; g = q; b = l; break;
                case 4: rr = t; g = p; b = l; break;
                default: rr = l; g = p; b = q; break;
            }
        }

        // The casts truncate rather than round, and alpha is kept.
        return Avalonia.Media.Color.FromArgb(color.A,
            (byte)(rr * 255),
            (byte)(g * 255),
            (byte)(b * 255));
    }

    public void RefreshLocalization()
    {
        // Before a view model exists, this does nothing.
        ViewModel?.RefreshLocalization();
    }
}
