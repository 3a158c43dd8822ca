/*
 * Holds an app's visual settings as settable properties with defaults: image URLs, colors,
 * play-button and settings-button styling, a live status display and the install progress bar. The
 * attributes set length caps and inclusive numeric ranges, but they act only when a
 * DataAnnotations validator checks the object; assigning a property directly never enforces them.
 * Option fields are strings rather than enums, and this class limits only their length, not which
 * words they may hold.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace GameLauncher.API.Models.AppModel;

public class AppAppearanceSettings
{
    [MaxLength(300)] public string CoverUrl           { get; set; } = "";
    [MaxLength(300)] public string IconUrl            { get; set; } = "";
    /// <summary>
    /// Unlike the other image URLs, carries no MaxLength, so validation puts no length cap on it.
    /// </summary>
    public string            BackgroundUrl      { get; set; } = "";
    [MaxLength(300)] public string LogoUrl            { get; set; } = "";
    [MaxLength(300)] public string BannerUrl          { get; set; } = "";
    /// <summary>
    /// Default "#02A2D8" uses 7 of the 9 allowed characters, as do the other 9-character color
    /// defaults.
    /// </summary>
    [MaxLength(9)]   public string AccentColor        { get; set; } = "#02A2D8";
    public bool              AccentBlurEnabled  { get; set; } = true;
    /// <summary>
    /// Both ends are inclusive: 0 and 1 pass, the default 0.4 sits inside, and 1.2 would fail
    /// validation.
    /// </summary>
    [Range(0, 1)]    public double AccentColorOpacity { get; set; } = 0.4;
    [MaxLength(20)]  public string ThemeColor          { get; set; } = "";
    public bool          UseCustomBackground      { get; set; }
    [MaxLength(9)] public string           ProgressBarPrimaryColor   { get; set; } = "#02A2D8";
    [MaxLength(9)] public string           ProgressBarSecondaryColor { get; set; } = "#FF8800";
    [Range(60, 300)] public int  LogoHeight { get; set; } = 120;

    /// <summary>
    /// Default is the word "AccentColor", not a color code; its 11 characters fit the 12 allowed.
    /// </summary>
    [MaxLength(12)]
    public string PlayButtonColor { get; set; } = "AccentColor";

    [Range(0, 32)]
    public int ButtonCornerRadius { get; set; } = 8;

    [MaxLength(10)]
    public string PlayButtonTextureMode { get; set; } = "None";

    public string PlayButtonTextureUrl { get; set; } = "";

    /// <summary>
    /// The default 100 is the top of the inclusive range.
    /// </summary>
    [Range(0, 100)]
    public int PlayButtonTextureOpacity { get; set; } = 100;

    [MaxLength(9)]
    public string           PlayButtonTextColor      { get; set; } = "#FFFFFF";
    public bool PlayButtonTextOutline    { get; set; }
    [MaxLength(9)]
    public string           PlayButtonTextOutlineColor { get; set; } = "#000000";
    [Range(0.5, 5.0)]
    public double PlayButtonTextOutlineWidth { get; set; } = 1.0;
    public bool PlayButtonGlow           { get; set; }
    [MaxLength(20)]
    public string           PlayButtonHeightMode     { get; set; } = "Default";
    [MaxLength(20)]
    public string           AppSettingsButtonVariant { get; set; } = "Default";
    [MaxLength(20)]
    public string           AppSettingsButtonColorMode { get; set; } = "Separate";
    [MaxLength(30)]
    public string           AppSettingsButtonMode    { get; set; } = "Default";

    public bool ShowEnvironmentSelector { get; set; } = true;

    // Live status
    [MaxLength(10)]  public string LiveStatusMode          { get; set; } = "Off";
    [MaxLength(20)]  public string LiveStatusMetric        { get; set; } = "AppOnline";
    [MaxLength(300)] public string LiveStatusUrl           { get; set; } = "";
    /// <summary>
    /// Inclusive 15 to 3600 seconds, that is from 15 seconds to one hour; default 60.
    /// </summary>
    [Range(15, 3600)] public int   LiveStatusRefreshSeconds { get; set; } = 60;
    [MaxLength(100)] public string LiveStatusValueField     { get; set; } = "";
    [MaxLength(100)] public string LiveStatusOnlineField    { get; set; } = "";
    /// <summary>
    /// The default "{value} online" takes 14 of the 20 allowed characters.
    /// </summary>
    [MaxLength(20)]  public string LiveStatusOnlineFormat   { get; set; } = "{value} online";
    [MaxLength(20)]  public string LiveStatusOfflineFormat  { get; set; } = "Offline";
    [MaxLength(9)]   public string LiveStatusOnlineColor    { get; set; } = "#4ADE80";
    [MaxLength(9)]   public string LiveStatusOfflineColor   { get; set; } = "#F87171";
    [MaxLength(10)]  public string LiveStatusErrorBehavior  { get; set; } = "Hide";
    [MaxLength(20)]  public string LiveStatusErrorText      { get; set; } = "";
    [MaxLength(10)]  public string LiveStatusStaticText         { get; set; } = "";
    [MaxLength(9)]   public string LiveStatusStaticColor        { get; set; } = "#DBDBDB";
    [MaxLength(120)] public string LiveStatusTooltip            { get; set; } = "";
    [MaxLength(20)]  public string LiveStatusPlacement          { get; set; } = "Auto";

    // Install progress bar
    [MaxLength(20)]  public string ProgressBarVariant      { get; set; } = "Circular";
    [MaxLength(20)]  public string ProgressBarPosition     { get; set; } = "LeftPanel";
    /// <summary>
    /// Default 10 is the top of this 0 to 10 range, while ButtonCornerRadius allows up to 32.
    /// </summary>
    [Range(0, 10)]   public int    ProgressBarCornerRadius { get; set; } = 10;
}
