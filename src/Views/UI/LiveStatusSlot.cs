namespace GameLauncher.Views.UI;

/// <summary>Where the live status visual is currently hosted.</summary>
public enum LiveStatusSlot
{
    /// <summary>Inline within the environment row (ComboBox).</summary>
    EnvironmentRow,

    /// <summary>Between the environment row and the play button group.</summary>
    AbovePlayButton,

    /// <summary>Inside the play button, docked at the button's top edge.</summary>
    InsidePlayButton,
}
