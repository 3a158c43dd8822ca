using System;
using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.VisualTree;
using GameLauncher.Converters;

namespace GameLauncher.Controls;

public partial class GlassMorphism : UserControl
{
    
    // Styled Property for the tint color
    public static readonly StyledProperty<Color> TintColorProperty =
        AvaloniaProperty.Register<GlassMorphism, Color>(nameof(TintColor), Colors.Black);

    public Color TintColor
    {
        get => GetValue(TintColorProperty);
        set => SetValue(TintColorProperty, value);
    }

    // Styled Property for the tint opacity
    public static readonly StyledProperty<double> TintOpacityProperty =
        AvaloniaProperty.Register<GlassMorphism, double>(nameof(TintOpacity), 1);

    public double TintOpacity
    {
        get => GetValue(TintOpacityProperty);
        set => SetValue(TintOpacityProperty, value);
    }

    // Styled Property for the material opacity
    public static readonly StyledProperty<double> MaterialOpacityProperty =
        AvaloniaProperty.Register<GlassMorphism, double>(nameof(MaterialOpacity), 0.65);

    public double MaterialOpacity
    {
        get => GetValue(MaterialOpacityProperty);
        set => SetValue(MaterialOpacityProperty, value);
    }

    // Styled Property for the overlay color
    public static readonly StyledProperty<Color> OverlayColorProperty =
        AvaloniaProperty.Register<GlassMorphism, Color>(nameof(OverlayColor), Color.Parse("#000000"));

    public Color OverlayColor
    {
        get => GetValue(OverlayColorProperty);
        set => SetValue(OverlayColorProperty, value);
    }

    // Styled Property for the overlay opacity
    public static readonly StyledProperty<double> OverlayOpacityProperty =
        AvaloniaProperty.Register<GlassMorphism, double>(nameof(OverlayOpacity), 0.7);

    public double OverlayOpacity
    {
        get => GetValue(OverlayOpacityProperty);
        set => SetValue(OverlayOpacityProperty, value);
    }

    // Styled Property for CornerRadius
    public static readonly StyledProperty<CornerRadius> CornerRadiusProperty =
        AvaloniaProperty.Register<GlassMorphism, CornerRadius>(nameof(CornerRadius), new CornerRadius(0));

    public CornerRadius CornerRadius
    {
        get => GetValue(CornerRadiusProperty);
        set => SetValue(CornerRadiusProperty, value);
    }

    // Styled Property for IsHitTestVisible
    public static readonly StyledProperty<bool> IsHitTestVisibleProperty =
        AvaloniaProperty.Register<GlassMorphism, bool>(nameof(IsHitTestVisible), false);

    public bool IsHitTestVisible
    {
        get => GetValue(IsHitTestVisibleProperty);
        set => SetValue(IsHitTestVisibleProperty, value);
    }

    // Content Property - Make ContentPresenter's Content a styled property
    public static readonly StyledProperty<object?> ContentProperty =
        AvaloniaProperty.Register<GlassMorphism, object?>(nameof(Content));

    public object? Content
    {
        get => GetValue(ContentProperty);
        set => SetValue(ContentProperty, value);
    }

    // Blur Source Image Property - Takes an IImage to blur from an external source
    public static readonly StyledProperty<IImage?> BlurSourceImageProperty =
        AvaloniaProperty.Register<GlassMorphism, IImage?>(nameof(BlurSourceImage));

    public IImage? BlurSourceImage
    {
        get => GetValue(BlurSourceImageProperty);
        set => SetValue(BlurSourceImageProperty, value);
    }

    // Source Control Property - External control to capture for blur effect
    public static readonly StyledProperty<Control> SourceControlProperty =
        AvaloniaProperty.Register<GlassMorphism, Control>(
            nameof(SourceControl),
            coerce: OnSourceControlChanged);

    /// <summary>
    /// Coerce callback used only to cache the new control in _sourceControl; the value is returned
    /// unchanged. A null control leaves UpdateImageOffset returning early.
    /// </summary>
    private static Control OnSourceControlChanged(AvaloniaObject obj, Control value)
    {
        if (obj is GlassMorphism glass)
        {
            glass._sourceControl = value;
        }
        return value;
    }

    public Control SourceControl
    {
        get => GetValue(SourceControlProperty);
        set => SetValue(SourceControlProperty, value);
    }

    // Image offset for blur positioning
    public static readonly StyledProperty<double> ImageOffsetXProperty =
        AvaloniaProperty.Register<GlassMorphism, double>(nameof(ImageOffsetX), 0);

