/*
 * Turns one popup manifest item into bindable state for a dialog view. The constructor copies the
 * item's content into change-notifying properties and parses its hex colors into brushes. It then
 * builds derived properties that map the manifest's alignment, layout and width values onto
 * Avalonia alignment enums and pixel sizes. Images load in the background and are posted to the UI
 * thread as they arrive, and an optional one-second timer refreshes a days/hours/minutes/seconds
 * countdown. The button, image and close commands each record the popup as shown or dismissed,
 * save that through the scheduling service, and always finish by asking the view through
 * CloseInteraction to close the dialog.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using GameLauncher.Models;
using GameLauncher.Models.LauncherPopup;
using GameLauncher.Services.Analytics;
using GameLauncher.Services.LauncherPopup;
using Microsoft.Extensions.Logging;
using ReactiveUI;

namespace GameLauncher.ViewModels.Dialogs.LauncherPopupDialog;

/// <summary>
/// ViewModel for a server-driven launcher popup/announcement.
/// </summary>
public sealed class LauncherPopupDialogViewModel : ReactiveObject
{
    /// <summary>
    /// The manifest item is kept so the commands can read its Id, frequency mode and button action
    /// at click time, after the constructor has copied its content into properties.
    /// </summary>
    private readonly LauncherPopupManifestItem _popup;
    private readonly ILauncherPopupSchedulingService _schedulingService;
    /// <summary>
    /// Optional; when null, navigation button actions still record and close the popup but navigate
    /// nowhere.
    /// </summary>
    private readonly ILauncherNavigationService? _navigationService;
    private readonly ILogger<LauncherPopupDialogViewModel> _logger;

    /// <summary>
    /// Both command handlers await Handle on this in a finally block, so the view must register a
    /// handler; ReactiveUI's Handle fails when no handler is registered.
    /// </summary>
    public ReactiveUI.Interaction<Unit, Unit> CloseInteraction { get; } = new();

    // Default colors for popup text elements
    private const string DefaultTitleColor = "#FFFFFFFF";
    /// <summary>
    /// These fallbacks go straight to SolidColorBrush.Parse without the byte reordering applied to
    /// manifest colors, so their eight digits are read in Avalonia's #AARRGGBB order.
    /// </summary>
    private const string DefaultDetailColor = "#E0FFFFFF";
    private const string DefaultButtonBgColor = "#20FFFFFF";
    private const string DefaultButtonTextColor = "#FFFFFFFF";
    private const string DefaultBorderColor = "#30FFFFFF";
    private const string DefaultOverlayColor = "#B0000000";

    /// <summary>
    /// Backing fields for the plain properties; each setter raises change notification only when
    /// the new value differs.
    /// </summary>
    private PopupType _type;
    private string _title = string.Empty;
    private string _detail = string.Empty;
    private string _buttonText = string.Empty;
    private IImage? _backgroundImage;
    private IImage? _logoImage;
    private IImage? _simpleImage;
    private bool _showLogo;
    private bool _showTitle;
    private bool _showDetail;
    private bool _showButton;
    private bool _showCloseButton = true;
    private bool _simpleImageClickable;
    private PopupLayout _layout;
    private PopupVerticalPosition _contentVerticalPosition;
    private PopupAlignment _contentHorizontalPosition;
    private bool _buttonFullWidth;
    private PopupAlignment _logoAlignment;
    private PopupAlignment _titleAlignment;
    private PopupAlignment _detailAlignment;
    private PopupAlignment _buttonAlignment;
    private IBrush _titleBrush = Brushes.White;
    private IBrush _detailBrush = Brushes.White;
    private IBrush _buttonBgBrush = Brushes.White;
    private IBrush _buttonTextBrush = Brushes.White;
    private IBrush _borderBrush = Brushes.Transparent;
    private IBrush _backgroundOverlayBrush = Brushes.Black;
    /// <summary>
    /// Percentage of a 1600-pixel reference width, clamped only when pixels are computed.
    /// </summary>
    private int _widthPercent = 60;
    /// <summary>
    /// Helpers created once in the constructor by ToProperty; each re-evaluates when its source
    /// properties change and raises change notification for its read-only property.
    /// </summary>
    private readonly ObservableAsPropertyHelper<bool> _isImageMode;
    private readonly ObservableAsPropertyHelper<bool> _isCustomMode;
    private readonly ObservableAsPropertyHelper<bool> _isClassicLayout;
    private readonly ObservableAsPropertyHelper<bool> _isFullBackgroundLayout;
    private readonly ObservableAsPropertyHelper<double> _backgroundImageOpacity;
    private readonly ObservableAsPropertyHelper<VerticalAlignment> _contentVerticalAlignment;
    private readonly ObservableAsPropertyHelper<HorizontalAlignment> _contentHorizontalAlignment;
    private readonly ObservableAsPropertyHelper<HorizontalAlignment> _logoHorizontalAlignment;
    private readonly ObservableAsPropertyHelper<TextAlignment> _titleTextAlignment;
    private readonly ObservableAsPropertyHelper<TextAlignment> _detailTextAlignment;
    private readonly ObservableAsPropertyHelper<HorizontalAlignment> _titleHorizontalAlignment;
    private readonly ObservableAsPropertyHelper<HorizontalAlignment> _buttonHorizontalAlignment;

    private string _header = string.Empty;
    private string _subtitle = string.Empty;
    private string _dateText = string.Empty;
    private bool _showHeader;
    private bool _showSubtitle;
    private bool _showDate;
    /// <summary>
    /// Countdown fields stay at their "00" defaults unless the constructor finds UseCountdown set
    /// and a target present.
    /// </summary>
    private bool _showCountdown;
    private string _countdownDays = "00";
    private string _countdownHours = "00";
    private string _countdownMinutes = "00";
    private string _countdownSeconds = "00";
    private PopupAlignment _headerAlignment = PopupAlignment.CENTER;
    private PopupAlignment _subtitleAlignment = PopupAlignment.CENTER;
    private PopupAlignment _dateAlignment = PopupAlignment.CENTER;
    private PopupAlignment _countdownAlignment = PopupAlignment.CENTER;
    private IBrush _headerBrush = Brushes.White;
    private IBrush _subtitleBrush = Brushes.White;
    private IBrush _dateBrush = Brushes.White;
    private IBrush _countdownBrush = Brushes.White;
    /// <summary>
    /// Set only when the countdown is shown; UpdateCountdownDisplay measures remaining time against
    /// it in UTC.
    /// </summary>
    private DateTimeOffset? _countdownTarget;
    /// <summary>
    /// Non-null only while a countdown is running; StopCountdownTimer sets it back to null.
    /// </summary>
    private DispatcherTimer? _countdownTimer;
    private readonly ObservableAsPropertyHelper<HorizontalAlignment> _headerHorizontalAlignment;
    private readonly ObservableAsPropertyHelper<TextAlignment> _headerTextAlignment;
    private readonly ObservableAsPropertyHelper<HorizontalAlignment> _subtitleHorizontalAlignment;
    private readonly ObservableAsPropertyHelper<TextAlignment> _subtitleTextAlignment;
    private readonly ObservableAsPropertyHelper<HorizontalAlignment> _dateHorizontalAlignment;
    private readonly ObservableAsPropertyHelper<TextAlignment> _dateTextAlignment;
    private readonly ObservableAsPropertyHelper<HorizontalAlignment> _countdownHorizontalAlignment;
    /// <summary>
    /// Pixel sizes derived from WidthPercent; the two heights follow the width at fixed aspect
    /// ratios.
    /// </summary>
    private readonly ObservableAsPropertyHelper<double> _popupWidthPixels;
    private readonly ObservableAsPropertyHelper<double> _popup169HeightPixels;
    private readonly ObservableAsPropertyHelper<double> _popupClassicHeightPixels;

    /// <summary>The popup type (SIMPLE, IMAGE, or CUSTOM).</summary>
    public PopupType Type
    {
        get => _type;
        set => this.RaiseAndSetIfChanged(ref _type, value);
    }

    public IImage? BackgroundImage
    {
        get => _backgroundImage;
        set => this.RaiseAndSetIfChanged(ref _backgroundImage, value);
    }

    public IImage? LogoImage
    {
        get => _logoImage;
        set => this.RaiseAndSetIfChanged(ref _logoImage, value);
    }

    public IImage? SimpleImage
    {
        get => _simpleImage;
        set => this.RaiseAndSetIfChanged(ref _simpleImage, value);
    }

    public string Title
    {
        get => _title;
        set => this.RaiseAndSetIfChanged(ref _title, value);
    }

    public string Detail
    {
        get => _detail;
        set => this.RaiseAndSetIfChanged(ref _detail, value);
    }

    public string ButtonText
    {
        get => _buttonText;
        set => this.RaiseAndSetIfChanged(ref _buttonText, value);
    }

    public IBrush TitleBrush
    {
        get => _titleBrush;
        set => this.RaiseAndSetIfChanged(ref _titleBrush, value);
    }

    public IBrush DetailBrush
    {
        get => _detailBrush;
        set => this.RaiseAndSetIfChanged(ref _detailBrush, value);
    }

    public IBrush ButtonBgBrush
    {
        get => _buttonBgBrush;
        set => this.RaiseAndSetIfChanged(ref _buttonBgBrush, value);
    }

    public IBrush ButtonTextBrush
    {
        get => _buttonTextBrush;
        set => this.RaiseAndSetIfChanged(ref _buttonTextBrush, value);
    }

    public IBrush BorderBrush
    {
        get => _borderBrush;
        set => this.RaiseAndSetIfChanged(ref _borderBrush, value);
    }

    public IBrush BackgroundOverlayBrush
    {
        get => _backgroundOverlayBrush;
        set => this.RaiseAndSetIfChanged(ref _backgroundOverlayBrush, value);
    }

    public bool ShowLogo
    {
        get => _showLogo;
        set => this.RaiseAndSetIfChanged(ref _showLogo, value);
    }

    public bool ShowTitle
    {
        get => _showTitle;
        set => this.RaiseAndSetIfChanged(ref _showTitle, value);
    }

    public bool ShowDetail
    {
        get => _showDetail;
        set => this.RaiseAndSetIfChanged(ref _showDetail, value);
    }

    public bool ShowButton
    {
        get => _showButton;
        set => this.RaiseAndSetIfChanged(ref _showButton, value);
    }

    public bool ShowCloseButton
    {
        get => _showCloseButton;
        set => this.RaiseAndSetIfChanged(ref _showCloseButton, value);
    }

    public bool SimpleImageClickable
    {
        get => _simpleImageClickable;
        set => this.RaiseAndSetIfChanged(ref _simpleImageClickable, value);
    }

    public PopupLayout Layout
    {
        get => _layout;
        set => this.RaiseAndSetIfChanged(ref _layout, value);
    }

    public PopupVerticalPosition ContentVerticalPosition
    {
        get => _contentVerticalPosition;
        set => this.RaiseAndSetIfChanged(ref _contentVerticalPosition, value);
    }

    public PopupAlignment ContentHorizontalPosition
    {
        get => _contentHorizontalPosition;
        set => this.RaiseAndSetIfChanged(ref _contentHorizontalPosition, value);
    }

    public bool ButtonFullWidth
    {
        get => _buttonFullWidth;
        set => this.RaiseAndSetIfChanged(ref _buttonFullWidth, value);
    }

    public PopupAlignment LogoAlignment
    {
        get => _logoAlignment;
        set => this.RaiseAndSetIfChanged(ref _logoAlignment, value);
    }

    public PopupAlignment TitleAlignment
    {
        get => _titleAlignment;
        set => this.RaiseAndSetIfChanged(ref _titleAlignment, value);
    }

    public PopupAlignment DetailAlignment
    {
        get => _detailAlignment;
        set => this.RaiseAndSetIfChanged(ref _detailAlignment, value);
    }

    public PopupAlignment ButtonAlignment
    {
        get => _buttonAlignment;
        set => this.RaiseAndSetIfChanged(ref _buttonAlignment, value);
    }

    public int WidthPercent
    {
        get => _widthPercent;
        set => this.RaiseAndSetIfChanged(ref _widthPercent, value);
    }

    public string Header
    {
        get => _header;
        set => this.RaiseAndSetIfChanged(ref _header, value);
    }

    public bool ShowHeader
    {
        get => _showHeader;
        set => this.RaiseAndSetIfChanged(ref _showHeader, value);
    }

    public string Subtitle
    {
        get => _subtitle;
        set => this.RaiseAndSetIfChanged(ref _subtitle, value);
    }

    public bool ShowSubtitle
    {
        get => _showSubtitle;
        set => this.RaiseAndSetIfChanged(ref _showSubtitle, value);
    }

    public string DateText
    {
        get => _dateText;
        set => this.RaiseAndSetIfChanged(ref _dateText, value);
    }

    public bool ShowDate
    {
        get => _showDate;
        set => this.RaiseAndSetIfChanged(ref _showDate, value);
    }

    public bool ShowCountdown
    {
        get => _showCountdown;
        set => this.RaiseAndSetIfChanged(ref _showCountdown, value);
    }

    public string CountdownDays
    {
        get => _countdownDays;
        set => this.RaiseAndSetIfChanged(ref _countdownDays, value);
    }

    public string CountdownHours
    {
        get => _countdownHours;
        set => this.RaiseAndSetIfChanged(ref _countdownHours, value);
    }

    public string CountdownMinutes
    {
        get => _countdownMinutes;
        set => this.RaiseAndSetIfChanged(ref _countdownMinutes, value);
    }

    public string CountdownSeconds
    {
        get => _countdownSeconds;
        set => this.RaiseAndSetIfChanged(ref _countdownSeconds, value);
    }

    public PopupAlignment HeaderAlignment
    {
        get => _headerAlignment;
        set => this.RaiseAndSetIfChanged(ref _headerAlignment, value);
    }

    public IBrush HeaderBrush
    {
        get => _headerBrush;
        set => this.RaiseAndSetIfChanged(ref _headerBrush, value);
    }

    public PopupAlignment SubtitleAlignment
    {
        get => _subtitleAlignment;
        set => this.RaiseAndSetIfChanged(ref _subtitleAlignment, value);
    }

    public IBrush SubtitleBrush
    {
        get => _subtitleBrush;
        set => this.RaiseAndSetIfChanged(ref _subtitleBrush, value);
    }

    public PopupAlignment DateAlignment
    {
        get => _dateAlignment;
        set => this.RaiseAndSetIfChanged(ref _dateAlignment, value);
    }

    public IBrush DateBrush
    {
        get => _dateBrush;
        set => this.RaiseAndSetIfChanged(ref _dateBrush, value);
    }

    public PopupAlignment CountdownAlignment
    {
        get => _countdownAlignment;
        set => this.RaiseAndSetIfChanged(ref _countdownAlignment, value);
    }

    public IBrush CountdownBrush
    {
        get => _countdownBrush;
        set => this.RaiseAndSetIfChanged(ref _countdownBrush, value);
    }

    /// <summary>Whether this popup uses image-only rendering.</summary>
    public bool IsImageMode => _isImageMode.Value;

    /// <summary>
    /// True only when Type is CUSTOM.
    /// </summary>
    public bool IsCustomMode => _isCustomMode.Value;

    /// <summary>True when the popup is CUSTOM mode with CLASSIC layout.</summary>
    public bool IsClassicLayout => _isClassicLayout.Value;

    /// <summary>True when the popup is CUSTOM mode with FULL_BACKGROUND layout.</summary>
    public bool IsFullBackgroundLayout => _isFullBackgroundLayout.Value;

    /// <summary>Background image opacity: 1.0 when a BackgroundImage exists, 0.0 otherwise.</summary>
    public double BackgroundImageOpacity => _backgroundImageOpacity.Value;

    /// <summary>
    /// Read-only projections of the manifest alignment properties, kept in step by the helpers
    /// built in the constructor.
    /// </summary>
    public VerticalAlignment ContentVerticalAlignment => _contentVerticalAlignment.Value;
    public HorizontalAlignment ContentHorizontalAlignment => _contentHorizontalAlignment.Value;
    public HorizontalAlignment LogoHorizontalAlignment => _logoHorizontalAlignment.Value;
    public TextAlignment TitleTextAlignment => _titleTextAlignment.Value;
    public TextAlignment DetailTextAlignment => _detailTextAlignment.Value;
    public HorizontalAlignment TitleHorizontalAlignment => _titleHorizontalAlignment.Value;
    public HorizontalAlignment ButtonHorizontalAlignment => _buttonHorizontalAlignment.Value;
    public HorizontalAlignment HeaderHorizontalAlignment => _headerHorizontalAlignment.Value;
    public TextAlignment HeaderTextAlignment => _headerTextAlignment.Value;
    public HorizontalAlignment SubtitleHorizontalAlignment => _subtitleHorizontalAlignment.Value;
    public TextAlignment SubtitleTextAlignment => _subtitleTextAlignment.Value;
    public HorizontalAlignment DateHorizontalAlignment => _dateHorizontalAlignment.Value;
    public TextAlignment DateTextAlignment => _dateTextAlignment.Value;
    public HorizontalAlignment CountdownHorizontalAlignment => _countdownHorizontalAlignment.Value;
    /// <summary>
    /// WidthPercent clamped to 30–90 and scaled against 1600 pixels, so 60 gives 960 and 95 gives
    /// 1440.
    /// </summary>
    public double PopupWidthPixels => _popupWidthPixels.Value;
    /// <summary>
    /// Width times 9/16, so a 960-pixel width gives 540.
    /// </summary>
    public double Popup169HeightPixels => _popup169HeightPixels.Value;
    /// <summary>
    /// Width times 605/920, so a 960-pixel width gives about 631.3.
    /// </summary>
    public double PopupClassicHeightPixels => _popupClassicHeightPixels.Value;

    /// <summary>Executes the popup's configured button action.</summary>
    public ReactiveCommand<Unit, Unit> ButtonClickCommand { get; }

    /// <summary>Closes the popup without executing any action.</summary>
    public ReactiveCommand<Unit, Unit> CloseCommand { get; }

    /// <summary>Command for image-only popup click action.</summary>
    public ReactiveCommand<Unit, Unit> ImageClickCommand { get; }

    /// <summary>
    /// Popup and scheduling service are required and throw ArgumentNullException when null. All
    /// plain properties are assigned before the derived helpers are built, so each helper's first
    /// value reflects the manifest content.
    /// </summary>
    public LauncherPopupDialogViewModel(
        LauncherPopupManifestItem popup,
        ILauncherPopupSchedulingService schedulingService,
        ILogger<LauncherPopupDialogViewModel> logger,
        ILauncherNavigationService? navigationService = null)
    {
        _popup = popup ?? throw new ArgumentNullException(nameof(popup));
        _schedulingService = schedulingService ?? throw new ArgumentNullException(nameof(schedulingService));
        _logger = logger;
        _navigationService = navigationService;

        // Apply content from manifest
        Type = popup.PopupType;
        // A missing Content block is replaced by a freshly constructed content object, so the rest
        // of the constructor reads that object's defaults instead of null-checking each field.
        var content = popup.Content ?? new LauncherPopupContent();

        Title = content.Title ?? string.Empty;
        Detail = content.Detail ?? string.Empty;
        ButtonText = content.ButtonText ?? string.Empty;
        ShowLogo = content.ShowLogo;
        ShowTitle = content.ShowTitle;
        ShowDetail = content.ShowDetail;
        ShowButton = content.ShowButton;
        ShowCloseButton = content.ShowCloseButton;
        SimpleImageClickable = content.SimpleImageClickable;
        Layout = content.Layout;
        ContentVerticalPosition = content.ContentVerticalPosition;
        ContentHorizontalPosition = content.ContentHorizontalPosition;
        ButtonFullWidth = content.ButtonFullWidth;
        LogoAlignment = content.LogoAlignment;
        TitleAlignment = content.TitleAlignment;
        DetailAlignment = content.DetailAlignment;
        ButtonAlignment = content.ButtonAlignment;
        // Zero or negative manifest widths fall back to 60; positive values are kept as given here
        // and clamped later in the pixel calculation.
        WidthPercent = content.WidthPercent > 0 ? content.WidthPercent : 60;

        // Parse colors from hex strings (#RRGGBBAA or #RRGGBB)
        TitleBrush = ParseBrush(content.TitleColor, DefaultTitleColor);
        // Each color falls back to its own default when the manifest value is blank or fails to
        // parse.
        DetailBrush = ParseBrush(content.DetailColor, DefaultDetailColor);
        ButtonBgBrush = ParseBrush(content.ButtonBgColor, DefaultButtonBgColor);
        ButtonTextBrush = ParseBrush(content.ButtonTextColor, DefaultButtonTextColor);
        BorderBrush = ParseBrush(content.BorderColor, DefaultBorderColor);
        BackgroundOverlayBrush = ParseBrush(content.BackgroundOverlayColor, DefaultOverlayColor);

        // Header / Subtitle / Date / Countdown
        Header = content.Header ?? string.Empty;
        // Header is hidden whenever its text is null, empty or whitespace, even if the manifest
        // asks to show it; Subtitle below has no such text check.
        ShowHeader = content.ShowHeader && !string.IsNullOrWhiteSpace(content.Header);
        HeaderAlignment = content.HeaderAlignment;
        HeaderBrush = ParseBrush(content.HeaderColor, "#FFFFFFFF");

        Subtitle = content.Subtitle ?? string.Empty;
        ShowSubtitle = content.ShowSubtitle;
        SubtitleAlignment = content.SubtitleAlignment;
        SubtitleBrush = ParseBrush(content.SubtitleColor, DefaultDetailColor);

        // Formatted with the "MMM d, yyyy" pattern; with no date the text is empty and ShowDate is
        // false.
        DateText = content.Date?.ToString("MMM d, yyyy") ?? string.Empty;
        ShowDate = content.ShowDate && content.Date.HasValue;
        DateAlignment = content.DateAlignment;
        DateBrush = ParseBrush(content.DateColor, DefaultDetailColor);

        // The countdown needs both the flag and a target time; otherwise the timer is never
        // created and the digits remain "00".
        ShowCountdown = content.UseCountdown && content.CountdownTarget.HasValue;
        CountdownAlignment = content.CountdownAlignment;
        CountdownBrush = ParseBrush(content.CountdownColor, "#FFFFFFFF");

        if (ShowCountdown)
        {
            _countdownTarget = content.CountdownTarget;
            // Filling the digits once before starting the timer avoids showing "00" for the first
            // second.
            UpdateCountdownDisplay();
            StartCountdownTimer();
        }

        // WhenAnyValue emits the current value on subscription, so these helpers start from the
        // values already assigned above.
        _isImageMode = this.WhenAnyValue(vm => vm.Type)
            .Select(t => t == PopupType.IMAGE)
            .ToProperty(this, vm => vm.IsImageMode);

        _isCustomMode = this.WhenAnyValue(vm => vm.Type)
            .Select(t => t == PopupType.CUSTOM)
            .ToProperty(this, vm => vm.IsCustomMode);

        // Layout only matters for CUSTOM popups; for any other type both layout flags are false.
        _isClassicLayout = this.WhenAnyValue(vm => vm.Type, vm => vm.Layout)
            .Select(t => t.Item1 == PopupType.CUSTOM && t.Item2 == PopupLayout.CLASSIC)
            .ToProperty(this, vm => vm.IsClassicLayout);

        _isFullBackgroundLayout = this.WhenAnyValue(vm => vm.Type, vm => vm.Layout)
            .Select(t => t.Item1 == PopupType.CUSTOM && t.Item2 == PopupLayout.FULL_BACKGROUND)
            .ToProperty(this, vm => vm.IsFullBackgroundLayout);

        // Starts at 0.0 because images load later, and becomes 1.0 once LoadImagesAsync posts a
        // background bitmap.
        _backgroundImageOpacity = this.WhenAnyValue(vm => vm.BackgroundImage)
            .Select(img => img != null ? 1.0 : 0.0)
            .ToProperty(this, vm => vm.BackgroundImageOpacity);

        // Any vertical position other than TOP or BOTTOM centers the content.
        _contentVerticalAlignment = this.WhenAnyValue(vm => vm.ContentVerticalPosition)
            .Select(p => p switch
            {
                PopupVerticalPosition.TOP => VerticalAlignment.Top,
                PopupVerticalPosition.BOTTOM => VerticalAlignment.Bottom,
                _ => VerticalAlignment.Center
            })
            .ToProperty(this, vm => vm.ContentVerticalAlignment);

        _contentHorizontalAlignment = this.WhenAnyValue(vm => vm.ContentHorizontalPosition)
            .Select(a => ToHorizontalAlignment(a))
            .ToProperty(this, vm => vm.ContentHorizontalAlignment);

        _logoHorizontalAlignment = this.WhenAnyValue(vm => vm.LogoAlignment)
            .Select(a => ToHorizontalAlignment(a))
            .ToProperty(this, vm => vm.LogoHorizontalAlignment);

        _titleTextAlignment = this.WhenAnyValue(vm => vm.TitleAlignment)
            .Select(a => ToTextAlignment(a))
            .ToProperty(this, vm => vm.TitleTextAlignment);

        _detailTextAlignment = this.WhenAnyValue(vm => vm.DetailAlignment)
            .Select(a => ToTextAlignment(a))
            .ToProperty(this, vm => vm.DetailTextAlignment);

        _titleHorizontalAlignment = this.WhenAnyValue(vm => vm.TitleAlignment)
            .Select(a => ToHorizontalAlignment(a))
            .ToProperty(this, vm => vm.TitleHorizontalAlignment);

        _buttonHorizontalAlignment = this.WhenAnyValue(vm => vm.ButtonAlignment)
            .Select(a => ToHorizontalAlignment(a))
            .ToProperty(this, vm => vm.ButtonHorizontalAlignment);

        _headerHorizontalAlignment = this.WhenAnyValue(vm => vm.HeaderAlignment)
            .Select(a => ToHorizontalAlignment(a))
            .ToProperty(this, vm => vm.HeaderHorizontalAlignment);

        _headerTextAlignment = this.WhenAnyValue(vm => vm.HeaderAlignment)
            .Select(a => ToTextAlignment(a))
            .ToProperty(this, vm => vm.HeaderTextAlignment);

        _subtitleHorizontalAlignment = this.WhenAnyValue(vm => vm.SubtitleAlignment)
            .Select(a => ToHorizontalAlignment(a))
            .ToProperty(this, vm => vm.SubtitleHorizontalAlignment);

        _subtitleTextAlignment = this.WhenAnyValue(vm => vm.SubtitleAlignment)
            .Select(a => ToTextAlignment(a))
            .ToProperty(this, vm => vm.SubtitleTextAlignment);

        _dateHorizontalAlignment = this.WhenAnyValue(vm => vm.DateAlignment)
            .Select(a => ToHorizontalAlignment(a))
            .ToProperty(this, vm => vm.DateHorizontalAlignment);

        _dateTextAlignment = this.WhenAnyValue(vm => vm.DateAlignment)
            .Select(a => ToTextAlignment(a))
            .ToProperty(this, vm => vm.DateTextAlignment);

        _countdownHorizontalAlignment = this.WhenAnyValue(vm => vm.CountdownAlignment)
            .Select(a => ToHorizontalAlignment(a))
            .ToProperty(this, vm => vm.CountdownHorizontalAlignment);

        // Example: WidthPercent 20 is clamped to 30 and gives 480 pixels. The seed value 960
        // matches the default of 60 percent.
        _popupWidthPixels = this.WhenAnyValue(vm => vm.WidthPercent)
            .Select(pct => Math.Clamp(pct, 30, 90) * 1600.0 / 100.0)
            .ToProperty(this, vm => vm.PopupWidthPixels, 960.0);

        // Chained off PopupWidthPixels rather than WidthPercent, so heights always follow the
        // already clamped width.
        _popup169HeightPixels = this.WhenAnyValue(vm => vm.PopupWidthPixels)
            .Select(w => w * 9.0 / 16.0)
            .ToProperty(this, vm => vm.Popup169HeightPixels, 540.0);

        _popupClassicHeightPixels = this.WhenAnyValue(vm => vm.PopupWidthPixels)
            .Select(w => w * 605.0 / 920.0)
            .ToProperty(this, vm => vm.PopupClassicHeightPixels, 631.0);

        // While a run is in progress a ReactiveCommand reports it cannot execute, so repeated
        // clicks during saving do not start the action again.
        ButtonClickCommand = ReactiveCommand.CreateFromTask(ExecuteButtonActionAsync);
        CloseCommand = ReactiveCommand.CreateFromTask(ExecuteCloseAsync);

        // The image click command is enabled only for IMAGE popups whose content marks the image
        // clickable, and it runs the same action as the button.
        var canClickImage = this.WhenAnyValue(vm => vm.IsImageMode, vm => vm.SimpleImageClickable,
            (image, clickable) => image && clickable);
        ImageClickCommand = ReactiveCommand.CreateFromTask(ExecuteButtonActionAsync, canClickImage);

        // Load images asynchronously
        _ = LoadImagesAsync(content);
    }

    /// <summary>
    /// Runs the configured action, then records the popup and saves. Any exception from analytics,
    /// navigation or saving is logged, and the dialog still closes through the finally block.
    /// </summary>
    private async Task ExecuteButtonActionAsync()
    {
        try
        {
            var content = _popup.Content;
            // With no content or no action neither branch runs, and the popup is still recorded as
            // shown.
            var action = content?.ButtonAction;

            // content is non-null here because action was read from it. The click is tracked
            // before OpenExternalUrl validates the URL, so rejected URLs still produce an
            // analytics event.
            if (action == PopupButtonAction.EXTERNAL_URL)
            {
                AnalyticsService.TrackUiClick(
                    "link-popup",
                    $"popup-{_popup.Id}",
                    content!.Title,
                    content.ButtonUrl);
                OpenExternalUrl(content.ButtonUrl);
            }
            else if (action is PopupButtonAction.NAVIGATE_NEWS or PopupButtonAction.NAVIGATE_SETTINGS or PopupButtonAction.NAVIGATE_TAB)
            {
                // For navigation actions the action name is folded into the click identifier, e.g.
                // the popup id followed by "-NAVIGATE_NEWS".
                AnalyticsService.TrackUiClick(
                    "action-popup",
                    $"popup-{_popup.Id}-{content!.ButtonAction}",
                    content.Title);
                // The target value is passed through unchanged; interpreting it is left to the
                // navigation service.
                _navigationService?.Navigate(new LauncherPopupNavigationRequest
                {
                    Action = content.ButtonAction,
                    TargetValue = content.ButtonTargetValue
                });
            }

            // Mark shown and persist
            _schedulingService.MarkShown(_popup);
            // ONCE popups are marked both shown and dismissed after the action, whereas
            // CloseCommand marks them only dismissed.
            if (_popup.FrequencyMode == PopupFrequencyMode.ONCE)
            {
                // Also mark dismissed so it never shows again
                _schedulingService.MarkDismissed(_popup);
            }
            // ConfigureAwait(false) means the finally block below may run off the UI thread.
            await _schedulingService.SaveAsync().ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "[LauncherPopup] Error executing popup button action");
        }
        finally
        {
            await CloseInteraction.Handle(Unit.Default);
        }
    }

    /// <summary>
    /// Closing without the action records ONCE popups as dismissed and every other frequency mode
    /// as shown, then saves; failures are logged and the dialog closes regardless.
    /// </summary>
    private async Task ExecuteCloseAsync()
    {
        try
        {
            // Mark as dismissed to prevent persistent popups from reappearing
            if (_popup.FrequencyMode == PopupFrequencyMode.ONCE)
            {
                _schedulingService.MarkDismissed(_popup);
            }
            // Otherwise mark as shown for cooldown tracking
            else
            {
                _schedulingService.MarkShown(_popup);
            }
            await _schedulingService.SaveAsync().ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "[LauncherPopup] Error persisting popup dismissal");
        }
        finally
        {
            await CloseInteraction.Handle(Unit.Default);
        }
    }

    /// <summary>
    /// Opens only absolute http or https URLs with the system shell. Blank input returns silently;
    /// other schemes or malformed text are logged and ignored.
    /// </summary>
    private void OpenExternalUrl(string? url)
    {
        if (string.IsNullOrWhiteSpace(url))
        {
            return;
        }

        // Surrounding whitespace is trimmed before parsing; relative URLs fail TryCreate with
        // UriKind.Absolute and are rejected.
        if (!Uri.TryCreate(url.Trim(), UriKind.Absolute, out var uri)
            || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
        {
            _logger.LogWarning("[LauncherPopup] Ignoring external URL '{Url}' with unsupported scheme", url);
            return;
        }

        try
        {
            // UseShellExecute hands the normalized AbsoluteUri to the operating system's default
            // handler instead of starting it as an executable; start failures are logged as
            // warnings only.
            Process.Start(new ProcessStartInfo
            {
                FileName = uri.AbsoluteUri,
                UseShellExecute = true
            });
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "[LauncherPopup] Failed to open external URL '{Url}'", url);
        }
    }

    /// <summary>
    /// Loads background, logo and simple image one after another. A blank URL skips that image and
    /// a failed download yields null, so one bad image does not stop the others.
    /// </summary>
    private async Task LoadImagesAsync(LauncherPopupContent content)
    {
        try
        {
            if (!string.IsNullOrWhiteSpace(content.BackgroundImageUrl))
            {
                // ConfigureAwait(false) means code after it may run off the UI thread, so the
                // property setters are posted to the UI thread.
                var bmp = await LoadBitmapSafeAsync(content.BackgroundImageUrl!).ConfigureAwait(false);
                if (bmp is not null)
                {
                    Dispatcher.UIThread.Post(() => BackgroundImage = bmp);
                }
            }

            if (!string.IsNullOrWhiteSpace(content.LogoImageUrl))
            {
                var bmp = await LoadBitmapSafeAsync(content.LogoImageUrl!).ConfigureAwait(false);
                if (bmp is not null)
                {
                    Dispatcher.UIThread.Post(() => LogoImage = bmp);
                }
            }

            if (!string.IsNullOrWhiteSpace(content.SimpleImageUrl))
            {
                var bmp = await LoadBitmapSafeAsync(content.SimpleImageUrl!).ConfigureAwait(false);
                if (bmp is not null)
                {
                    Dispatcher.UIThread.Post(() => SimpleImage = bmp);
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "[LauncherPopup] Error loading popup images");
        }
    }

    /// <summary>
    /// Any exception from the utility loader becomes null, so callers only have to check for null.
    /// </summary>
    private static async Task<Bitmap?> LoadBitmapSafeAsync(string url)
    {
        try
        {
            return await GameLauncher.Models.Utility.LoadImageAsBitmapAsync(url).ConfigureAwait(false);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Parses a hex color string (#RRGGBBAA or #RRGGBB) into an Avalonia SolidColorBrush.
    /// </summary>
    private static IBrush ParseBrush(string? hex, string fallback)
    {
        try
        {
            if (!string.IsNullOrWhiteSpace(hex))
            {
                // Convert #RRGGBBAA to #AARRGGBB for Avalonia parsing
                if (hex.Length == 9 && hex[0] == '#')
                {
                    // Moves the trailing alpha pair to the front: "#11223344" becomes "#44112233".
                    // Seven-character #RRGGBB strings pass through unchanged.
                    hex = $"#{hex.Substring(7, 2)}{hex.Substring(1, 6)}";
                }
                return SolidColorBrush.Parse(hex);
            }
        }
        catch
        {
            // Fall through to default
        }
        // Reached on blank input or any parse failure; the fallback is parsed outside the try, so
        // it must itself be a valid color string.
        return SolidColorBrush.Parse(fallback);
    }

    /// <summary>
    /// CENTER and RIGHT map directly; LEFT and any other value map to Left.
    /// </summary>
    private static HorizontalAlignment ToHorizontalAlignment(PopupAlignment alignment) => alignment switch
    {
        PopupAlignment.CENTER => HorizontalAlignment.Center,
        PopupAlignment.RIGHT => HorizontalAlignment.Right,
        _ => HorizontalAlignment.Left
    };

    private static TextAlignment ToTextAlignment(PopupAlignment alignment) => alignment switch
    {
        PopupAlignment.CENTER => TextAlignment.Center,
        PopupAlignment.RIGHT => TextAlignment.Right,
        _ => TextAlignment.Left
    };

    /// <summary>
    /// Stops any previous timer first so a second call cannot leave two timers ticking.
    /// </summary>
    private void StartCountdownTimer()
    {
        StopCountdownTimer();
        // DispatcherTimer raises Tick on the dispatcher's thread, so the countdown properties are
        // set there.
        _countdownTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        _countdownTimer.Tick += OnCountdownTick;
        _countdownTimer.Start();
    }

    private void StopCountdownTimer()
    {
        // Does nothing when no timer is running.
        if (_countdownTimer != null)
        {
            _countdownTimer.Stop();
            // Unsubscribing removes the handler so a stopped timer keeps no reference to this view
            // model.
            _countdownTimer.Tick -= OnCountdownTick;
            _countdownTimer = null;
        }
    }

    private void OnCountdownTick(object? sender, EventArgs e)
    {
        UpdateCountdownDisplay();
    }

    /// <summary>
    /// Splits the time left until the target into days, hours, minutes and seconds as two-digit
    /// strings.
    /// </summary>
    private void UpdateCountdownDisplay()
    {
        if (!_countdownTarget.HasValue)
        {
            CountdownDays = "00";
            CountdownHours = "00";
            CountdownMinutes = "00";
            CountdownSeconds = "00";
            return;
        }

        var remaining = _countdownTarget.Value - DateTimeOffset.UtcNow;
        // At or past the target the digits freeze at "00" and the timer stops, so no further ticks
        // occur.
        if (remaining <= TimeSpan.Zero)
        {
            CountdownDays = "00";
            CountdownHours = "00";
            CountdownMinutes = "00";
            CountdownSeconds = "00";
            StopCountdownTimer();
            return;
        }

        // Fractional seconds are truncated. Example: 90061 seconds gives 1 day, 1 hour, 1 minute
        // and 1 second.
        var totalSeconds = (long)remaining.TotalSeconds;
        var days = totalSeconds / 86400;
        var hours = (totalSeconds % 86400) / 3600;
        var minutes = (totalSeconds % 3600) / 60;
        var seconds = totalSeconds % 60;

        // D2 pads to at least two digits; day counts above 99 print three or more.
        CountdownDays = days.ToString("D2");
        CountdownHours = hours.ToString("D2");
        CountdownMinutes = minutes.ToString("D2");
        CountdownSeconds = seconds.ToString("D2");
    }
}
