/*
 * Holds the state for the navbar alert dropdown: whether an alert exists, its message, title and
 * icon, and the brushes the view binds to. UpdateFromManifest is the entry point. It sets
 * maintenance mode and the message, derives HasAlert and ShowAlertButton, and then calls
 * UpdateAlertStyling. UpdateAlertStyling picks maintenance, alert or information styling and
 * builds the tinted gradient background through CreateGlassBackgroundWithTint. Until
 * UpdateFromManifest runs, the field initializers apply and ShowAlertButton is false. The two
 * commands only flip or clear IsDropdownOpen.
 */
using System;
using System.Reactive;
using ReactiveUI;
using Avalonia;
using Avalonia.Media;
using GameLauncher;

namespace GameLauncher.ViewModels.Launcher;
using App = global::GameLauncher.App;

/// <summary>
/// ViewModel for the launcher alert dropdown in the navbar
/// </summary>
public class LauncherAlertViewModel : ReactiveObject
{
    /// <summary>
    /// These initial values apply only before the first UpdateFromManifest call; after it, every
    /// styling field is replaced by UpdateAlertStyling.
    /// </summary>
    private bool _hasAlert = false;
    private bool _isMaintenanceMode = false;
    private string _alertMessage = "This is the alert message.";
    private bool _isDropdownOpen = false;
    private bool _showAlertButton = false;
    private string _alertTitle = "ALERT";
    private ISolidColorBrush _alertTypeColor = new SolidColorBrush(Colors.Orange);
    private IBrush _alertBackgroundColor = new SolidColorBrush(Color.FromArgb(128, 255, 165, 0));
    private ISolidColorBrush _alertBorderColor = new SolidColorBrush(Colors.LightGray);
    private ISolidColorBrush _alertTextColor = new SolidColorBrush(Colors.White);
    private string _alertIcon = "fa-circle-exclamation";

    public bool HasAlert
    {
        get => _hasAlert;
        set => this.RaiseAndSetIfChanged(ref _hasAlert, value);
    }

    public bool IsMaintenanceMode
    {
        get => _isMaintenanceMode;
        set => this.RaiseAndSetIfChanged(ref _isMaintenanceMode, value);
    }

    public string AlertMessage
    {
        get => _alertMessage;
        set => this.RaiseAndSetIfChanged(ref _alertMessage, value);
    }

    public bool IsDropdownOpen
    {
        get => _isDropdownOpen;
        set => this.RaiseAndSetIfChanged(ref _isDropdownOpen, value);
    }

    public bool ShowAlertButton
    {
        get => _showAlertButton;
        set => this.RaiseAndSetIfChanged(ref _showAlertButton, value);
    }

    public string AlertTitle
    {
        get => _alertTitle;
        set => this.RaiseAndSetIfChanged(ref _alertTitle, value);
    }

    public ISolidColorBrush AlertTypeColor
    {
        get => _alertTypeColor;
        set => this.RaiseAndSetIfChanged(ref _alertTypeColor, value);
    }

    public IBrush AlertBackgroundColor
    {
        get => _alertBackgroundColor;
        set => this.RaiseAndSetIfChanged(ref _alertBackgroundColor, value);
    }

    public ISolidColorBrush AlertBorderColor
    {
        get => _alertBorderColor;
        set => this.RaiseAndSetIfChanged(ref _alertBorderColor, value);
    }

    public ISolidColorBrush AlertTextColor
    {
        get => _alertTextColor;
        set => this.RaiseAndSetIfChanged(ref _alertTextColor, value);
    }

    public string AlertIcon
    {
        get => _alertIcon;
        set => this.RaiseAndSetIfChanged(ref _alertIcon, value);
    }

    public ReactiveCommand<Unit, Unit> ToggleDropdownCommand { get; }
    public ReactiveCommand<Unit, Unit> CloseDropdownCommand { get; }

