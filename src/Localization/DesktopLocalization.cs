using System.Globalization;
using Avalonia.Media;
using GameLauncher.Localization.Resources;

namespace GameLauncher.Localization;

/// <summary>
/// Desktop texts by id for the current language, read from Resources/Strings.resx. Only English
/// texts ship, so every other language falls back to them through the ResourceManager.
/// </summary>
public static class DesktopLocalization
{
    private static CultureInfo _culture = CultureInfo.InvariantCulture;

    /// <summary>Language code as the settings store it, e.g. "en_US" or "he_IL".</summary>
    public static string CurrentLanguage { get; private set; } = "en_US";

    /// <summary>Hebrew is the only right-to-left language the launcher offers.</summary>
    public static FlowDirection CurrentFlowDirection =>
        CurrentLanguage == "he_IL" ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

    public static event EventHandler? LanguageChanged;

    /// <summary>Sets the startup language without raising LanguageChanged.</summary>
    public static void Initialize(string code) => Apply(code);

    /// <summary>
    /// Switches language and raises LanguageChanged; LocalizationManager (subscribed here once)
    /// then refreshes every registered window and control.
    /// </summary>
    public static void SetLanguage(string code)
    {
        if (string.IsNullOrWhiteSpace(code) || code == CurrentLanguage) return;
        Apply(code);
        LocalizationManager.Initialize();
        LanguageChanged?.Invoke(null, EventArgs.Empty);
    }

    /// <summary>
    /// The text for id; with args, the text is a composite format ({0}, {1}...) filled with them.
    /// </summary>
    public static string Get(DesktopLocalizationID id, params object[] args)
    {
        var text = Strings.ResourceManager.GetString(id.ToString(), _culture) ?? id.ToString();
        return args == null || args.Length == 0 ? text : string.Format(text, args);
    }

    private static void Apply(string code)
    {
        CurrentLanguage = string.IsNullOrWhiteSpace(code) ? "en_US" : code;
        try
        {
            _culture = CultureInfo.GetCultureInfo(CurrentLanguage.Replace('_', '-'));
        }
        catch (CultureNotFoundException)
        {
            _culture = CultureInfo.InvariantCulture;
        }
    }
}
