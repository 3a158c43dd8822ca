// Stand-in for Projektanker.Icons.Avalonia.FontAwesome's FontAwesomeIconProvider (NuGet package not served
// here): maps "fa-solid fa-house", "fas fa-house", "fa-brands fa-discord" or a bare "fa-house" to its
// FontAwesome free glyph. The table and fonts come from the npm package at build time (see the csproj).
using Avalonia.Media;

namespace Projektanker.Icons.Avalonia.FontAwesome;

public sealed class FontAwesomeIconProvider : IIconProvider
{
    private const string Fonts = "avares://Projektanker.Icons.Avalonia/Assets/Fonts/";

    private static readonly Dictionary<string, (FontFamily Font, FontWeight Weight)> Styles = new()
    {
        ["solid"] = (new FontFamily(Fonts + "fa-solid-900.ttf#Font Awesome 6 Free"), FontWeight.Black),
        ["regular"] = (new FontFamily(Fonts + "fa-regular-400.ttf#Font Awesome 6 Free"), FontWeight.Normal),
        ["brands"] = (new FontFamily(Fonts + "fa-brands-400.ttf#Font Awesome 6 Brands"), FontWeight.Normal),
    };

    private static readonly Dictionary<string, string> StyleTokens = new()
    {
        ["fa-solid"] = "solid", ["fas"] = "solid", ["fa-regular"] = "regular", ["far"] = "regular",
        ["fa-brands"] = "brands", ["fab"] = "brands",
    };

    // name -> (styles it has, in the table's order; its glyph text)
    private static readonly Lazy<Dictionary<string, (string[] Styles, string Text)>> Table = new(Load);

    private static Dictionary<string, (string[], string)> Load()
    {
        var table = new Dictionary<string, (string[], string)>();
        using var stream = typeof(FontAwesomeIconProvider).Assembly.GetManifestResourceStream("fa-icons.txt")!;
        using var reader = new StreamReader(stream);
        while (reader.ReadLine() is { } line)
        {
            var parts = line.Split(' ');
            if (parts.Length == 3)
                table.TryAdd(parts[0], (parts[1].Split(','), char.ConvertFromUtf32(Convert.ToInt32(parts[2], 16))));
        }
        return table;
    }

    public bool TryGetGlyph(string value, out IconGlyph glyph)
    {
        glyph = null!;
        string? style = null, name = null;
        foreach (var token in value.Split(' ', StringSplitOptions.RemoveEmptyEntries))
        {
            if (StyleTokens.TryGetValue(token, out var s)) style = s;
            else if (token.StartsWith("fa-") && Table.Value.ContainsKey(token[3..])) name = token[3..];
        }
        if (name == null) return false;
        var (styles, text) = Table.Value[name];
        // Without a style (or one the icon lacks), take solid, then regular, then brands.
        var chosen = style != null && styles.Contains(style) ? style
            : new[] { "solid", "regular", "brands" }.First(styles.Contains);
        var (font, weight) = Styles[chosen];
        glyph = new IconGlyph(font, weight, text);
        return true;
    }
}