    /// <summary>
    /// Each command wraps the matching public method, so the view and code-behind open or close the
    /// dropdown through the same logic.
    /// </summary>
    public LauncherAlertViewModel()
    {
        ToggleDropdownCommand = ReactiveCommand.Create(ToggleDropdown);
        CloseDropdownCommand = ReactiveCommand.Create(CloseDropdown);
    }

    /// <summary>
    /// Update alert state from maintenance mode and alert message
    /// </summary>
    public void UpdateFromManifest(bool LauncherIsEnabled, bool maintenanceMode, string alertMessage)
    {
        App.LogErrorToFile($"[LauncherAlertVM] UpdateFromManifest - LauncherIsEnabled: {LauncherIsEnabled}, MaintenanceMode: {maintenanceMode}, Message: '{alertMessage}'");
        
        // Example: maintenanceMode true with a blank or whitespace message gets the default
        // maintenance text. maintenanceMode false with a null message gives an empty message, so
        // HasAlert and ShowAlertButton are false and the information styling is chosen. A
        // whitespace-only message outside maintenance is kept and, because only IsNullOrEmpty is
        // checked below, still counts as an alert.
        IsMaintenanceMode = maintenanceMode;
        
        // Set default maintenance message if in maintenance mode and no custom message provided
        if (maintenanceMode && string.IsNullOrWhiteSpace(alertMessage))
        {
            AlertMessage = "The launcher is currently in maintenance. Please try again later.";
        }
        else
        {
            AlertMessage = alertMessage ?? string.Empty;
        }
        
        // HasAlert must be computed after AlertMessage is assigned, because it reads the property
        // rather than the parameter, and the default maintenance text has already been applied
        // there.
        HasAlert = maintenanceMode || !string.IsNullOrEmpty(AlertMessage);
        ShowAlertButton = HasAlert;
        
        App.LogErrorToFile($"[LauncherAlertVM] ShowAlertButton set to: {ShowAlertButton}, AlertMessage: '{AlertMessage}'");
        
        // Update colors based on state
        UpdateAlertStyling();
    }

    /// <summary>
    /// Flips the open state on each call, while CloseDropdown only ever sets it to false, so
    /// repeated closes have no further effect.
    /// </summary>
    public void ToggleDropdown()
    {
        IsDropdownOpen = !IsDropdownOpen;
        App.LogErrorToFile($"[LauncherAlertVM] Dropdown toggled - IsOpen: {IsDropdownOpen}");
    }

    public void CloseDropdown()
    {
        IsDropdownOpen = false;
    }

    /// <summary>
    /// Maintenance takes precedence over a message, so a maintenance state with a custom message
    /// still shows the MAINTENANCE title and wrench icon. Border colors use the #AARRGGBB form: the
    /// same hue as the type color with alpha falling from 0x80 to 0x70 to 0x50. The tint intensity
    /// passed to the gradient falls from 0.65 to 0.55 to 0.35 across the three states.
    /// </summary>
    private void UpdateAlertStyling()
    {
        if (IsMaintenanceMode)
        {
            AlertTitle = "MAINTENANCE";
            AlertTypeColor = new SolidColorBrush(Color.Parse("#EF4444"));
            AlertBackgroundColor = CreateGlassBackgroundWithTint("#EF4444", 0.65); // Red tint
            AlertBorderColor = new SolidColorBrush(Color.Parse("#80EF4444"));
            AlertTextColor = new SolidColorBrush(Color.Parse("#FFFFFF")); // High contrast on red
            AlertIcon = "fa-wrench";
        }
        else if (!string.IsNullOrEmpty(AlertMessage))
        {
            AlertTitle = "ALERT";
            AlertTypeColor = new SolidColorBrush(Color.Parse("#F59E0B"));
            AlertBackgroundColor = CreateGlassBackgroundWithTint("#F59E0B", 0.55); // Amber tint
            AlertBorderColor = new SolidColorBrush(Color.Parse("#70F59E0B"));
            AlertTextColor = new SolidColorBrush(Color.Parse("#FFFFFF")); // High contrast on amber
            AlertIcon = "fa-circle-exclamation";
        }
        else
        {
            AlertTitle = "INFORMATION";
            AlertTypeColor = new SolidColorBrush(Color.Parse("#00A8FF"));
            AlertBackgroundColor = CreateGlassBackgroundWithTint("#00A8FF", 0.35); // Light blue tint
            AlertBorderColor = new SolidColorBrush(Color.Parse("#5000A8FF"));
            AlertTextColor = new SolidColorBrush(Color.Parse("#FFFFFF")); // High contrast on blue
            AlertIcon = "fa-circle-info";
        }
    }

