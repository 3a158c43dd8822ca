namespace GameLauncher.Localization
{
    /// <summary>The language codes the launcher offers, in the order of the settings window's list.</summary>
    public enum LocalizationID
    {
        en_US, es_MX, fr_FR, de_DE, it_IT, pt_BR, ru_RU, th_TH, zh_CN, he_IL, ja_JP, ko_KR
    }
}
