/*
 * Draws one line of text with an optional outline, as an Avalonia control. Its styled properties
 * hold the text, the fill and stroke brushes, the font, the trimming and a width limit, and
 * changing any of them triggers a new layout and redraw. MeasureOverride and Render each build
 * their own FormattedText through CreateFormattedText, with a width limit from
 * GetAvailableTextWidth. Both pad the text by the effective stroke thickness on every side so the
 * outline has room. When the stroke is shown, the glyph outline is stroked first and the filled
 * text is drawn over it at the same origin.
 */
using System;
using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

namespace GameLauncher.Controls;

public class OutlinedTextBlock : Control
{
    public static readonly StyledProperty<string> TextProperty =
        AvaloniaProperty.Register<OutlinedTextBlock, string>(nameof(Text));

    public static readonly StyledProperty<IBrush?> TextForegroundProperty =
        AvaloniaProperty.Register<OutlinedTextBlock, IBrush?>(nameof(TextForeground), Brushes.White);

    public static readonly StyledProperty<IBrush?> StrokeBrushProperty =
        AvaloniaProperty.Register<OutlinedTextBlock, IBrush?>(nameof(StrokeBrush), Brushes.Black);

    public static readonly StyledProperty<double> StrokeThicknessProperty =
        AvaloniaProperty.Register<OutlinedTextBlock, double>(nameof(StrokeThickness), 1);

    public static readonly StyledProperty<bool> IsStrokeVisibleProperty =
        AvaloniaProperty.Register<OutlinedTextBlock, bool>(nameof(IsStrokeVisible), false);

    public static readonly StyledProperty<FontFamily> TextFontFamilyProperty =
        AvaloniaProperty.Register<OutlinedTextBlock, FontFamily>(nameof(TextFontFamily), FontFamily.Default);

    public static readonly StyledProperty<double> TextFontSizeProperty =
        AvaloniaProperty.Register<OutlinedTextBlock, double>(nameof(TextFontSize), 12);

    public static readonly StyledProperty<FontWeight> TextFontWeightProperty =
        AvaloniaProperty.Register<OutlinedTextBlock, FontWeight>(nameof(TextFontWeight), FontWeight.Normal);

    public static readonly StyledProperty<TextTrimming> TextTrimmingProperty =
        AvaloniaProperty.Register<OutlinedTextBlock, TextTrimming>(nameof(TextTrimming), TextTrimming.None);

    /// <summary>
    /// Defaults to infinity, which puts no limit on the text width; GetAvailableTextWidth also
    /// treats NaN and non-positive values as unlimited.
    /// </summary>
    public static readonly StyledProperty<double> MaxTextWidthProperty =
        AvaloniaProperty.Register<OutlinedTextBlock, double>(
            nameof(MaxTextWidth),
            double.PositiveInfinity);

    public OutlinedTextBlock()
    {
        // Drawing that runs past the control's bounds stays visible instead of being cut off.
        ClipToBounds = false;
    }

