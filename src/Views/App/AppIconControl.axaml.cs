/*
 * An Avalonia user control that shows one app's icon in a launcher bar and turns pointer input
 * into either a selection click or a drag-and-drop. Setting ImageURL starts an image load that
 * falls back to the DefaultIconSource resource, and IconLoaded is raised once the load settles,
 * whether it succeeded or not. A left press records a start point and attaches temporary move and
 * release handlers. Moving past DragThreshold starts a drag carrying this control and its AppInfo.
 * Releasing first selects this icon among its siblings, updates the main window's selection and
 * navigates to PatchAndNews. A right press opens a popup whose option raises
 * RemoveFromFavoritesRequested, and drop-target events dim the root and are forwarded to
 * listeners.
 */
namespace GameLauncher.Views.App;

using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input.Platform;
using Avalonia.Input;
using Avalonia.Media.Imaging;
using Avalonia.Interactivity;
using Avalonia.Layout;
using GameLauncher.Services.Analytics;
using GameLauncher.Services.Navigation;
using GameLauncher.Models;
using GameLauncher.ViewModels.App;
using GameLauncher.Models.App;
using GameLauncher.Views.Dialogs;

public partial class AppIconControl : UserControl
{
    /// <summary>
    /// Created in the constructor and installed as the DataContext, so XAML bindings resolve
    /// against it.
    /// </summary>
    private readonly GameLauncher.ViewModels.App.AppIconViewModel _viewModel;
    /// <summary>
    /// Holds a value only between a left press and either the release or the start of a drag; both
    /// pointer handlers check it before acting.
    /// </summary>
    private Point? _dragStartPoint;
    /// <summary>
    /// Compared with the straight-line distance from the press point. A move of (3, 4) gives
    /// exactly 5 and is still a click; a move of (4, 4) gives about 5.66 and starts a drag.
    /// </summary>
    private const double DragThreshold = 5;

    /// <summary>
    /// A plain property rather than a styled one, so it raises no change notification; it stays
    /// null when only the parameterless constructor is used, and StartDrag then does nothing.
    /// </summary>
    public AppInfo GameInfo { get; set; }

    /// <summary>
    /// Each change is caught in OnPropertyChanged and triggers LoadImageWithFallback.
    /// </summary>
    public static readonly StyledProperty<string> ImageURLProperty =
AvaloniaProperty.Register<AppIconControl, string>(nameof(ImageURL));

    /// <summary>
    /// Used both by SetDefaultIcon and as the fallback path handed to the mirror-fallback loader.
    /// </summary>
    public static readonly StyledProperty<string> DefaultIconSourceProperty =
        AvaloniaProperty.Register<AppIconControl, string>(nameof(DefaultIconSource), "/Assets/App/Icon.png");

    /// <summary>
    /// Nullable: only true shows the Selected element and raises GameControlSelected, while false
    /// and null both hide it.
    /// </summary>
    public static readonly StyledProperty<bool?> IsSelectedProperty =
        AvaloniaProperty.Register<AppIconControl, bool?>(nameof(IsSelected));

    public string ImageURL
    {
        get => GetValue(ImageURLProperty);
        set => SetValue(ImageURLProperty, value);
    }

    public string DefaultIconSource
    {
        get => GetValue(DefaultIconSourceProperty);
        set => SetValue(DefaultIconSourceProperty, value);
    }

    public bool? IsSelected
    {
        get => GetValue(IsSelectedProperty);
        set => SetValue(IsSelectedProperty, value);
    }

    public event EventHandler<GameControlEventArgs>? GameControlSelected;
    public event EventHandler<EventArgs>? IconLoaded;

    // Drag & Drop events
    public event EventHandler<DragEventArgs>? DragStarted;
    public event EventHandler<DragEventArgs>? DragOverItem;
    public event EventHandler<DragEventArgs>? DroppedOnItem;
    public event EventHandler<EventArgs>? RemoveFromFavoritesRequested;

