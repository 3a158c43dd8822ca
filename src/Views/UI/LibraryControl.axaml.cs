/*
 * Builds a navigation tab that shows the game library and switches the app to it. The constructor
 * wires localization, the icon, a new LibraryViewModel as DataContext and a handler that restyles
 * the tab whenever the styled IsSelected property changes. A pointer press toggles between the
 * library page and the patch-and-news page through the shared NavigationService.
 */
using System;
using System.Net.Http;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using AvaloniaBrireTro.Helpers;
using GameLauncher.Localization;
using GameLauncher.Services.Analytics;
using GameLauncher.Services.Navigation;
using GameLauncher.ViewModels.UI;

namespace GameLauncher.Views.UI;

public partial class LibraryControl : UserControl, ILocalizable
{
    private readonly LibraryViewModel _viewModel;

    public bool IsSelected
    {
        get => GetValue(IsSelectedProperty);
        set => SetValue(IsSelectedProperty, value);
    }

    public static readonly StyledProperty<bool> IsSelectedProperty =
        AvaloniaProperty.Register<LibraryControl, bool>(nameof(IsSelected));
    
    /// <summary>
    /// InitializeComponent must run first so the named elements used below exist; the last two
    /// calls apply text and selection styling once at creation.
    /// </summary>
    public LibraryControl()
    {
        InitializeComponent();
        
        LocalizationManager.Register(this);

        LoadLayoutIcon();

        _viewModel = new LibraryViewModel();
        DataContext = _viewModel;
        PropertyChanged += OnPropertyChanged;

        RefreshLocalization();
        UpdateVisualState();
    }

    /// <summary>
    /// Called from the constructor; the instance is also registered with LocalizationManager. The
    /// label text is skipped when lbl_Library is null.
    /// </summary>
    public void RefreshLocalization()
    {
        FlowDirection = DesktopLocalization.CurrentFlowDirection;

        if (lbl_Library != null)
        {
            lbl_Library.Text = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Library_Library);
        }
    }
    
    /// <summary>
    /// Reads false when the Selected element is missing, and a set is then ignored.
    /// </summary>
    public bool SelectedIsVisible
    {
        get => Selected?.IsVisible ?? false;
        set 
        { 
            if (Selected != null) 
                Selected.IsVisible = value; 
        }
    }

    public IBrush? RootBorderBackground
    {
        get => RootBorder?.Background;
        set 
        { 
            if (RootBorder != null) 
                RootBorder.Background = value; 
        }
    }
    
    /// <summary>
    /// Only IsSelected changes restyle the tab; every other property change passes through.
    /// </summary>
    private void OnPropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
    {
        if (e.Property == IsSelectedProperty)
        {
            UpdateVisualState();
        }
    }
    
    /// <summary>
    /// Deselecting clears the local Background value rather than setting a brush, so whatever
    /// background the markup or styles give applies again.
    /// </summary>
    private void UpdateVisualState()
    {
        if (IsSelected)
        {
            SelectedIsVisible = true;
            RootBorderBackground = new SolidColorBrush(Color.Parse("#26FFFFFF"));
        }
        else
        {
            SelectedIsVisible = false;
            RootBorder?.ClearValue(Border.BackgroundProperty);
        }
    }

    private void LibraryControl_PointerEntered(object? sender, Avalonia.Input.PointerEventArgs e)
    {
    }

    private void LibraryControl_PointerExited(object? sender, Avalonia.Input.PointerEventArgs e)
    {
    }

    /// <summary>
    /// Acts as a toggle: pressing while the library page is current deselects the tab and goes to
    /// PatchAndNews; otherwise it selects the tab and opens GameLibrary. The click is tracked
    /// before either branch.
    /// </summary>
    private void LibraryControl_PointerPressed(object? sender, Avalonia.Input.PointerPressedEventArgs e)
    {
        AnalyticsService.TrackUiClick("nav-tab", "game-library", "Game Library");
        var currentPage = NavigationService.Instance.CurrentPage;
        if (currentPage == NavigationPage.GameLibrary)
        {
            IsSelected = false;
            NavigationService.Instance.NavigateTo(NavigationPage.PatchAndNews);
        }
        else
        {
            IsSelected = true;
            NavigationService.Instance.NavigateTo(NavigationPage.GameLibrary);
        }
    }

    /// <summary>
    /// A load failure is written to the console and swallowed, so the constructor still finishes
    /// and the tab just has no icon.
    /// </summary>
    private void LoadLayoutIcon()
    {
        try
        {
            const string resourcePath = "/Assets/Icons/Navigation/navigation_layouts.png";
            
            var layoutIcon = ImageHelper.LoadFromResource(resourcePath);
            
            if (Image_Layout != null)
            {
                Image_Layout.Source = layoutIcon;
            }
        }
        catch (Exception ex)
        {
            System.Console.WriteLine($"Failed to load layout icon: {ex.Message}");
        }
    }

}
