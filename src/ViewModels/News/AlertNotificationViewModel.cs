/*
 * Drives a notification banner that shows one alert at a time from a list. SetAlerts keeps only
 * active alerts, sorts them by DisplayOrder and starts at the first one. Each change of position
 * runs UpdateCurrentAlert, which picks the alert and restyles the banner through
 * UpdateAlertTypeInfo, and then UpdateUI, which refreshes the navigation flags and the "n of m"
 * text. The next and previous commands are enabled by the CanGoToNext and CanGoToPrevious flags
 * that UpdateUI maintains. A click on a linked alert passes its URL to OpenUrlInteraction, so the
 * view must register a handler that opens it.
 */
using Avalonia;
using Avalonia.Input;
using Avalonia.Media;
using GameLauncher.Models.News;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace GameLauncher.ViewModels.News;
using App = global::GameLauncher.App;
public class AlertNotificationViewModel : ReactiveObject
{
    #region Private Fields
    /// <summary>
    /// Holds only the active alerts, already sorted, once SetAlerts has run; it is always replaced
    /// with a new list rather than edited in place, so a change notification fires.
    /// </summary>
    private List<Alert> _alerts = new();
    private Alert? _currentAlert;
    /// <summary>
    /// Zero-based position in _alerts; it only points at an alert while the list is non-empty.
    /// </summary>
    private int _currentIndex = 0;
    private string _alertCountText = "";
    private bool _showAlertCount = false;
    private bool _showNavigation = false;
    private bool _canGoToPrevious = false;
    private bool _canGoToNext = false;
    /// <summary>
    /// The icon and brush defaults below apply only until UpdateAlertTypeInfo first styles an
    /// alert.
    /// </summary>
    private string _alertIcon = "fa-info-circle";
    private ISolidColorBrush _alertTypeColor = new SolidColorBrush(Colors.Gray);
    private IBrush _alertBackgroundColor = new SolidColorBrush(Colors.White);
    private ISolidColorBrush _alertBorderColor = new SolidColorBrush(Colors.LightGray);
    private ISolidColorBrush _alertTextColor = new SolidColorBrush(Colors.Black);
    private double _alertBorderThickness = 1.0;
    private double _alertOpacity = 1.0;
    private bool isCriticalAlert = false;
    private bool isVisible = false;
    private bool showDate = false;
    private string _formattedDate = string.Empty;
    private bool showInteractionIcon = false;
    private Cursor _cursorType = new Cursor(StandardCursorType.Arrow);
    /// <summary>
    /// A null tooltip means no tooltip is shown for alerts without a link.
    /// </summary>
    private string? _tooltipText = string.Empty;
    private bool _isExpanded = false;
    private bool showExpandButton = false;
    private string _expandIcon = "fa-chevron-down";
    #endregion

    #region Properties
    /// <summary>
    /// Setting this directly does not move CurrentAlert or recompute the navigation flags;
    /// SetAlerts does both.
    /// </summary>
    public List<Alert> Alerts
    {
        get => _alerts;
        set => this.RaiseAndSetIfChanged(ref _alerts, value);
    }

    public Alert? CurrentAlert
    {
        get => _currentAlert;
        set => this.RaiseAndSetIfChanged(ref _currentAlert, value);
    }

    public int CurrentIndex
    {
        get => _currentIndex;
        set => this.RaiseAndSetIfChanged(ref _currentIndex, value);
    }

    public string AlertCountText
    {
        get => _alertCountText;
        set => this.RaiseAndSetIfChanged(ref _alertCountText, value);
    }

    public bool ShowAlertCount
    {
        get => _showAlertCount;
        set => this.RaiseAndSetIfChanged(ref _showAlertCount, value);
    }

    public bool ShowNavigation
    {
        get => _showNavigation;
        set => this.RaiseAndSetIfChanged(ref _showNavigation, value);
    }

    /// <summary>
    /// Besides driving the button state, this flag is rechecked inside NavigateToPrevious, so
    /// direct calls cannot move before index 0.
    /// </summary>
    public bool CanGoToPrevious
    {
        get => _canGoToPrevious;
        set => this.RaiseAndSetIfChanged(ref _canGoToPrevious, value);
    }