    private const string DEFAULT_GAME_ICON = "/Assets/App/Icon.png";

    public AppIconControl()
    {
        // Must run before SetDefaultIcon, because Image_Game and the other named elements come
        // from the XAML it loads.
        InitializeComponent();
        _viewModel = new GameLauncher.ViewModels.App.AppIconViewModel();
        DataContext = _viewModel;

        PropertyChanged += OnPropertyChanged;
        // Gives the control an icon before any ImageURL is set, or when none ever is.
        SetDefaultIcon();

        // DEBUG: Log that constructor was called
        GameLauncher.App.LogErrorToFile($"[GameIconControl] Constructor (parameterless) called, Opacity: {Opacity}");

        // Recognize drops onto an item directly
        DragDrop.SetAllowDrop(this, true);
        // Registered with bubbling routing so drag events raised over child elements still reach
        // these handlers.
        AddHandler(DragDrop.DragOverEvent, OnDragOverHandler, RoutingStrategies.Bubble);
        AddHandler(DragDrop.DragLeaveEvent, OnDragLeaveHandler, RoutingStrategies.Bubble);
        AddHandler(DragDrop.DropEvent, OnDropHandler, RoutingStrategies.Bubble);

        Loaded += OnLoaded;
    }

    /// <summary>
    /// Chains to the parameterless constructor, so the view model, drop handlers and default icon
    /// are already in place before GameInfo is stored.
    /// </summary>
    public AppIconControl(AppInfo gameInfo) : this()
    {
        GameInfo = gameInfo;
        
        // Start invisible
        this.Opacity = 0;
        
        GameLauncher.App.LogErrorToFile($"[GameIconControl] Constructor called for {gameInfo?.App?.Title}, Opacity set to 0");
    }

    /// <summary>
    /// Runs when the control enters the visual tree, since the menu option is wired and given its
    /// localized text only if the named element exists.
    /// </summary>
    private void OnLoaded(object? sender, RoutedEventArgs e)
    {
        // Wire up menu Options
        if (Option_RemoveFromFavorites != null)
        {
            Option_RemoveFromFavorites.PointerPressed += OnRemoveFromFavoritesClicked;
            Option_RemoveFromFavorites.Text = GameLauncher.Localization.DesktopLocalization.Get(GameLauncher.Localization.DesktopLocalizationID.Desktop_Favorites_RemoveFromFavorites);
        }
    }

    private void OnRemoveFromFavoritesClicked(object? sender, PointerPressedEventArgs e)
    {
        // Records the click before closing the popup and raising the event, so the analytics entry
        // carries the app id even if a listener removes this control.
        GameLauncher.Services.Analytics.AnalyticsService.TrackUiClick(
            "action-app",
            "favorite-remove",
            "Remove from Favorites",
            appId: this.GameInfo?.App?.Id
        );
        
        // Close popup
        if (ContextMenuPopup != null) ContextMenuPopup.IsOpen = false;
        
        // Emit event
        RemoveFromFavoritesRequested?.Invoke(this, EventArgs.Empty);
    }

    private void OnPropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
    {
        if (e.Property == ImageURLProperty)
        {
            GameLauncher.App.LogErrorToFile($"[GameIconControl] ImageURL changed to: {ImageURL} for {GameInfo?.App?.Title}");
            LoadImageWithFallback(ImageURL);
        }
        else if (e.Property == IsSelectedProperty)
        {
            UpdateVisualState();

            // GameControlSelected is raised only when the new value is true; deselection updates
            // visuals only.
            if (IsSelected == true)
            {
                OnGameControlSelected(new GameControlEventArgs(this));
            }
        }
    }

    private void UpdateVisualState()
    {
        if (IsSelected.HasValue && IsSelected.Value)
        {
            Selected.IsVisible = true;
        }
        else
        {
            Selected.IsVisible = false;
        }
    }

