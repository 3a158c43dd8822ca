// Stand-in for Projektanker.Icons.Avalonia's IconProvider (NuGet package not served here): the registry of
// icon providers that the Icon control asks for the glyph of its Value.
using Avalonia.Media;

namespace Projektanker.Icons.Avalonia;

/// <summary>A glyph: the text to draw in the given font and weight.</summary>
public sealed record IconGlyph(FontFamily FontFamily, FontWeight FontWeight, string Text);

public interface IIconProvider
{
    bool TryGetGlyph(string value, out IconGlyph glyph);
}

public sealed class IconProvider
{
    private readonly List<IIconProvider> _providers = new();

    public static IconProvider Current { get; } = new();

    public IconProvider Register<TProvider>() where TProvider : IIconProvider, new()
    {
        lock (_providers) _providers.Add(new TProvider());
        return this;
    }

    /// <summary>The glyph of the first registered provider that knows the value.</summary>
    public IconGlyph? GetGlyph(string? value)
    {
        if (string.IsNullOrWhiteSpace(value)) return null;
        lock (_providers)
            foreach (var p in _providers)
                if (p.TryGetGlyph(value, out var glyph)) return glyph;
        return null;
    }
}
