using Avalonia.Controls;
using Avalonia.Input;
using Projektanker.Icons.Avalonia;
using System.Drawing;
using Avalonia;
using Avalonia.Media;

namespace GameLauncher.Views.UI;
using App = global::GameLauncher.App;

public partial class DropDownMenuItem : UserControl
{
    // Avalonia Styled Properties for direct XAML binding
    public static readonly StyledProperty<string?> TextProperty =
        AvaloniaProperty.Register<DropDownMenuItem, string?>(nameof(Text), string.Empty);
    /// <summary>
    /// Defaults to an empty string, not null, so the bound icon starts empty when unset.
    /// </summary>
    public static readonly StyledProperty<string?> IconProperty =
        AvaloniaProperty.Register<DropDownMenuItem, string?>(nameof(Icon), string.Empty);

    /// <summary>
    /// Reads and writes go through GetValue/SetValue so the markup bindings and PropertyChanged see
    /// each change.
    /// </summary>
    public string? Text
    {
        get => GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public string? Icon
    {
        get => GetValue(IconProperty);
        set => SetValue(IconProperty, value);
    }

    public DropDownMenuItem()
    {
        InitializeComponent();

        // Set DataContext to self for direct property binding in XAML
        DataContext = this;

        // Subscribe to property changes
        PropertyChanged += OnPropertyChanged;

        // Trace presses on this item to the error log
        PointerPressed += (s, e) => App.LogErrorToFile($"[DropDownMenuItem] PointerPressed on item: {Text}");

        // Trace hovers over this item to the error log
        PointerEntered += (s, e) => App.LogErrorToFile($"[DropDownMenuItem] PointerEntered on item: {Text}");
    }

    /// <summary>
    /// PropertyChanged fires for every styled property on this control, so only Icon changes are
    /// acted on.
    /// </summary>
    private void OnPropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
    {
        // Update icon visibility when Icon property changes
        if (e.Property == IconProperty)
        {
            UpdateIconVisibility();
        }
    }

    private void UpdateIconVisibility()
    {
    }
}
