// Stand-in for AnimatedImage.Avalonia (NuGet package not served here): ImageBehavior.SetAnimatedSource shows
// an image file (a GIF as its first frame) in an Image control; null clears it.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media.Imaging;
using Avalonia.Platform;

namespace AnimatedImage.Avalonia;

public abstract class AnimatedImageSource
{
    internal abstract Stream Open();
}

/// <summary>An image at a file, or avares, URI.</summary>
public sealed class AnimatedImageSourceUri : AnimatedImageSource
{
    public AnimatedImageSourceUri(Uri uri) => Uri = uri;

    public Uri Uri { get; }

    internal override Stream Open() => Uri.IsFile ? File.OpenRead(Uri.LocalPath) : AssetLoader.Open(Uri);
}

public static class ImageBehavior
{
    public static readonly AttachedProperty<AnimatedImageSource?> AnimatedSourceProperty =
        AvaloniaProperty.RegisterAttached<Image, AnimatedImageSource?>("AnimatedSource", typeof(ImageBehavior));

    static ImageBehavior()
    {
        AnimatedSourceProperty.Changed.AddClassHandler<Image>((image, e) =>
        {
            if (e.NewValue is not AnimatedImageSource source)
            {
                image.Source = null;
                return;
            }
            using var stream = source.Open();
            image.Source = new Bitmap(stream);
        });
    }

    public static AnimatedImageSource? GetAnimatedSource(Image image) => image.GetValue(AnimatedSourceProperty);

    public static void SetAnimatedSource(Image image, AnimatedImageSource? value) => image.SetValue(AnimatedSourceProperty, value);
}
