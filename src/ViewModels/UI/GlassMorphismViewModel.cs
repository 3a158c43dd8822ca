/*
 * Holds bindable appearance settings for a frosted-glass panel: tint and overlay colors with their
 * opacities, material opacity, corner radius, hosted content and the image to blur. Each setter
 * raises a change notification, so bound views update when a value changes.
 */
using Avalonia;
using Avalonia.Media;
using ReactiveUI;

namespace GameLauncher.ViewModels.UI
{
    public class GlassMorphismViewModel : ReactiveObject
    {
        /// <summary>
        /// Defaults to false, so a bound panel does not take pointer input until a caller enables
        /// it.
        /// </summary>
        private bool _isHitTestVisible = false;
        /// <summary>
        /// Typed as object so any control or data item can be hosted. Starts null.
        /// </summary>
        private object _content;
        /// <summary>
        /// Null until a caller supplies the image to blur.
        /// </summary>
        private IImage _blurSourceImage;

        private Color _tintColor = Colors.Black;
        public Color TintColor
        {
            get => _tintColor;
            set => this.RaiseAndSetIfChanged(ref _tintColor, value);
        }

        private double _tintOpacity = 1;
        public double TintOpacity
        {
            get => _tintOpacity;
            set => this.RaiseAndSetIfChanged(ref _tintOpacity, value);
        }

        /// <summary>
        /// Defaults are 1 for tint, 0.65 for material and 0.7 for overlay. No setter clamps these
        /// values.
        /// </summary>
        private double _materialOpacity = 0.65;
        public double MaterialOpacity
        {
            get => _materialOpacity;
            set => this.RaiseAndSetIfChanged(ref _materialOpacity, value);
        }

        /// <summary>
        /// Parsed from a hex string, giving opaque black, the same as the tint default.
        /// </summary>
        private Color _overlayColor = Color.Parse("#000000");
        public Color OverlayColor
        {
            get => _overlayColor;
            set => this.RaiseAndSetIfChanged(ref _overlayColor, value);
        }

        private double _overlayOpacity = 0.7;
        public double OverlayOpacity
        {
            get => _overlayOpacity;
            set => this.RaiseAndSetIfChanged(ref _overlayOpacity, value);
        }

        /// <summary>
        /// Zero radius on every corner, so corners are square by default.
        /// </summary>
        private CornerRadius _cornerRadius = new CornerRadius(0);
        public CornerRadius CornerRadius
        {
            get => _cornerRadius;
            set => this.RaiseAndSetIfChanged(ref _cornerRadius, value);
        }

        public bool IsHitTestVisible
        {
            get => _isHitTestVisible;
            set => this.RaiseAndSetIfChanged(ref _isHitTestVisible, value);
        }

        public object Content
        {
            get => _content;
            set => this.RaiseAndSetIfChanged(ref _content, value);
        }

        public IImage BlurSourceImage
        {
            get => _blurSourceImage;
            set => this.RaiseAndSetIfChanged(ref _blurSourceImage, value);
        }
    }
}
