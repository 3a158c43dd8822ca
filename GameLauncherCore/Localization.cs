using System.Globalization;

namespace GameLauncherCore;

/// <summary>Texts the core library supplies itself.</summary>
public enum LocalizationID
{
    Generic_Play
}

/// <summary>
/// Language of the running UI, taken from the current UI culture, and the few texts the core owns.
/// </summary>
public static class Localization
{
    private static readonly Dictionary<string, string> PlayTexts = new()
    {
        ["en"] = "Play", ["es"] = "Jugar", ["fr"] = "Jouer", ["de"] = "Spielen", ["it"] = "Gioca",
        ["pt"] = "Jogar", ["ru"] = "Играть", ["th"] = "เล่น", ["zh"] = "开始游戏", ["he"] = "שחק",
        ["ja"] = "プレイ", ["ko"] = "플레이"
    };

    /// <summary>The UI language as "language_REGION" (e.g. "en_US"); "en_US" for the invariant culture.</summary>
    public static string CurrentLanguageISOCode
    {
        get
        {
            var culture = CultureInfo.CurrentUICulture;
            if (string.IsNullOrEmpty(culture.Name)) return "en_US";
            if (culture.IsNeutralCulture)
            {
                try { culture = CultureInfo.CreateSpecificCulture(culture.Name); }
                catch (CultureNotFoundException) { }
            }
            return culture.Name.Replace('-', '_');
        }
    }

    /// <summary>The text for <paramref name="id"/> in the current UI language, English when it has none.</summary>
    public static string Get(LocalizationID id)
    {
        string lang = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        return id switch
        {
            LocalizationID.Generic_Play => PlayTexts.TryGetValue(lang, out var text) ? text : PlayTexts["en"],
            _ => id.ToString()
        };
    }
}
