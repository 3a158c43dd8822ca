/*
 * Draws a circular progress indicator whose six styled properties (value, height, width, stroke
 * width and two brushes) are mirrored into a view model that serves as the control's DataContext,
 * so the markup binds to the view model rather than the control. Values reach the view model by
 * two paths: the CLR setters write both the styled property and the view model, and
 * OnPropertyChanged copies changes made any other way, such as bindings or styles.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using GameLauncher.ViewModels.UI;

namespace GameLauncher.Controls;

public partial class CircleProgressBar : UserControl
{
    /// <summary>
    /// Created once in the constructor and never replaced; the same instance is exposed through
    /// ViewModel.
    /// </summary>
    private readonly CircleProgressBarViewModel _viewModel;

    // Stores the value
    public static readonly StyledProperty<int> ValueProperty =
        AvaloniaProperty.Register<CircleProgressBar, int>(
            nameof(Value),
            defaultValue: 50,
            defaultBindingMode: Avalonia.Data.BindingMode.OneWay);

    /// <summary>
    /// Registered on this control as an int, separate from the inherited layout Height; defaults to
    /// 150.
    /// </summary>
    public static readonly StyledProperty<int> HeightProperty =
        AvaloniaProperty.Register<CircleProgressBar, int>(
            nameof(Height),
            defaultValue: 150,
            defaultBindingMode: Avalonia.Data.BindingMode.OneWay);

    public static readonly StyledProperty<int> WidthProperty = AvaloniaProperty.Register<CircleProgressBar, int>(
        nameof(Width),
        defaultValue: 150,
        defaultBindingMode: Avalonia.Data.BindingMode.OneWay);

    /// <summary>
    /// Thickness of the ring's stroke, defaulting to 10.
    /// </summary>
    public static readonly StyledProperty<int> StrokeWidthProperty =
        AvaloniaProperty.Register<CircleProgressBar, int>(
            nameof(StrokeWidth),
            defaultValue: 10,
            defaultBindingMode: Avalonia.Data.BindingMode.OneWay);

    /// <summary>
    /// Has no default, so it stays null until a brush is assigned.
    /// </summary>
    public static readonly StyledProperty<IBrush?> BackgroundProperty =
        AvaloniaProperty.Register<CircleProgressBar, IBrush?>(
            nameof(Background),
            defaultBindingMode: Avalonia.Data.BindingMode.OneWay);

    public static readonly StyledProperty<IBrush?> ForegroundProperty =
        AvaloniaProperty.Register<CircleProgressBar, IBrush?>(
            nameof(Foreground),
            defaultBindingMode: Avalonia.Data.BindingMode.OneWay);

    /// <summary>
    /// The same instance used as DataContext, letting outside code read the mirrored values.
    /// </summary>
    public CircleProgressBarViewModel ViewModel => _viewModel;

    public CircleProgressBar()
    {
        InitializeComponent();
        // The registered defaults (50, 150, 150, 10) are not copied here, so the view model keeps
        // its own initial values until a property changes.
        _viewModel = new CircleProgressBarViewModel();
        // Markup bindings resolve against the view model only from this point on.
        DataContext = _viewModel;
    }

    public int Value
    {
        get => GetValue(ValueProperty);
        set
        {
            SetValue(ValueProperty, value);
            // SetValue also raises OnPropertyChanged, which writes this same value to the view
            // model again.
            _viewModel.Value = value;
        }
    }

    public int Height
    {
        get => GetValue(HeightProperty);
        set
        {
            SetValue(HeightProperty, value);
            _viewModel.Height = value;
        }
    }

    public int Width
    {
        get => GetValue(WidthProperty);
        set
        {
            SetValue(WidthProperty, value);
            _viewModel.Width = value;
        }
    }

    public int StrokeWidth
    {
        get => GetValue(StrokeWidthProperty);
        set
        {
            SetValue(StrokeWidthProperty, value);
            _viewModel.StrokeWidth = value;
        }
    }

    public IBrush Background
    {
        get => GetValue(BackgroundProperty);
        set
        {
            SetValue(BackgroundProperty, value);
            _viewModel.Background = value;
        }
    }

    public IBrush Foreground
    {
        get => GetValue(ForegroundProperty);
        set
        {
            SetValue(ForegroundProperty, value);
            _viewModel.Foreground = value;
        }
    }

    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
    {
        // The base call runs first so Avalonia's own change handling completes before mirroring.
        base.OnPropertyChanged(change);

        // Only these six properties are mirrored; others pass through untouched. For example, a
        // binding that sets Value to 75 arrives here and sets _viewModel.Value to 75.
        if (change.Property == ValueProperty)
        {
            _viewModel.Value = change.GetNewValue<int>();
        }
        else if (change.Property == HeightProperty)
        {
            _viewModel.Height = change.GetNewValue<int>();
        }
        else if (change.Property == WidthProperty)
        {
            _viewModel.Width = change.GetNewValue<int>();
        }
        else if (change.Property == StrokeWidthProperty)
        {
            _viewModel.StrokeWidth = change.GetNewValue<int>();
        }
        else if (change.Property == BackgroundProperty)
        {
            // The brush may be null because the property is declared nullable.
            _viewModel.Background = change.GetNewValue<IBrush>();
        }
        else if (change.Property == ForegroundProperty)
        {
            _viewModel.Foreground = change.GetNewValue<IBrush>();
        }
    }
}
