namespace GameLauncher.Models.LauncherPopup;

/// <summary>
/// Contains all content and display configuration for a popup.
/// All display settings are configured through this model.
/// </summary>
public sealed class LauncherPopupContent
{
    // ========================================
    // Image Content
    // ========================================

    /// <summary>
    /// Background image URL (remote URL or local path) - used in Normal layout.
    /// </summary>
    public string? BackgroundImageUrl { get; set; }

    /// <summary>
    /// Logo overlay image URL (remote URL or local path) - used in Normal layout.
    /// </summary>
    public string? LogoImageUrl { get; set; }

    /// <summary>
    /// Simple layout image URL.
    /// Only used when Layout = Simple.
    /// </summary>
    public string? SimpleImageUrl { get; set; }

    // ========================================
    // Text Content
    // ========================================

    /// <summary>
    /// Popup title (supports variables like {launcher_version}).
    /// </summary>
    public string? Title { get; set; }

    /// <summary>
    /// Popup detail/description text (supports markdown and variables).
    /// Displayed below the title.
    /// </summary>
    public string? Detail { get; set; }

    // ========================================
    // Button Content
    // ========================================

    /// <summary>
    /// Button text label (supports variables).
    /// </summary>
    public string? ButtonText { get; set; }

    /// <summary>
    /// Button action: ExternalURL, InAppURL, GameRun, GameInstall, or None.
    /// </summary>
    public PopupButtonAction ButtonAction { get; set; }

    /// <summary>
    /// Button URL (for ExternalURL and InAppURL actions).
    /// </summary>
    public string? ButtonUrl { get; set; }

    /// <summary>
    /// Target value for button action (e.g., game ID for GameRun/GameInstall).
    /// </summary>
    public string? ButtonTargetValue { get; set; }

    // ========================================
    // Display Toggles (WHAT elements to show)
    // ========================================

    /// <summary>
    /// Whether to display the logo overlay (Normal layout only).
    /// </summary>
    public bool ShowLogo { get; set; } = false;

    /// <summary>
    /// Whether to display the title text.
    /// </summary>
    public bool ShowTitle { get; set; } = false;

    /// <summary>
    /// Whether to display the detail/description text.
    /// </summary>
    public bool ShowDetail { get; set; } = false;

    /// <summary>
    /// Whether to display the action button.
    /// </summary>
    public bool ShowButton { get; set; } = false;

    /// <summary>
    /// Whether to display the close button (X) in the corner.
    /// </summary>
    public bool ShowCloseButton { get; set; } = true;

    /// <summary>
    /// Whether the Simple layout image should respond to clicks with the button action.
    /// </summary>
    public bool SimpleImageClickable { get; set; } = false;

    // ========================================
    // Layout Configuration
    // ========================================

    /// <summary>
    /// Popup layout style: Normal or Simple.
    /// </summary>
    public PopupLayout Layout { get; set; }

    /// <summary>
    /// Width percentage of the popup container.
    /// </summary>
    public int WidthPercent { get; set; } = 60;

    /// <summary>
    /// Vertical content positioning: TOP, CENTER, or BOTTOM.
    /// </summary>
    public PopupVerticalPosition ContentVerticalPosition { get; set; } = PopupVerticalPosition.CENTER;

    /// <summary>
    /// Horizontal content positioning: LEFT, CENTER, or RIGHT.
    /// </summary>
    public PopupAlignment ContentHorizontalPosition { get; set; } = PopupAlignment.CENTER;

    // ========================================
    // Element Alignment (individual alignment controls)
    // ========================================

    /// <summary>
    /// Logo image alignment: LEFT, CENTER, or RIGHT.
    /// </summary>
    public PopupAlignment LogoAlignment { get; set; }

    /// <summary>
    /// Header text alignment: LEFT, CENTER, or RIGHT.
    /// </summary>
    public PopupAlignment HeaderAlignment { get; set; } = PopupAlignment.CENTER;

    /// <summary>
    /// Title text alignment: LEFT, CENTER, or RIGHT.
    /// </summary>
    public PopupAlignment TitleAlignment { get; set; }