    private void LoadImageWithFallback(string imageUrl)
    {
        GameLauncher.App.LogErrorToFile($"[GameIconControl] LoadImageWithFallback called with URL: {imageUrl} for {GameInfo?.App?.Title}");
        
        // Null, empty or whitespace URLs skip the loader and finish synchronously with the default
        // icon, still raising IconLoaded so anyone waiting on the icon is released.
        if (string.IsNullOrWhiteSpace(imageUrl))
        {
            GameLauncher.App.LogErrorToFile($"[GameIconControl] URL is null/empty, setting default icon for {GameInfo?.App?.Title}");
            SetDefaultIcon();
            OnIconLoaded();
            return;
        }

        GameLauncher.App.LogErrorToFile($"[GameIconControl] Starting image load for {GameInfo?.App?.Title}");
        
        // The callback gets a success flag; on failure the default icon is applied explicitly, and
        // IconLoaded fires in both cases.
        Models.Utility.LoadImageWithMirrorFallback(imageUrl, Image_Game, DefaultIconSource, (bool success) =>
        {
            GameLauncher.App.LogErrorToFile($"[GameIconControl] Image load callback - Success: {success} for {GameInfo?.App?.Title}");
            
            if (!success)
            {
                GameLauncher.App.LogErrorToFile($"[GameIconControl] Image load failed, setting default icon for {GameInfo?.App?.Title}");
                SetDefaultIcon();
            }

            OnIconLoaded();
        });
    }

    private void SetDefaultIcon()
    {
        // Any exception from loading the resource is swallowed, so Image_Game keeps whatever
        // source it already had.
        try
        {
            GameLauncher.App.LogErrorToFile($"[GameIconControl] Setting default icon for {GameInfo?.App?.Title}");
            var bitmapImage = AvaloniaBrireTro.Helpers.ImageHelper.LoadFromResource(DefaultIconSource);
            Image_Game.Source = bitmapImage;
        }
        catch
        {
            GameLauncher.App.LogErrorToFile($"[GameIconControl] ERROR: Failed to load default icon for {GameInfo?.App?.Title}");
            // Log silently - don't break control initialization
        }
    }

    /// <summary>
    /// Sets the icon image directly from any compatible image source (used for caching optimization)
    /// </summary>
    public void SetIconDirectly(Avalonia.Media.Imaging.Bitmap bitmapImage)
    {
        // A null bitmap is ignored and the current image kept; this path never raises IconLoaded.
        if (bitmapImage != null)
        {
            GameLauncher.App.LogErrorToFile($"[GameIconControl] Setting icon directly from cache for {GameInfo?.App?.Title}");
            Image_Game.Source = bitmapImage;
        }
    }

    private void GameControl_PreviewMouseDown(object sender, PointerPressedEventArgs e)
    {
        // On right-click, show the context menu only
        if (e.GetCurrentPoint(this).Properties.IsRightButtonPressed)
        {
            if (ContextMenuPopup != null) ContextMenuPopup.IsOpen = true;
            e.Handled = true;
            return;
        }

        // Store drag start point to detect intent
        _dragStartPoint = e.GetPosition(this);

        // Attach move and release handlers to distinguish drag vs. click
        PointerMoved += OnPointerMovedForDrag;
        // These handlers exist only for the duration of one press; both the release path and the
        // drag path detach them.
        PointerReleased += OnPointerReleasedAfterPress;
    }

