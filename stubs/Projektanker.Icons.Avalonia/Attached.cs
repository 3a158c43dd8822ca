// Stand-in for Projektanker.Icons.Avalonia's Attached.Icon (NuGet package not served here): sets an Icon
// showing the given value as the content of a ContentControl (e.g. a Button).
using Avalonia;
using Avalonia.Controls;

namespace Projektanker.Icons.Avalonia;

public static class Attached
{
    public static readonly AttachedProperty<string?> IconProperty =
        AvaloniaProperty.RegisterAttached<ContentControl, string?>("Icon", typeof(Attached));

    static Attached()
    {
        IconProperty.Changed.AddClassHandler<ContentControl>((c, e) => c.Content = new Icon { Value = e.NewValue as string });
    }

    public static string? GetIcon(ContentControl control) => control.GetValue(IconProperty);

    public static void SetIcon(ContentControl control, string? value) => control.SetValue(IconProperty, value);
}
