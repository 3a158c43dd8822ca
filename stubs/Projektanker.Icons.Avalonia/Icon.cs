// Stand-in for Projektanker.Icons.Avalonia's Icon control (NuGet package not served here): draws the glyph
// that the registered providers give for Value, in the control's Foreground and FontSize.
using System.Globalization;
using Avalonia;
using Avalonia.Controls.Primitives;
using Avalonia.Media;

[assembly: Avalonia.Metadata.XmlnsDefinition("https://github.com/projektanker/icons.avalonia", "Projektanker.Icons.Avalonia")]

namespace Projektanker.Icons.Avalonia;

public class Icon : TemplatedControl
{
    public static readonly StyledProperty<string?> ValueProperty =
        AvaloniaProperty.Register<Icon, string?>(nameof(Value));

    private FormattedText? _text;

    static Icon()
    {
        AffectsMeasure<Icon>(ValueProperty, FontSizeProperty);
        AffectsRender<Icon>(ValueProperty, FontSizeProperty, ForegroundProperty);
    }

    public string? Value
    {
        get => GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    protected override Size MeasureOverride(Size availableSize)
    {
        var glyph = IconProvider.Current.GetGlyph(Value);
        _text = glyph == null ? null : new FormattedText(glyph.Text, CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
            new Typeface(glyph.FontFamily, FontStyle.Normal, glyph.FontWeight), FontSize, Foreground);
        // FontAwesome glyphs fill one em in height; the width is the glyph's advance.
        return _text == null ? default : new Size(_text.WidthIncludingTrailingWhitespace, FontSize);
    }

    public override void Render(DrawingContext context)
    {
        if (_text == null || Foreground is not { } foreground) return;
        _text.SetForegroundBrush(foreground);
        var x = (Bounds.Width - _text.WidthIncludingTrailingWhitespace) / 2;
        var y = (Bounds.Height - _text.Height) / 2;
        context.DrawText(_text, new Point(x, y));
    }
}