    private void OnPointerMovedForDrag(object? sender, PointerEventArgs e)
    {
        if (!_dragStartPoint.HasValue)
            return;

        // Check if mouse button is held
        if (!e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
            return;

        var currentPoint = e.GetPosition(this);
        var distance = Math.Sqrt(
            Math.Pow(currentPoint.X - _dragStartPoint.Value.X, 2) +
            Math.Pow(currentPoint.Y - _dragStartPoint.Value.Y, 2));

        // If the mouse moved beyond the threshold, treat as drag
        if (distance > DragThreshold)
        {
            // Clean up: stop tracking click, initiate drag
            PointerMoved -= OnPointerMovedForDrag;
            // Detaching before the drag starts means the release that ends the drag is not later
            // treated as a click.
            PointerReleased -= OnPointerReleasedAfterPress;
            _dragStartPoint = null;

            StartDrag(e);
        }
    }

    private void OnPointerReleasedAfterPress(object? sender, PointerReleasedEventArgs e)
    {
        // Detach handlers; this was a click, not a drag
        PointerMoved -= OnPointerMovedForDrag;
        PointerReleased -= OnPointerReleasedAfterPress;

        // A release without a recorded press, such as after a right press, performs no selection
        // or navigation.
        if (_dragStartPoint.HasValue)
        {
            _dragStartPoint = null;

            // Select this game explicitly on click
            if (this.Parent?.Parent is StackPanel panel)
            {
                foreach (var child in panel.Children)
                {
                    if (child is AppIconControl control)
                    {
                        control.IsSelected = (control == this);
                    }
                }
            }

            // Sync main window selection for the central area
            if (Avalonia.Application.Current?.ApplicationLifetime is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime desktop &&
                desktop.MainWindow is MainWindow mainWindow)
            {
                if (mainWindow.GameSelectionManager != null)
                {
                    var navSelectClickId = $"nav-tab";
                    GameLauncher.Services.Analytics.AnalyticsService.TrackUiClick(navSelectClickId, $"select-app-{GameInfo?.App?.Id}-nav", $"{GameInfo?.App?.Title} (App Tab, Top Bar)", appId: GameInfo?.App?.Id);
                    // Only reached when the desktop main window is a MainWindow with a selection
                    // manager; otherwise selection stays local to the bar.
                    mainWindow.GameSelectionManager.SelectGameAsync(GameInfo);
                }
            }

            // Navigate to the app's game launching panel
            GameLauncher.Services.Navigation.NavigationService.Instance.NavigateTo(GameLauncher.Services.Navigation.NavigationPage.PatchAndNews);
        }
    }

    protected virtual void OnGameControlSelected(GameControlEventArgs e)
    {
        GameControlSelected?.Invoke(this, e);
    }

    protected virtual void OnIconLoaded()
    {
        GameLauncher.App.LogErrorToFile($"[GameIconControl] OnIconLoaded event fired for {GameInfo?.App?.Title}");
        IconLoaded?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Start drag and drop
    /// </summary>
    /// <param name="e"></param>
    public async void StartDrag(PointerEventArgs e)
    {
        // Without app data there is no payload worth dragging, so no drag session starts.
        if (GameInfo == null) return;

        var dataObject = new DataObject();
        // Two keys are stored: the control itself, which drop targets check for, and its AppInfo
        // for consumers that only need the data.
        dataObject.Set("AppIconControl", this);
        dataObject.Set("AppInfo", GameInfo);

        // Awaiting lets the pointer handler return while the platform runs the drag session until
        // the drop or cancel.
        var result = await DragDrop.DoDragDrop(e, dataObject, DragDropEffects.Move);
    }

    private void OnDragOverHandler(object? sender, DragEventArgs e)
    {
        // Only payloads from another icon are accepted, as Move; anything else is refused, yet
        // DragOverItem is raised in both cases so the owner can react.
        if (e.Data.Contains("AppIconControl"))
        {
            e.DragEffects = DragDropEffects.Move;
            // Visual feedback: transparent on hover
            Root.Opacity = 0.5;
        }
        else
        {
            e.DragEffects = DragDropEffects.None;
        }
        DragOverItem?.Invoke(this, e);
    }

    private void OnDragLeaveHandler(object? sender, DragEventArgs e)
    {
        // Undoes the half-transparent hover feedback when the drag moves away without dropping.
        Root.Opacity = 1;
    }

    private void OnDropHandler(object? sender, DragEventArgs e)
    {
        // Restores full opacity before notifying listeners, since no DragLeave follows a drop.
        Root.Opacity = 1;
        DroppedOnItem?.Invoke(this, e);
    }
}
