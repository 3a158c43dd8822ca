/*
 * Popup configuration enums. Each carries JsonStringEnumConverter, so JSON stores and reads the
 * member name, such as "FULL_BACKGROUND", instead of a number.
 */
using System.Text.Json.Serialization;

namespace GameLauncher.Models.LauncherPopup;

/// <summary>
/// Because the attribute sits on the type, every property of this type is serialized as "IMAGE" or
/// "CUSTOM" rather than 0 or 1.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum PopupType
{
    IMAGE,
    CUSTOM
}

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum PopupLayout
{
    FULL_BACKGROUND,
    CLASSIC
}

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum PopupAlignment
{
    LEFT,
    CENTER,
    RIGHT
}

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum PopupVerticalPosition
{
    TOP,
    CENTER,
    BOTTOM
}

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum PopupFrequencyMode
{
    ONCE,
    ALWAYS,
    INTERVAL
}

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum PopupButtonAction
{
    EXTERNAL_URL,
    NAVIGATE_NEWS,
    NAVIGATE_SETTINGS,
    NAVIGATE_TAB
}
