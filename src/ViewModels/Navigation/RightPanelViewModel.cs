/*
 * Switches the right panel between the news list and a news detail view by changing opacity and
 * visibility in steps separated by short delays. The two navigation methods mirror each other.
 * Each runs about 250 ms in total (50 + 50 + 50 + 100), and the returned task completes only after
 * the last delay. Initially the news content is visible at opacity 1, and the detail view is
 * hidden at opacity 0.
 */
using ReactiveUI;
using System;
using System.Threading.Tasks;
using System.Reactive;
using DynamicData;
using DynamicData.Binding;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace GameLauncher.ViewModels.Navigation;

public class RightPanelViewModel : ReactiveObject
{
    private bool _isVisible = true;
    private bool _newsContentVisible = true;
    private double _newsContentOpacity = 1.0;
    
    public bool IsVisible
    {
        get => _isVisible;
        set => this.RaiseAndSetIfChanged(ref _isVisible, value);
    }

    private double _opacity;
    public double Opacity
    {
        get => _opacity;
        set => this.RaiseAndSetIfChanged(ref _opacity, value);
    }
    
    private bool _newsDetailViewVisible;
    public bool NewsDetailViewVisible
    {
        get => _newsDetailViewVisible;
        set => this.RaiseAndSetIfChanged(ref _newsDetailViewVisible, value);
    }
    
    public bool NewsContentVisible
    {
        get => _newsContentVisible;
        set => this.RaiseAndSetIfChanged(ref _newsContentVisible, value);
    }
    
    public double NewsContentOpacity
    {
        get => _newsContentOpacity;
        set => this.RaiseAndSetIfChanged(ref _newsContentOpacity, value);
    }
    
    private double _newsDetailViewOpacity;
    public double NewsDetailViewOpacity
    {
        get => _newsDetailViewOpacity;
        set => this.RaiseAndSetIfChanged(ref _newsDetailViewOpacity, value);
    }
    
    private readonly System.Reactive.Disposables.CompositeDisposable _disposables;
    public RightPanelViewModel()
    {
        _disposables = new System.Reactive.Disposables.CompositeDisposable();
    }
    
    /// <summary>
    /// Navigate to news detail with click animation (News → NewsDetail)
    /// </summary>
    public async Task NavigateToNewsDetailAsync()
    {
        // Fade out news content
        NewsContentOpacity = 0;
        // The delay gives the opacity change time to take effect before the element is hidden.
        // Flipping visibility at once would cut off the fade.
        await System.Threading.Tasks.Task.Delay(50);
        NewsContentVisible = false;
        await System.Threading.Tasks.Task.Delay(50);
        
        // The detail view is made visible while its opacity is still 0 and raised to 1 only after
        // a delay. This way it appears by changing opacity rather than popping in at full
        // strength.
        NewsDetailViewVisible = true;
        await System.Threading.Tasks.Task.Delay(50);
        NewsDetailViewOpacity = 1.0;
        // The trailing delay keeps the task pending until the fade-in has had time to finish, so
        // awaiting callers resume after the view has settled.
        await System.Threading.Tasks.Task.Delay(100);
    }
    
    /// <summary>
    /// Navigate back from news detail with animation (NewsDetail → News)
    /// </summary>
    public async Task NavigateBackFromNewsDetailAsync()
    {
        // Fade out detail view
        NewsDetailViewOpacity = 0;
        await System.Threading.Tasks.Task.Delay(50);
        // Same order in reverse: opacity drops first, then visibility. The news content becomes
        // visible at opacity 0 and only then goes back to 1.
        NewsDetailViewVisible = false;
        await System.Threading.Tasks.Task.Delay(50);
        
        // Show news content
        NewsContentVisible = true;
        await System.Threading.Tasks.Task.Delay(50);
        NewsContentOpacity = 1.0;
        await System.Threading.Tasks.Task.Delay(100);
    }
}