    /// <summary>
    /// Builds a diagonal gradient from the top-left to the bottom-right corner of the target, with
    /// four stops. Each channel is a fixed base plus the tint channel scaled by intensity and a
    /// per-stop factor. Math.Min caps it at 255 and the byte cast then truncates the fraction.
    /// </summary>
    private LinearGradientBrush CreateGlassBackgroundWithTint(string tintColor, double intensity)
    {
        var tint = Color.Parse(tintColor);
        
        var glassBrush = new LinearGradientBrush
        {
            StartPoint = new RelativePoint(0, 0, RelativeUnit.Relative),
            EndPoint = new RelativePoint(1, 1, RelativeUnit.Relative)
        };

        // Create blend of blue base with alert tint
        var baseBlue1 = Color.FromArgb(
            (byte)Math.Min(255, 0x99 + (intensity * 80)),
            (byte)Math.Min(255, 0x2a + (tint.R * intensity * 0.6)),
            (byte)Math.Min(255, 0x2d + (tint.G * intensity * 0.6)),
            (byte)Math.Min(255, 0x35 + (tint.B * intensity * 0.6))
        );

        // Worked example for #EF4444 at 0.65: the first stop has alpha 153 + 52 = 205 and red 42 +
        // 239 × 0.65 × 0.6 = 135.21, truncated to 135. This second stop uses smaller bases and a
        // 0.5 factor, giving alpha 102 + 45.5 = 147 and red 26 + 77.675 = 103.
        var baseBlue2 = Color.FromArgb(
            (byte)Math.Min(255, 0x66 + (intensity * 70)),
            (byte)Math.Min(255, 0x1a + (tint.R * intensity * 0.5)),
            (byte)Math.Min(255, 0x1e + (tint.G * intensity * 0.5)),
            (byte)Math.Min(255, 0x2e + (tint.B * intensity * 0.5))
        );

        // The last stop shares the first stop's alpha formula but has the lowest base channels and
        // a 0.4 tint factor, so the gradient ends darker than it starts.
        var baseBlue3 = Color.FromArgb(
            (byte)Math.Min(255, 0x99 + (intensity * 80)),
            (byte)Math.Min(255, 0x0a + (tint.R * intensity * 0.4)),
            (byte)Math.Min(255, 0x0e + (tint.G * intensity * 0.4)),
            (byte)Math.Min(255, 0x19 + (tint.B * intensity * 0.4))
        );

        // Pure alert color stop at 30%
        var pureAlert = Color.FromArgb(
            (byte)Math.Min(255, 0x50 + (intensity * 60)),
            (byte)Math.Min(255, tint.R * intensity * 0.8),
            (byte)Math.Min(255, tint.G * intensity * 0.8),
            (byte)Math.Min(255, tint.B * intensity * 0.8)
        );

        // The tint-only stop sits at 0.3, between the first and middle stops; for #EF4444 at 0.65
        // it has alpha 80 + 39 = 119 and red 239 × 0.52 = 124.28, truncated to 124.
        glassBrush.GradientStops.Add(new GradientStop { Color = baseBlue1, Offset = 0.0 });
        glassBrush.GradientStops.Add(new GradientStop { Color = pureAlert, Offset = 0.3 });
        glassBrush.GradientStops.Add(new GradientStop { Color = baseBlue2, Offset = 0.5 });
        glassBrush.GradientStops.Add(new GradientStop { Color = baseBlue3, Offset = 1.0 });

        return glassBrush;
    }
}
