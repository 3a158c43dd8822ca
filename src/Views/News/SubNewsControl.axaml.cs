/*
 * Code-behind for a sub-news card. It creates its own SubNewsViewModel in the constructor and
 * makes it the DataContext. Once the control is loaded, it passes each named Image element to the
 * view model so the view model can put pictures into them. Pointer handlers send presses to the
 * view model and dim the hovered grid while the view model reports that it is interactable.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using GameLauncher.ViewModels.News;

namespace GameLauncher.Views.News;
using App = global::GameLauncher.App;

public partial class SubNewsControl : UserControl
{
    /// <summary>
    /// Backing field read by the pointer handlers through null-conditional calls, so pointer events
    /// that arrive while it is null do nothing.
    /// </summary>
    private SubNewsViewModel? _viewModel;

    // Properties to access image controls from code-behind
    public Image SubNewsImageControl => Image;
    public Image SubNewsImageWideControl => ImageWide;
    public Image SubNewsImageBannerControl => ImageBanner;
    public Image SubNewsIconControl => IconImage;
    public Image SubNewsCardIconControl => CardIconImage;
    public Image SubNewsWideIconControl => WideIconImage;

    public SubNewsViewModel? ViewModel
    {
        get => _viewModel;
        set
        {
            App.LogErrorToFile($"SubNewsControl: Setting ViewModel - value is null: {value == null}");
            _viewModel = value;
            // The DataContext is kept equal to the view model, so bindings follow whatever is
            // assigned here, and assigning null clears both.
            DataContext = value;
            if (_viewModel != null)
            {
                App.LogErrorToFile("SubNewsControl: ViewModel set successfully");
            }
        }
    }

    public SubNewsControl()
    {
        // InitializeComponent loads the XAML and fills the named element fields that the Loaded
        // handler and the image properties read.
        InitializeComponent();
        // Create ViewModel immediately in constructor, don't wait for Loaded
        // This ensures the ViewModel is available right away
        ViewModel = new SubNewsViewModel();
        App.LogErrorToFile($"SubNewsControl: Constructor called - ViewModel created: {ViewModel != null}");

        // Connect image controls once the control is loaded
        Loaded += (_, _) =>
        {
            // Loaded runs each time the control is attached to the visual tree, so these Set calls
            // can repeat with the same controls. Only a missing main Image is logged as a warning;
            // the other elements are skipped silently.
            if (ViewModel != null && Image != null)
            {
                ViewModel.SetImageControl(Image);
                App.LogErrorToFile("SubNewsControl: Image control connected to ViewModel");
            }
            else
            {
                App.LogErrorToFile($"SubNewsControl: WARNING - Failed to connect Image control. ViewModel: {ViewModel != null}, Image: {Image != null}");
            }

            if (ViewModel != null && ImageWide != null)
            {
                ViewModel.SetWideImageControl(ImageWide);
                App.LogErrorToFile("SubNewsControl: ImageWide control connected to ViewModel");
            }

            if (ViewModel != null && ImageBanner != null)
            {
                ViewModel.SetBannerImageControl(ImageBanner);
                App.LogErrorToFile("SubNewsControl: ImageBanner control connected to ViewModel");
            }

            if (ViewModel != null && IconImage != null)
            {
                ViewModel.SetBannerIconControl(IconImage);
                App.LogErrorToFile("SubNewsControl: IconImage control connected to ViewModel");
            }
            if (ViewModel != null && CardIconImage != null)
            {
                ViewModel.SetCardIconControl(CardIconImage);
            }
            if (ViewModel != null && WideIconImage != null)
            {
                ViewModel.SetWideIconControl(WideIconImage);
            }
        };
    }

    private void OnSubNewsPressed(object? sender, Avalonia.Input.PointerPressedEventArgs e)
    {
        // When no view model is set, the press is ignored but still propagates.
        _viewModel?.HandleInteraction();
        // Don't mark as handled - allow propagation so button can also handle it
    }

    private void OnBannerButtonPressed(object? sender, Avalonia.Input.PointerPressedEventArgs e)
    {
        _viewModel?.HandleBannerButtonInteraction();
        // Mark as handled to prevent double navigation (button handles it, but this is safe)
        e.Handled = true;
    }

    private void OnSubNewsPointerEntered(object? sender, Avalonia.Input.PointerEventArgs e)
    {
        // The grid is dimmed only when IsInteractable is exactly true. The exit handler restores
        // full opacity without checking the view model, so a grid dimmed earlier recovers even if
        // the view model has since become non-interactable.
        if (_viewModel?.IsInteractable == true && sender is Grid grid)
        {
            grid.Opacity = 0.85;
        }
    }

    private void OnSubNewsPointerExited(object? sender, Avalonia.Input.PointerEventArgs e)
    {
        if (sender is Grid grid)
        {
            grid.Opacity = 1.0;
        }
    }

    /// <summary>
    /// Load image directly into control - simple static method
    /// </summary>
    public static void LoadImageDirect(Image imageControl, Avalonia.Media.Imaging.Bitmap bitmap)
    {
        // A null bitmap leaves the control's current Source in place rather than clearing it.
        if (imageControl != null && bitmap != null)
        {
            imageControl.Source = bitmap;
        }
    }
}
