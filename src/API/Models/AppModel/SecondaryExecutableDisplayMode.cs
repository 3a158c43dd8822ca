namespace GameLauncher.API.Models.AppModel;

/// <summary>
/// How the play button offers a secondary executable (mirrors ViewModels.UI.PlayButtonDisplayMode).
/// </summary>
public enum SecondaryExecutableDisplayMode
{
    SinglePlayButton,
    SinglePlayButtonWithDropdown,
    DoublePlayButton
}