    public double ImageOffsetX
    {
        get => GetValue(ImageOffsetXProperty);
        set => SetValue(ImageOffsetXProperty, value);
    }

    public static readonly StyledProperty<double> ImageOffsetYProperty =
        AvaloniaProperty.Register<GlassMorphism, double>(nameof(ImageOffsetY), 0);

    public double ImageOffsetY
    {
        get => GetValue(ImageOffsetYProperty);
        set => SetValue(ImageOffsetYProperty, value);
    }

    public static readonly StyledProperty<double> ImageOffsetYAdjustmentProperty =
        AvaloniaProperty.Register<GlassMorphism, double>(nameof(ImageOffsetYAdjustment), 0);

    public double ImageOffsetYAdjustment
    {
        get => GetValue(ImageOffsetYAdjustmentProperty);
        set => SetValue(ImageOffsetYAdjustmentProperty, value);
    }

    private Control? _sourceControl;
    Image? _blurredImageElement;
    
    public GlassMorphism()
    {
        InitializeComponent();
        // Runs after every layout pass, including those caused by the size and offset writes
        // below, so UpdateImageOffset must stay cheap and give the same values once layout
        // settles.
        LayoutUpdated += OnLayoutUpdated;
        AttachedToVisualTree += OnAttachedToVisualTree;
    }

    private void OnAttachedToVisualTree(object? sender, VisualTreeAttachmentEventArgs e)
    {
        // The named Image is looked up only here; until then UpdateImageOffset returns early.
        _blurredImageElement = this.FindControl<Image>("BlurredImage");
        UpdateImageOffset();
    }

    private void OnLayoutUpdated(object? sender, EventArgs e)
    {
        UpdateImageOffset();
    }

    /// <summary>
    /// Lines the blurred copy up under the source control. Example: source origin at (100, 40) in
    /// this control and size 800x450 gives an offset of (70, 10 + ImageOffsetYAdjustment) and an
    /// image of 860x510.
    /// </summary>
    private void UpdateImageOffset()
    {
        if (_sourceControl == null || _blurredImageElement == null)
        {
            return;
        }

        try
        {
            // Check if both controls are attached to visual tree on the same window
            var sourceRoot = _sourceControl.GetVisualRoot();
            var targetRoot = this.GetVisualRoot();
            
            // A transform between controls is only meaningful when they share one visual root, as
            // in the same window.
            if (sourceRoot == null || targetRoot == null || sourceRoot != targetRoot)
            {
                return;
            }
            
            // Check for invalid bounds (can be NaN or 0 when control isn't laid out)
            if (_sourceControl.Bounds.Width.Equals(double.NaN) || 
                _sourceControl.Bounds.Height.Equals(double.NaN) ||
                this.Bounds.Width.Equals(double.NaN) || 
                this.Bounds.Height.Equals(double.NaN))
            {
                // Equals is used because NaN == NaN is false, while double.Equals treats NaN as
                // equal to itself.
                return;
            }

            // Ensure bounds are positive before calculations
            if (_sourceControl.Bounds.Width <= 0 || _sourceControl.Bounds.Height <= 0 ||
                this.Bounds.Width <= 0 || this.Bounds.Height <= 0)
            {
                return;
            }

            // Maps source coordinates into this control's space; the origin becomes negative when
            // the source starts left of or above the panel.
            var transform = _sourceControl.TransformToVisual(this);
            
            // Null when the two controls have no common ancestor.
            if (transform.HasValue)
            {
                // Get the position where SourceControl appears within GlassMorphism
                var position = transform.Value.Transform(new Point(0, 0));
                
                // Set the offset to shift the blurred image
                // Subtract the blur margin so the blurred edges extend past the visible area
                ImageOffsetX = position.X - 30; // Compensate for the blur margin
                // The adjustment applies to Y only, after the blur margin is removed.
                ImageOffsetY = position.Y - 30 + ImageOffsetYAdjustment;

                // Also adjust the image size to match the overlay area
                if (_blurredImageElement != null)
                {
                    // The 60 is twice the 30 used in the offsets, which matches the BlurEffect
                    // radius in the XAML. These three values must change together, or the blurred
                    // edges drift out of line.
                    _blurredImageElement.Width = _sourceControl.Bounds.Width + 60; // Add blur margin on both sides
                    _blurredImageElement.Height = _sourceControl.Bounds.Height + 60;
                }
            }
        }
        catch
        {
            // Ignore transform errors during initialization
        }
    }
}