    public string Text
    {
        get => GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public IBrush? TextForeground
    {
        get => GetValue(TextForegroundProperty);
        set => SetValue(TextForegroundProperty, value);
    }

    public IBrush? StrokeBrush
    {
        get => GetValue(StrokeBrushProperty);
        set => SetValue(StrokeBrushProperty, value);
    }

    public double StrokeThickness
    {
        get => GetValue(StrokeThicknessProperty);
        set => SetValue(StrokeThicknessProperty, value);
    }

    public bool IsStrokeVisible
    {
        get => GetValue(IsStrokeVisibleProperty);
        set => SetValue(IsStrokeVisibleProperty, value);
    }

    public FontFamily TextFontFamily
    {
        get => GetValue(TextFontFamilyProperty);
        set => SetValue(TextFontFamilyProperty, value);
    }

    public double TextFontSize
    {
        get => GetValue(TextFontSizeProperty);
        set => SetValue(TextFontSizeProperty, value);
    }

    public FontWeight TextFontWeight
    {
        get => GetValue(TextFontWeightProperty);
        set => SetValue(TextFontWeightProperty, value);
    }

    public TextTrimming TextTrimming
    {
        get => GetValue(TextTrimmingProperty);
        set => SetValue(TextTrimmingProperty, value);
    }

    /// <summary>
    /// Maximum width available for the rendered text. Values less than or equal to zero
    /// leave the text unconstrained.
    /// </summary>
    public double MaxTextWidth
    {
        get => GetValue(MaxTextWidthProperty);
        set => SetValue(MaxTextWidthProperty, value);
    }

    public override void Render(DrawingContext context)
    {
        base.Render(context);

        // Empty or null text draws nothing, which matches the zero size MeasureOverride reports
        // for it.
        if (string.IsNullOrEmpty(Text))
        {
            return;
        }

        var effectiveStrokeThickness = GetEffectiveStrokeThickness();
        var formattedText = CreateFormattedText(GetAvailableTextWidth(Bounds.Width, effectiveStrokeThickness));
        // The pen is centred on the glyph outline, so it reaches half its thickness outside the
        // glyphs. Offsetting by the full thickness keeps that part inside the padding
        // MeasureOverride adds.
        var origin = new Point(effectiveStrokeThickness, effectiveStrokeThickness);
        // The outline is drawn before the text, so the fill covers the inner half of the stroke.
        if (IsStrokeVisible && effectiveStrokeThickness > 0 && StrokeBrush is not null)
        {
            var outline = formattedText.BuildGeometry(origin);
            if (outline is not null)
            {
                // A null brush strokes the outline geometry without filling it; the fill comes
                // from DrawText below.
                context.DrawGeometry(
                    null,
                    new Pen(StrokeBrush, effectiveStrokeThickness),
                    outline);
            }
        }

        context.DrawText(formattedText, origin);
    }

    protected override Size MeasureOverride(Size availableSize)
    {
        if (string.IsNullOrEmpty(Text))
        {
            return default;
        }

        var effectiveStrokeThickness = GetEffectiveStrokeThickness();
        var formattedText = CreateFormattedText(GetAvailableTextWidth(availableSize.Width, effectiveStrokeThickness));
        // Adds the stroke padding on both sides and rounds up. For example, text 50.3 wide and 16
        // high with thickness 2 gives ceil(54.3) = 55 by ceil(20) = 20.
        return new Size(
            Math.Ceiling(formattedText.Width + effectiveStrokeThickness * 2),
            Math.Ceiling(formattedText.Height + effectiveStrokeThickness * 2));
    }

    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
    {
        base.OnPropertyChanged(change);

        if (change.Property == TextProperty ||
            change.Property == TextForegroundProperty ||
            change.Property == StrokeBrushProperty ||
            change.Property == StrokeThicknessProperty ||
            change.Property == IsStrokeVisibleProperty ||
            change.Property == TextFontFamilyProperty ||
            change.Property == TextFontSizeProperty ||
            change.Property == TextFontWeightProperty ||
            change.Property == TextTrimmingProperty ||
            change.Property == MaxTextWidthProperty)
        {
            // Every listed property can change both the size and the drawing, so both layout and
            // rendering are invalidated.
            InvalidateMeasure();
            InvalidateVisual();
        }
    }

    private FormattedText CreateFormattedText(double maxTextWidth)
    {
        // The style is always Normal; no property selects italic.
        var typeface = new Typeface(TextFontFamily, FontStyle.Normal, TextFontWeight);
        // The font size is clamped to at least 1. MaxLineCount 1 keeps the text on a single line,
        // so text that is too wide is trimmed rather than wrapped.
        var formattedText = new FormattedText(
            Text ?? string.Empty,
            CultureInfo.CurrentUICulture,
            FlowDirection.LeftToRight,
            typeface,
            Math.Max(1, TextFontSize),
            TextForeground)
        {
            MaxLineCount = 1,
            Trimming = TextTrimming
        };

        // An infinite or non-positive width leaves the text unconstrained. A result of 0, which
        // GetAvailableTextWidth returns when the space is no wider than the stroke padding, is
        // therefore also unconstrained.
        if (maxTextWidth > 0 && !double.IsInfinity(maxTextWidth))
        {
            formattedText.MaxTextWidth = maxTextWidth;
        }

        return formattedText;
    }

    /// <summary>
    /// Returns the smaller of MaxTextWidth and the available width minus the stroke padding on both
    /// sides. For example, MaxTextWidth 0 becomes infinity; with an available width of 100 and a
    /// stroke of 3 the result is min(infinity, 94) = 94. With an infinite available width, the
    /// property value alone is returned.
    /// </summary>
    private double GetAvailableTextWidth(double availableWidth, double strokeThickness)
    {
        var propertyMaxWidth = MaxTextWidth;
        if (double.IsNaN(propertyMaxWidth) || propertyMaxWidth <= 0)
        {
            propertyMaxWidth = double.PositiveInfinity;
        }

        if (!double.IsInfinity(availableWidth))
        {
            propertyMaxWidth = Math.Min(propertyMaxWidth, Math.Max(0, availableWidth - strokeThickness * 2));
        }

        return propertyMaxWidth;
    }

    /// <summary>
    /// A hidden stroke counts as zero thickness, so measuring and rendering add no padding. A
    /// negative StrokeThickness is clamped to 0.
    /// </summary>
    private double GetEffectiveStrokeThickness()
    {
        if (!IsStrokeVisible)
        {
            return 0;
        }

        return Math.Max(0, StrokeThickness);
    }
}
