/*
 * Checks DesktopLocalization's text lookup and its language switch. The current language is static
 * state, so every test that changes it sets en_US again in a finally block before leaving.
 */
using Avalonia.Media;
using GameLauncher.Localization;
using Xunit;

namespace GameLauncher.Tests.Localization;

public class LocalizationTests
{
    /// <summary>
    /// Counts RefreshLocalization calls, so the test can see how often LocalizationManager reached
    /// a registered window.
    /// </summary>
    private sealed class Window : ILocalizable
    {
        public int Refreshed;
        public void RefreshLocalization() => Refreshed++;
    }

    [Fact]
    public void Get_FallsBackToEnglishAndFillsTheArgument()
    {
        DesktopLocalization.Initialize("fr_FR");
        try
        {
            // With fr_FR set, the expected result is the English text with "5 GB" filled into its
            // placeholder.
            Assert.Equal("Required: 5 GB", DesktopLocalization.Get(DesktopLocalizationID.Desktop_Install_Required, "5 GB"));
        }
        finally
        {
            DesktopLocalization.Initialize("en_US");
        }
    }

    [Fact]
    public void EveryIdHasAText()
    {
        var missing = Enum.GetValues<DesktopLocalizationID>()
            .Where(id => DesktopLocalization.Get(id) == id.ToString());
        Assert.Empty(missing);
    }

    // On the UI thread, as the settings window calls it: the refresh reaches any window still open.
    [Avalonia.Headless.XUnit.AvaloniaFact]
    public void SetLanguage_RaisesLanguageChanged_RefreshesWindows_AndTurnsHebrewRightToLeft()
    {
        DesktopLocalization.Initialize("en_US");
        var window = new Window();
        LocalizationManager.Register(window);
        var raised = 0;
        EventHandler onChanged = (_, _) => raised++;
        DesktopLocalization.LanguageChanged += onChanged;
        try
        {
            // One switch to he_IL must raise LanguageChanged once, refresh the registered window
            // once, and store both the language and a right-to-left flow direction.
            DesktopLocalization.SetLanguage("he_IL");

            Assert.Equal(1, raised);
            Assert.Equal(1, window.Refreshed);
            Assert.Equal("he_IL", DesktopLocalization.CurrentLanguage);
            Assert.Equal(FlowDirection.RightToLeft, DesktopLocalization.CurrentFlowDirection);
        }
        finally
        {
            DesktopLocalization.LanguageChanged -= onChanged;
            LocalizationManager.Unregister(window);
            DesktopLocalization.Initialize("en_US");
        }
    }
}
