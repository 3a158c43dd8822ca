/*
 * Carries a status label's text, tooltip and Avalonia foreground brush for binding, each stored
 * through SetProperty, and callers pass a ready brush rather than a colour value.
 */
using GameLauncher.ViewModels.Base;

namespace GameLauncher.ViewModels.UI;

public class LiveStatusViewModel : ViewModelBase
{
    private string _tooltip;
    public string Tooltip
    {
        get => _tooltip;
        set => SetProperty(ref _tooltip, value);
    }

    private Avalonia.Media.IBrush _foreground;
    public Avalonia.Media.IBrush Foreground
    {
        get => _foreground;
        set => SetProperty(ref _foreground, value);
    }

    private string _text;
    public string Text
    {
        get => _text;
        set => SetProperty(ref _text, value);
    }
}
