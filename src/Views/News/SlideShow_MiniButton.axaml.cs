/*
 * A small control with four styled properties that copies two of them into a view model and raises
 * ButtonClicked on a pointer press. Changes to IsActive and ButtonWidth are pushed into the
 * SlideShow_MiniButtonViewModel found in DataContext. Index and ButtonHeight are never forwarded,
 * and nothing is forwarded when DataContext holds another type.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using GameLauncher.ViewModels.News;

namespace GameLauncher.Views.News;

public partial class SlideShow_MiniButton : UserControl
{
    public static readonly StyledProperty<int> IndexProperty =
        AvaloniaProperty.Register<SlideShow_MiniButton, int>(nameof(Index), 0);

    public static readonly StyledProperty<bool> IsActiveProperty =
        AvaloniaProperty.Register<SlideShow_MiniButton, bool>(nameof(IsActive), false);

    public static readonly StyledProperty<double> ButtonWidthProperty =
        AvaloniaProperty.Register<SlideShow_MiniButton, double>(nameof(ButtonWidth), 100d);

    public static readonly StyledProperty<double> ButtonHeightProperty =
        AvaloniaProperty.Register<SlideShow_MiniButton, double>(nameof(ButtonHeight), 15d);

    public int Index
    {
        get => GetValue(IndexProperty);
        set => SetValue(IndexProperty, value);
    }

    public bool IsActive
    {
        get => GetValue(IsActiveProperty);
        set => SetValue(IsActiveProperty, value);
    }

    public double ButtonWidth
    {
        get => GetValue(ButtonWidthProperty);
        set => SetValue(ButtonWidthProperty, value);
    }

    public double ButtonHeight
    {
        get => GetValue(ButtonHeightProperty);
        set => SetValue(ButtonHeightProperty, value);
    }

    /// <summary>
    /// This is null when DataContext is null or of another type, and the property handler checks
    /// for that before forwarding.
    /// </summary>
    public SlideShow_MiniButtonViewModel? ViewModel => DataContext as SlideShow_MiniButtonViewModel;

    public event EventHandler<PointerPressedEventArgs>? ButtonClicked;

    public SlideShow_MiniButton()
    {
        InitializeComponent();
        // The control subscribes to its own PropertyChanged, so every styled property change
        // passes through OnPropertyChanged.
        PropertyChanged += OnPropertyChanged;
    }

    private void OnPropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
    {
        // The early return is there because a single change event concerns only one property, so
        // the width check below cannot also match.
        if (e.Property == IsActiveProperty && ViewModel != null)
        {
            ViewModel.IsActive = IsActive;
            return;
        }

        if (e.Property == ButtonWidthProperty && ViewModel != null)
        {
            ViewModel.ButtonWidth = ButtonWidth;
        }
    }

    private void Rectangle_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        // The original pointer event args are passed on unchanged, with this control as the
        // sender.
        ButtonClicked?.Invoke(this, e);
    }
}
