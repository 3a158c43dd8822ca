/*
 * Gathers the bindable state for a compact game screen: a title and subtitle, close, close-all and
 * launch-another buttons for a primary and a secondary side, one launch button, instance count
 * labels and a list of other games. Each button pairs a visibility flag and caption with a command
 * property, so the view can show, hide and relabel buttons while the commands stay fixed. The
 * class only stores values: other code decides when to set them, and every setter goes through
 * SetProperty. No field has an initializer, so flags start false and texts start null.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using GameLauncher.ViewModels.Base;
using GameLauncher.ViewModels.UI;

namespace GameLauncher.ViewModels.UI;

public class OptimizedModeViewModel : ViewModelBase
{
    // Game Info
    private string _titleText;
    public string TitleText
    {
        get => _titleText;
        set => SetProperty(ref _titleText, value);
    }

    private string _subtitleText;
    public string SubtitleText
    {
        get => _subtitleText;
        set => SetProperty(ref _subtitleText, value);
    }

    // Close Primary
    private bool _closePrimaryButtonVisible;
    public bool ClosePrimaryButtonVisible
    {
        get => _closePrimaryButtonVisible;
        set => SetProperty(ref _closePrimaryButtonVisible, value);
    }

    /// <summary>
    /// Kept apart from visibility, so the button can be shown yet disabled, and nothing here links
    /// the two flags.
    /// </summary>
    private bool _closePrimaryButtonEnabled;
    public bool ClosePrimaryButtonEnabled
    {
        get => _closePrimaryButtonEnabled;
        set => SetProperty(ref _closePrimaryButtonEnabled, value);
    }

    /// <summary>
    /// Get-only, so a binding can read the command but never replace it, and it can be assigned
    /// only during construction.
    /// </summary>
    public ICommand ClosePrimaryCommand { get; }

    private string _closePrimaryButtonText;
    public string ClosePrimaryButtonText
    {
        get => _closePrimaryButtonText;
        set => SetProperty(ref _closePrimaryButtonText, value);
    }

    // Close Secondary
    private bool _closeSecondaryButtonVisible;
    public bool CloseSecondaryButtonVisible
    {
        get => _closeSecondaryButtonVisible;
        set => SetProperty(ref _closeSecondaryButtonVisible, value);
    }

    private bool _closeSecondaryButtonEnabled;
    public bool CloseSecondaryButtonEnabled
    {
        get => _closeSecondaryButtonEnabled;
        set => SetProperty(ref _closeSecondaryButtonEnabled, value);
    }

    public ICommand CloseSecondaryCommand { get; }

    private string _closeSecondaryButtonText;
    public string CloseSecondaryButtonText
    {
        get => _closeSecondaryButtonText;
        set => SetProperty(ref _closeSecondaryButtonText, value);
    }

    // Instance Count Display
    private string _primaryInstanceCountText;
    /// <summary>
    /// Counts arrive as text, so the caller handles formatting, and the matching Visible flag is
    /// separate rather than derived from whether this text is empty.
    /// </summary>
    public string PrimaryInstanceCountText
    {
        get => _primaryInstanceCountText;
        set => SetProperty(ref _primaryInstanceCountText, value);
    }

    private bool _primaryInstanceCountVisible;
    public bool PrimaryInstanceCountVisible
    {
        get => _primaryInstanceCountVisible;
        set => SetProperty(ref _primaryInstanceCountVisible, value);
    }

    private string _secondaryInstanceCountText;
    public string SecondaryInstanceCountText
    {
        get => _secondaryInstanceCountText;
        set => SetProperty(ref _secondaryInstanceCountText, value);
    }

    private bool _secondaryInstanceCountVisible;
    public bool SecondaryInstanceCountVisible
    {
        get => _secondaryInstanceCountVisible;
        set => SetProperty(ref _secondaryInstanceCountVisible, value);
    }

    // Additional UI state properties
    private bool _closeAllPrimaryVisible;
    public bool CloseAllPrimaryVisible
    {
        get => _closeAllPrimaryVisible;
        set => SetProperty(ref _closeAllPrimaryVisible, value);
    }

    public ICommand CloseAllPrimaryCommand { get; }

    /// <summary>
    /// A plain flag set by outside code that nothing here reads, so on its own it neither blocks
    /// CloseAllPrimaryCommand nor changes CloseAllPrimaryText.
    /// </summary>
    private bool _isClosingPrimary;
    public bool IsClosingPrimary
    {
        get => _isClosingPrimary;
        set => SetProperty(ref _isClosingPrimary, value);
    }

    private string _closeAllPrimaryText;
    public string CloseAllPrimaryText
    {
        get => _closeAllPrimaryText;
        set => SetProperty(ref _closeAllPrimaryText, value);
    }

    private bool _closeAllSecondaryVisible;
    public bool CloseAllSecondaryVisible
    {
        get => _closeAllSecondaryVisible;
        set => SetProperty(ref _closeAllSecondaryVisible, value);
    }

    public ICommand CloseAllSecondaryCommand { get; }

    private bool _isClosingSecondary;
    public bool IsClosingSecondary
    {
        get => _isClosingSecondary;
        set => SetProperty(ref _isClosingSecondary, value);
    }

    private string _closeAllSecondaryText;
    public string CloseAllSecondaryText
    {
        get => _closeAllSecondaryText;
        set => SetProperty(ref _closeAllSecondaryText, value);
    }

    private bool _launchAnotherPrimaryVisible;
    public bool LaunchAnotherPrimaryVisible
    {
        get => _launchAnotherPrimaryVisible;
        set => SetProperty(ref _launchAnotherPrimaryVisible, value);
    }

    public ICommand LaunchAnotherPrimaryCommand { get; }

    private string _launchAnotherPrimaryText;
    public string LaunchAnotherPrimaryText
    {
        get => _launchAnotherPrimaryText;
        set => SetProperty(ref _launchAnotherPrimaryText, value);
    }

    private bool _launchAnotherSecondaryVisible;
    public bool LaunchAnotherSecondaryVisible
    {
        get => _launchAnotherSecondaryVisible;
        set => SetProperty(ref _launchAnotherSecondaryVisible, value);
    }

    public ICommand LaunchAnotherSecondaryCommand { get; }

    private string _launchAnotherSecondaryText;
    public string LaunchAnotherSecondaryText
    {
        get => _launchAnotherSecondaryText;
        set => SetProperty(ref _launchAnotherSecondaryText, value);
    }

    /// <summary>
    /// A single launch button with no primary or secondary split, unlike the close and
    /// launch-another groups above.
    /// </summary>
    private bool _launchButtonVisible;
    public bool LaunchButtonVisible
    {
        get => _launchButtonVisible;
        set => SetProperty(ref _launchButtonVisible, value);
    }

    public ICommand LaunchCommand { get; }

    private string _launchButtonText;
    public string LaunchButtonText
    {
        get => _launchButtonText;
        set => SetProperty(ref _launchButtonText, value);
    }

    // Other Games Section
    private bool _hasOtherGames;
    /// <summary>
    /// Set independently of OtherGames: adding items leaves this flag unchanged, so it can disagree
    /// with the list unless the caller updates both.
    /// </summary>
    public bool HasOtherGames
    {
        get => _hasOtherGames;
        set => SetProperty(ref _hasOtherGames, value);
    }

    private string _otherGamesTitleText;
    public string OtherGamesTitleText
    {
        get => _otherGamesTitleText;
        set => SetProperty(ref _otherGamesTitleText, value);
    }

    /// <summary>
    /// Created once and exposed without a setter, so the view binds to one instance for the
    /// object's whole life, and callers change its contents in place, with ObservableCollection
    /// raising a collection-changed event for each add or remove.
    /// </summary>
    public ObservableCollection<OtherGameItem> OtherGames { get; } = new();

}

/// <summary>
/// Represents an "other game" shown in the optimized mode.
/// </summary>
public class OtherGameItem
{
    /// <summary>
    /// Plain auto-property without change notification, since the class derives from nothing here,
    /// so a title change after the item is in OtherGames raises no event, whereas replacing the
    /// item does through the collection.
    /// </summary>
    public string GameTitle { get; set; }
}