    public bool CanGoToNext
    {
        get => _canGoToNext;
        set => this.RaiseAndSetIfChanged(ref _canGoToNext, value);
    }

    // Alert type-specific properties
    public string AlertIcon
    {
        get => _alertIcon;
        set => this.RaiseAndSetIfChanged(ref _alertIcon, value);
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

    public double AlertBorderThickness
    {
        get => _alertBorderThickness;
        set => this.RaiseAndSetIfChanged(ref _alertBorderThickness, value);
    }

    public double AlertOpacity
    {
        get => _alertOpacity;
        set => this.RaiseAndSetIfChanged(ref _alertOpacity, value);
    }

    public bool IsCriticalAlert { get => isCriticalAlert; set => this.RaiseAndSetIfChanged(ref isCriticalAlert, value); }
    public bool IsVisible { get => isVisible; set => this.RaiseAndSetIfChanged(ref isVisible, value); }
    public bool ShowDate { get => showDate; set => this.RaiseAndSetIfChanged(ref showDate, value); }
    public string FormattedDate
    {
        get => _formattedDate;
        set => this.RaiseAndSetIfChanged(ref _formattedDate, value);
    }

    public bool ShowInteractionIcon { get => showInteractionIcon; set => this.RaiseAndSetIfChanged(ref showInteractionIcon, value); }
    public Cursor CursorType
    {
        get => _cursorType;
        set => this.RaiseAndSetIfChanged(ref _cursorType, value);
    }

    public string? TooltipText
    {
        get => _tooltipText;
        set => this.RaiseAndSetIfChanged(ref _tooltipText, value);
    }

    // Expand/collapse properties
    public bool IsExpanded
    {
        get => _isExpanded;
        set => this.RaiseAndSetIfChanged(ref _isExpanded, value);
    }

    public bool ShowExpandButton { get => showExpandButton; set => this.RaiseAndSetIfChanged(ref showExpandButton, value); }
    public string ExpandIcon
    {
        get => _expandIcon;
        set => this.RaiseAndSetIfChanged(ref _expandIcon, value);
    }

    // Reactive Commands
    public ReactiveCommand<Unit, Unit> NavigateToNextCommand { get; }
    public ReactiveCommand<Unit, Unit> NavigateToPreviousCommand { get; }
    public ReactiveCommand<Unit, Unit> AlertClickedCommand { get; }
    public ReactiveCommand<Unit, Unit> ToggleExpandCommand { get; }

    /// <summary>
    /// ReactiveUI throws if Handle is called and no handler is registered, so the view has to
    /// register one before an interactable alert can be clicked.
    /// </summary>
    public Interaction<string, bool> OpenUrlInteraction { get; } = new();
    #endregion

    public AlertNotificationViewModel()
    {
        // Setup reactive commands
        var canNavigateNext = this.WhenAnyValue(x => x.CanGoToNext);
        // The commands observe these flags, so they disable themselves as soon as UpdateUI reaches
        // either end of the list.
        var canNavigatePrevious = this.WhenAnyValue(x => x.CanGoToPrevious);

        NavigateToNextCommand = ReactiveCommand.Create(() => NavigateToNext(), canNavigateNext);
        NavigateToPreviousCommand = ReactiveCommand.Create(() => NavigateToPrevious(), canNavigatePrevious);
        // Runs the async click handler; the command stays busy until the interaction handler
        // finishes.
        AlertClickedCommand = ReactiveCommand.CreateFromTask(() => HandleAlertClickedAsync());
        ToggleExpandCommand = ReactiveCommand.Create(() => ToggleExpand());
    }

    /// <summary>
    /// Replaces the whole alert set. For example, alerts with DisplayOrder 3 (active), 1 (inactive)
    /// and 2 (active) become the list [2, 3], and the banner shows the one with order 2.
    /// </summary>
    public void SetAlerts(List<Alert> newAlerts)
    {
        App.LogErrorToFile($"[AlertVM.SetAlerts] Called with {newAlerts?.Count ?? 0} alerts");
        // A null or empty input hides the banner instead of throwing.
        if (newAlerts == null || !newAlerts.Any())
        {
            App.LogErrorToFile($"[AlertVM.SetAlerts] newAlerts is null or empty - clearing");
            ClearAlerts();
            return;
        }

        // Filter and sort alerts
        Alerts = newAlerts
            .Where(a => a.IsActive)
            .OrderBy(a => a.DisplayOrder)
            .ToList();
        App.LogErrorToFile($"[AlertVM.SetAlerts] After filtering, {Alerts.Count} active alerts");

        if (Alerts.Any())
        {
            // Every new set starts at the first alert and collapsed, even if the previous alert is
            // still in the list.
            CurrentIndex = 0;
            IsExpanded = false;
            ExpandIcon = "fa-chevron-down";
            // UpdateCurrentAlert must run before UpdateUI so the chosen alert and the flags refer
            // to the same index; IsVisible is set last so the view appears with all properties
            // already filled.
            UpdateCurrentAlert();
            UpdateUI();
            IsVisible = true;
            App.LogErrorToFile($"[AlertVM.SetAlerts] IsVisible set to TRUE - CurrentAlert: {CurrentAlert?.Message}");
        }
        else
        {
            App.LogErrorToFile($"[AlertVM.SetAlerts] No active alerts after filtering - clearing");
            ClearAlerts();
        }
    }

    /// <summary>
    /// Inactive alerts are ignored here. An accepted alert goes through SetAlerts, so the list is
    /// re-sorted and the view jumps back to the first alert.
    /// </summary>
    public void AddAlert(Alert alert)
    {
        if (alert != null && alert.IsActive)
        {
            var updatedAlerts = Alerts.ToList();
            updatedAlerts.Add(alert);
            SetAlerts(updatedAlerts);
        }
    }

    /// <summary>
    /// Only the list, position, count and visibility are reset; the style properties keep their
    /// last values and are hidden by IsVisible being false.
    /// </summary>
    public void ClearAlerts()
    {
        Alerts = new List<Alert>();
        CurrentAlert = null;
        CurrentIndex = 0;
        ShowAlertCount = false;
        ShowNavigation = false;
        AlertCountText = "";
        IsVisible = false;
    }

    /// <summary>
    /// With 3 alerts at index 1, this moves to index 2, and UpdateUI then sets CanGoToNext to
    /// false, which disables the command.
    /// </summary>
    public void NavigateToNext()
    {
        if (CanGoToNext)
        {
            CurrentIndex++;
            UpdateCurrentAlert();
            UpdateUI();
        }
    }

    public void NavigateToPrevious()
    {
        if (CanGoToPrevious)
        {
            CurrentIndex--;
            UpdateCurrentAlert();
            UpdateUI();
        }
    }

    /// <summary>
    /// Only the expansion state and the chevron change; the message itself is not touched here.
    /// </summary>
    private void ToggleExpand()
    {
        IsExpanded = !IsExpanded;
        ExpandIcon = IsExpanded ? "fa-chevron-up" : "fa-chevron-down";
    }

    /// <summary>
    /// Uses the same three conditions as ShowInteractionIcon, so only alerts that show the link
    /// icon respond to a click.
    /// </summary>
    private async Task HandleAlertClickedAsync()
    {
        if (CurrentAlert != null &&
            CurrentAlert.IsInteractable &&
            !string.IsNullOrEmpty(CurrentAlert.InteractionURL))
        {
            // The handler's boolean result is not used.
            await OpenUrlInteraction.Handle(CurrentAlert.InteractionURL);
        }
    }

    /// <summary>
    /// The bounds check makes an out-of-range index yield no current alert instead of throwing.
    /// </summary>
    private void UpdateCurrentAlert()
    {
        if (Alerts.Any() && CurrentIndex >= 0 && CurrentIndex < Alerts.Count)
        {
            CurrentAlert = Alerts[CurrentIndex];
            UpdateAlertTypeInfo();

            // Determine if we should show expand button based on text length
            ShowAlertCount = Alerts.Count > 1;
            // Only messages longer than 80 characters get an expand button: 81 characters shows it
            // and 80 does not. Expansion is reset on every alert change.
            ShowExpandButton = !string.IsNullOrEmpty(CurrentAlert.Message) && CurrentAlert.Message.Length > 80;
            IsExpanded = false;
            ExpandIcon = "fa-chevron-down";
        }
        else
        {
            CurrentAlert = null;
            ShowExpandButton = false;
        }
    }

    /// <summary>
    /// With 3 alerts at index 0, this gives "1 of 3", CanGoToPrevious false and CanGoToNext true;
    /// with one alert, both the navigation and the count are hidden.
    /// </summary>
    private void UpdateUI()
    {
        if (!Alerts.Any())
        {
            ShowAlertCount = false;
            ShowNavigation = false;
            return;
        }

        // Show navigation only if multiple alerts
        ShowNavigation = Alerts.Count > 1;

        // Update navigation button states
        CanGoToPrevious = CurrentIndex > 0;
        CanGoToNext = CurrentIndex < Alerts.Count - 1;

        // Update alert count text
        if (Alerts.Count > 1)
        {
            AlertCountText = $"{CurrentIndex + 1} of {Alerts.Count}";
            ShowAlertCount = true;
        }
        else
        {
            ShowAlertCount = false;
        }
    }

    /// <summary>
    /// Derives every per-alert display property from CurrentAlert, so switching alerts never leaves
    /// styling from the previous one behind.
    /// </summary>
    private void UpdateAlertTypeInfo()
    {
        if (CurrentAlert == null) return;

        // Update date properties
        ShowDate = CurrentAlert.ShowDate && CurrentAlert.Date.HasValue;
        if (ShowDate && CurrentAlert.Date.HasValue)
        {
            // The stored date is converted to local time before formatting; the month abbreviation
            // follows the current culture and the day is zero-padded.
            FormattedDate = CurrentAlert.Date.Value.ToLocalTime().ToString("MMM dd, yyyy");
        }
        else
        {
            FormattedDate = string.Empty;
        }

        // Update interactable properties
        ShowInteractionIcon = CurrentAlert.IsInteractable &&
                             !string.IsNullOrEmpty(CurrentAlert.InteractionURL);
        // A hand cursor and a tooltip mark the banner as clickable only when a link exists.
        CursorType = ShowInteractionIcon ? new Cursor(StandardCursorType.Hand) : new Cursor(StandardCursorType.Arrow);
        TooltipText = ShowInteractionIcon ? "Open external link" : null;

        // Each branch sets all seven style properties. Tint intensity rises with severity: 0.2 for
        // the default, 0.35 for announcements, 0.55 for alerts and 0.65 for critical alerts.
        switch (CurrentAlert.AlertType)
        {
            case AlertType.ANNOUNCEMENT:
                AlertIcon = "fa-bullhorn";
                AlertTypeColor = new SolidColorBrush(Color.Parse("#00A8FF"));
                // Create glass effect with blue tint
                AlertBackgroundColor = CreateGlassBackgroundWithTint("#00A8FF", 0.35);
                // An eight-digit hex value puts alpha first, so the border is a translucent form
                // of the type color.
                AlertBorderColor = new SolidColorBrush(Color.Parse("#5000A8FF"));
                AlertTextColor = new SolidColorBrush(Color.Parse("#FFFFFF"));
                AlertBorderThickness = 1;
                AlertOpacity = 1.0;
                IsCriticalAlert = false;
                break;

            case AlertType.ALERT:
                AlertIcon = "fa-circle-exclamation";
                AlertTypeColor = new SolidColorBrush(Color.Parse("#F59E0B"));
                // Create glass effect with amber tint
                AlertBackgroundColor = CreateGlassBackgroundWithTint("#F59E0B", 0.55);
                AlertBorderColor = new SolidColorBrush(Color.Parse("#70F59E0B"));
                AlertTextColor = new SolidColorBrush(Color.Parse("#FFFFFF"));
                AlertBorderThickness = 1;
                AlertOpacity = 1.0;
                IsCriticalAlert = false;
                break;

            case AlertType.CRITICAL:
                AlertIcon = "fa-triangle-exclamation";
                AlertTypeColor = new SolidColorBrush(Color.Parse("#EF4444"));
                // Create glass effect with red tint - more visible for critical alerts
                AlertBackgroundColor = CreateGlassBackgroundWithTint("#EF4444", 0.65);
                AlertBorderColor = new SolidColorBrush(Color.Parse("#80EF4444"));
                AlertTextColor = new SolidColorBrush(Color.Parse("#FFFFFF"));
                // Critical alerts alone get the thicker border and the IsCriticalAlert flag.
                AlertBorderThickness = 2;
                AlertOpacity = 1.0;
                IsCriticalAlert = true;
                break;

            default:
                AlertIcon = "fa-info-circle";
                AlertTypeColor = new SolidColorBrush(Color.Parse("#6B7280"));
                // Create glass effect with neutral tint
                AlertBackgroundColor = CreateGlassBackgroundWithTint("#6B7280", 0.2);
                AlertBorderColor = new SolidColorBrush(Color.Parse("#406B7280"));
                AlertTextColor = new SolidColorBrush(Color.Parse("#F3F4F6"));
                AlertBorderThickness = 1;
                AlertOpacity = 1.0;
                IsCriticalAlert = false;
                break;
        }
    }

    /// <summary>
    /// Builds a diagonal gradient from the top-left to the bottom-right corner. Each stop adds a
    /// share of the tint, scaled by intensity, to a fixed dark base. Math.Min caps each value at
    /// 255 before the byte cast, so a large intensity saturates instead of wrapping.
    /// </summary>
    private LinearGradientBrush CreateGlassBackgroundWithTint(string tintColor, double intensity)
    {
        var baseColor = Color.Parse(tintColor);

        var glassGradient = new LinearGradientBrush
        {
            StartPoint = new RelativePoint(0, 0, RelativeUnit.Relative),
            EndPoint = new RelativePoint(1, 1, RelativeUnit.Relative)
        };

        // For critical alerts (#EF4444, intensity 0.65): alpha is 153 + 52 = 205, and red is 42 +
        // 239 × 0.39 = 135.21, truncated to 135 by the cast; green and blue give 71 and 79.
        var topLeftColor = Color.FromArgb(
            (byte)Math.Min(255, 153 + intensity * 80),
            (byte)Math.Min(255, 42 + baseColor.R * intensity * 0.6),
            (byte)Math.Min(255, 45 + baseColor.G * intensity * 0.6),
            (byte)Math.Min(255, 53 + baseColor.B * intensity * 0.6)
        );

        var middleColor = Color.FromArgb(
            (byte)Math.Min(255, 102 + intensity * 70),
            (byte)Math.Min(255, 26 + baseColor.R * intensity * 0.5),
            (byte)Math.Min(255, 30 + baseColor.G * intensity * 0.5),
            (byte)Math.Min(255, 46 + baseColor.B * intensity * 0.5)
        );

        var bottomRightColor = Color.FromArgb(
            (byte)Math.Min(255, 153 + intensity * 80),
            (byte)Math.Min(255, 10 + baseColor.R * intensity * 0.4),
            (byte)Math.Min(255, 14 + baseColor.G * intensity * 0.4),
            (byte)Math.Min(255, 25 + baseColor.B * intensity * 0.4)
        );

        // Has no fixed base, so it is a pure scaled tint; with an intensity up to 1 its alpha
        // stays between 80 and 140.
        var highlightColor = Color.FromArgb(
            (byte)Math.Min(255, 80 + intensity * 60),       // Subtle highlight
            (byte)Math.Min(255, baseColor.R * intensity * 0.8),
            (byte)Math.Min(255, baseColor.G * intensity * 0.8),
            (byte)Math.Min(255, baseColor.B * intensity * 0.8)
        );

        // The highlight at offset 0.3 sits between the top-left and middle stops, giving a
        // brighter band one third of the way across the diagonal.
        glassGradient.GradientStops.Add(new GradientStop { Color = topLeftColor, Offset = 0.0 });
        glassGradient.GradientStops.Add(new GradientStop { Color = highlightColor, Offset = 0.3 });
        glassGradient.GradientStops.Add(new GradientStop { Color = middleColor, Offset = 0.5 });
        glassGradient.GradientStops.Add(new GradientStop { Color = bottomRightColor, Offset = 1.0 });

        return glassGradient;
    }
}
