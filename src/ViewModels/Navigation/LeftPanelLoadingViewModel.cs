using ReactiveUI;

namespace GameLauncher.ViewModels.Navigation;

/// <summary>
/// View model for the left panel loading spinner.
/// </summary>
public class LeftPanelLoadingViewModel : ReactiveObject
{
    private bool _isLoading;
    public bool IsLoading
    {
        get => _isLoading;
        set => this.RaiseAndSetIfChanged(ref _isLoading, value);
    }

    /// <summary>
    /// Visible by default so the spinner slot is present before any state is set.
    /// </summary>
    private bool _isVisible = true;
    public bool IsVisible
    {
        get => _isVisible;
        set => this.RaiseAndSetIfChanged(ref _isVisible, value);
    }
}
