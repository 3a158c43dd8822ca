/*
 * Builds the visuals for slideshow navigation indicators: a horizontal panel template for laying
 * them out, and a data template that makes one indicator per item. Each indicator's width and its
 * inner progress bar's width are bound to values on the DataContext of the element named
 * SlideShow_NavigationIndicators. The bar is shown only while its ListBoxItem is selected.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media.Immutable;

namespace GameLauncher.Views.News;

public partial class NewsSlideshowControl : UserControl
{
    private static readonly ITemplate<Panel?> NavigationIndicatorsPanelTemplate =
        new FuncTemplate<Panel?>(() => new StackPanel
        {
            Orientation = Orientation.Horizontal,
        });

    private IDataTemplate CreateNavigationIndicatorTemplate()
    {
        // Both lambda arguments are ignored, so every item gets an identical, freshly built
        // indicator whatever its data.
        return new FuncDataTemplate<object>((_, _) => BuildNavigationIndicator());
    }

    private Control BuildNavigationIndicator()
    {
        // Both width bindings share this weak reference to the control's name scope, which lets
        // them resolve the named element without keeping the scope alive.
        var nameScope = new WeakReference<INameScope?>(NameScope.GetNameScope(this));

        var indicator = new Grid
        {
            Height = 4d,
            Margin = new Thickness(4d, 0d, 4d, 0d),
        };
        indicator.Bind(Layoutable.WidthProperty, new Binding("DataContext.IndicatorWidth")
        {
            ElementName = "SlideShow_NavigationIndicators",
            NameScope = nameScope,
        });

        var progressBar = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Stretch,
            Background = new ImmutableSolidColorBrush(0xFFFFFFFFu),
            CornerRadius = new CornerRadius(1d, 0d, 0d, 1d),
        };
        progressBar.Bind(Layoutable.WidthProperty, new Binding("DataContext.ProgressBarWidth")
        {
            ElementName = "SlideShow_NavigationIndicators",
            NameScope = nameScope,
        });
        // The binding walks up to the nearest ListBoxItem ancestor, so only the selected item's
        // bar is visible.
        progressBar.Bind(Visual.IsVisibleProperty, new Binding("IsSelected")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(ListBoxItem),
            },
        });

        // The transparent frame draws the faint outline, and ClipToBounds cuts off any part of the
        // bar that extends past its rounded edges.
        var frame = new Border
        {
            Background = new ImmutableSolidColorBrush(0x00FFFFFFu),
            BorderBrush = new ImmutableSolidColorBrush(0x66FFFFFFu),
            BorderThickness = new Thickness(1d, 1d, 1d, 1d),
            CornerRadius = new CornerRadius(2d, 2d, 2d, 2d),
            Cursor = new Cursor(StandardCursorType.Hand),
            ClipToBounds = true,
            Child = progressBar,
        };
        frame.Classes.Add("NavigationIndicator");

        indicator.Children.Add(frame);
        return indicator;
    }
}