    /// <summary>
    /// Subtitle text alignment: LEFT, CENTER, or RIGHT.
    /// </summary>
    public PopupAlignment SubtitleAlignment { get; set; } = PopupAlignment.CENTER;

    /// <summary>
    /// Detail/description text alignment: LEFT, CENTER, or RIGHT.
    /// </summary>
    public PopupAlignment DetailAlignment { get; set; }

    /// <summary>
    /// Date text alignment: LEFT, CENTER, or RIGHT.
    /// </summary>
    public PopupAlignment DateAlignment { get; set; } = PopupAlignment.CENTER;

    /// <summary>
    /// Countdown timer alignment: LEFT, CENTER, or RIGHT.
    /// </summary>
    public PopupAlignment CountdownAlignment { get; set; } = PopupAlignment.CENTER;

    /// <summary>
    /// Button alignment: LEFT, CENTER, or RIGHT.
    /// </summary>
    public PopupAlignment ButtonAlignment { get; set; }

    /// <summary>
    /// Button width: Full (Normal layout only).
    /// </summary>
    public bool ButtonFullWidth { get; set; } = false;

    // ========================================
    // Normal Layout Settings (full-window popup with background)
    // ========================================

    /// <summary>
    /// Header text displayed on Normal layout background (supports variables).
    /// </summary>
    public string? Header { get; set; }

    /// <summary>
    /// Whether to display the header text.
    /// </summary>
    public bool ShowHeader { get; set; } = false;

    // ========================================
    // Secondary Date/Countdown Elements
    // (For Normal layout bottom section)
    // ========================================

    /// <summary>
    /// Subtitle text below the title (supports variables).
    /// </summary>
    public string? Subtitle { get; set; }

    /// <summary>
    /// Whether to display the subtitle.
    /// </summary>
    public bool ShowSubtitle { get; set; } = false;

    /// <summary>
    /// Event date/time (UTC).
    /// </summary>
    public DateTimeOffset? Date { get; set; }

    /// <summary>
    /// Whether to display the date.
    /// </summary>
    public bool ShowDate { get; set; } = false;

    /// <summary>
    /// Whether to use countdown instead of static date.
    /// </summary>
    public bool UseCountdown { get; set; } = false;

    /// <summary>
    /// Countdown target date/time (UTC).
    /// </summary>
    public DateTimeOffset? CountdownTarget { get; set; }

    // ========================================
    // Normal Layout - Background Color Overlay
    // ========================================

    /// <summary>
    /// Background color/overlay color for Normal layout (hex code like #000000).
    /// Example: #000000 (black), #FF0000 (red), #0000FF (blue).
    /// </summary>
    public string? BackgroundOverlayColor { get; set; }

    /// <summary>
    /// Header text color for Normal layout.
    /// </summary>
    public string HeaderColor { get; set; } = "#FFFFFF";

    /// <summary>
    /// Subtitle text color for Normal layout.
    /// </summary>
    public string SubtitleColor { get; set; } = "#E0E0E0";

    /// <summary>
    /// Date text color for Normal layout.
    /// </summary>
    public string DateColor { get; set; } = "#FFFFFF99";

    /// <summary>
    /// Countdown timer color for Normal layout.
    /// </summary>
    public string CountdownColor { get; set; } = "#FFFFFF";

    // ========================================
    // Simple Layout Hex Colors
    // ========================================

    /// <summary>
    /// Title text color for Simple layout (hex code).
    /// </summary>
    public string? TitleColor { get; set; }

    /// <summary>
    /// Detail text color for Simple layout (hex code).
    /// </summary>
    public string? DetailColor { get; set; }

    /// <summary>
    /// Button background color for Simple layout (hex code).
    /// </summary>
    public string? ButtonBgColor { get; set; }

    /// <summary>
    /// Button text color for Simple layout (hex code).
    /// </summary>
    public string? ButtonTextColor { get; set; }

    /// <summary>
    /// Border color for Simple layout (hex code).
    /// </summary>
    public string? BorderColor { get; set; }
}
