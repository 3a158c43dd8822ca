using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Animation.Easings;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Styling;
using Avalonia.Threading;

namespace GameLauncher.Helpers
{
    /// <summary>
    /// Covers an Avalonia <see cref="Image"/> control with a subtle pulsating glow while its
    /// async source (e.g. a remote URL) is being loaded.
    /// <para />
    /// Uses a code-behind animation on an overlay <see cref="Border"/> child of the
    /// parent container. Because the overlay is a sibling (not the Image itself),
    /// the opacity animation does not conflict with Avalonia's <see cref="Style"/>-based
    /// Image.SourceProperty setter.
    /// <para />
    /// Two modes:
    /// <list type="bullet">
    ///   <item><description><b>Manual</b> — call <see cref="Show"/> / <see cref="Hide"/> explicitly.</description></item>
    ///   <item><description><b>Automatic</b> — set the attached property
    ///       <c>ImageLoadingShimmer.AutoShimmer="true"</c> on any Image.
    ///       Shows shimmer when source is null, hides when source is non-null.</description></item>
    /// </list>
    /// </summary>
    public static class ImageLoadingShimmer
    {
        /// <summary>
        /// Attached property for automatic shimmer on Image controls.
        /// Set to <c>true</c> via XAML/code-behind to enable automatic shimmer
        /// that shows when <see cref="Image.Source"/> is null and hides when non-null.
        /// </summary>
        public static readonly AttachedProperty<bool> AutoShimmerProperty =
            AvaloniaProperty.RegisterAttached<Image, bool>(
                "AutoShimmer",
                typeof(ImageLoadingShimmer),
                false);

        /// <summary>
        /// Written to the Image's Tag to mark an active shimmer. It replaces any Tag the caller had
        /// set, and Hide sets Tag back to null.
        /// </summary>
        private const string ShimmerKey = "__ImageLoadingShimmer";
        /// <summary>
        /// This is one direction of the pulse; with alternate playback, a full fade-in and fade-out
        /// cycle takes two seconds.
        /// </summary>
        private static readonly TimeSpan PulseDuration = TimeSpan.FromMilliseconds(1000);
        private const double MinOpacity = 0.3;
        private const double MaxOpacity = 0.65;

        /// <summary>
        /// Brush for the shimmer overlay — semi-transparent white tint that
        /// lightens the area without hiding it.
        /// </summary>
        private static readonly IBrush ShimmerBrush = new SolidColorBrush(
            Color.Parse("#33FFFFFF"), 1.0); // 20% white tint

        /// <summary>Active CancellationTokenSource for each Image — prevents concurrent animations.</summary>
        private static readonly Dictionary<Image, CancellationTokenSource> _animationCancellations = new();

        /// <summary>Active overlay Border for each Image — the overlay that animates.</summary>
        private static readonly Dictionary<Image, Border> _overlays = new();

        /// <summary>Subscriptions for auto-shimmer property changes.</summary>
        private static readonly Dictionary<Image, IDisposable> _autoShimmerSubscriptions = new();

        static ImageLoadingShimmer()
        {
            // Registered once for all Images, so setting AutoShimmer in XAML or code is enough to
            // start tracking Source.
            AutoShimmerProperty.Changed.Subscribe(e =>
            {
                if (e.Sender is Image image)
                    OnAutoShimmerChanged(image, e.NewValue.GetValueOrDefault());
            });
        }

        public static void SetAutoShimmer(Image element, bool value) =>
            element.SetValue(AutoShimmerProperty, value);

        public static bool GetAutoShimmer(Image element) =>
            element.GetValue(AutoShimmerProperty);

        private static void OnAutoShimmerChanged(Image image, bool enabled)
        {
            if (enabled)
            {
                // Dispose old subscription if re-enabling
                if (_autoShimmerSubscriptions.TryGetValue(image, out var old))
                {
                    old.Dispose();
                    _autoShimmerSubscriptions.Remove(image);
                }

                // Fires at once with the current Source and again on every change, so a null
                // Source shows the shimmer and any other value hides it.
                var subscription = image.GetObservable(Image.SourceProperty).Subscribe(source =>
                {
                    if (source == null)
                        Show(image);
                    else
                        Hide(image);
                });
                // This static dictionary holds a strong reference to each Image until AutoShimmer
                // is set back to false or the Image leaves the visual tree.
                _autoShimmerSubscriptions[image] = subscription;
                image.DetachedFromVisualTree -= OnImageDetached;
                image.DetachedFromVisualTree += OnImageDetached;
                image.AttachedToVisualTree -= OnImageAttached;
                image.AttachedToVisualTree += OnImageAttached;

                // Initial state check
                if (image.Source == null)
                    Show(image);
            }
            else
            {
                if (_autoShimmerSubscriptions.TryGetValue(image, out var sub))
                {
                    sub.Dispose();
                    _autoShimmerSubscriptions.Remove(image);
                }
                image.DetachedFromVisualTree -= OnImageDetached;
                image.AttachedToVisualTree -= OnImageAttached;
                // Hide does nothing unless the Tag marks an active shimmer.
                Hide(image);
            }
        }

        private static void OnImageDetached(object sender, VisualTreeAttachmentEventArgs e)
        {
            if (sender is Image image && _autoShimmerSubscriptions.TryGetValue(image, out var sub))
            {
                sub.Dispose();
                _autoShimmerSubscriptions.Remove(image);
                Hide(image);
            }
        }

        private static void OnImageAttached(object sender, VisualTreeAttachmentEventArgs e)
        {
            if (sender is Image image && GetAutoShimmer(image) && !_autoShimmerSubscriptions.ContainsKey(image))
                OnAutoShimmerChanged(image, true);
        }

        /// <summary>
        /// Shows a subtle shimmer pulse over the specified image control to indicate loading.
        /// Creates an overlay Border as a child of the image's parent container
        /// and animates its opacity. Safe to call from any thread.
        /// </summary>
        public static void Show(Image imageControl)
        {
            if (imageControl == null)
                return;

            // Overlays and animations must be built on the UI thread; calls from other threads are
            // posted there and run later.
            if (Dispatcher.UIThread.CheckAccess())
                ShowInternal(imageControl);
            else
                Dispatcher.UIThread.Post(() => ShowInternal(imageControl));
        }

        /// <summary>
        /// Stops the shimmer pulse on the specified image control.
        /// Animates overlay opacity to 0 then removes the overlay.
        /// </summary>
        public static void Hide(Image imageControl)
        {
            if (imageControl == null)
                return;

            if (Dispatcher.UIThread.CheckAccess())
                HideInternal(imageControl);
            else
                Dispatcher.UIThread.Post(() => HideInternal(imageControl));
        }

        private static void ShowInternal(Image imageControl)
        {
            // Showing twice does nothing while the shimmer is active, which stops the overlays
            // from stacking.
            if (imageControl.Tag is string tagValue && tagValue == ShimmerKey)
                return;

            // Cancel any existing animation
            if (_animationCancellations.TryGetValue(imageControl, out var existingCts))
            {
                // Cancel can throw if RunAnimationAsync has already disposed the source, and that
                // case is ignored.
                try { existingCts.Cancel(); } catch (ObjectDisposedException) { }
                _animationCancellations.Remove(imageControl);
            }

            imageControl.Tag = ShimmerKey;

            // Create overlay border if it doesn't exist
            if (!_overlays.ContainsKey(imageControl))
            {
                // Walk up to find a Panel parent (Grid, StackPanel, etc.)
                var currentVisual = imageControl as Control;
                Panel parentPanel = null;

                while (currentVisual != null)
                {
                    // The overlay is placed next to the nearest ancestor that sits directly in a
                    // Panel, which is the Image itself when its parent is a Panel.
                    parentPanel = currentVisual.Parent as Panel;
                    if (parentPanel != null)
                        break;
                    currentVisual = currentVisual.Parent as Control;
                }

                // Without a Panel ancestor no overlay is created, and the Image's own opacity is
                // animated instead.
                if (parentPanel != null)
                {
                    // Find the image's index in the parent panel
                    int imageIndex = parentPanel.Children.IndexOf(currentVisual);

                    // Create overlay border
                    var overlay = new Border
                    {
                        Background = ShimmerBrush,
                        CornerRadius = new CornerRadius(10),
                    };

                    // Copy the image's layout properties so it covers the same area
                    overlay.HorizontalAlignment = currentVisual.HorizontalAlignment;
                    // The overlay copies the layout of that ancestor, so it covers the same box
                    // inside the Panel.
                    overlay.VerticalAlignment = currentVisual.VerticalAlignment;
                    overlay.Margin = currentVisual.Margin;
                    overlay.Width = currentVisual.Width;
                    overlay.Height = currentVisual.Height;
                    overlay.MinWidth = currentVisual.MinWidth;
                    overlay.MinHeight = currentVisual.MinHeight;
                    overlay.MaxWidth = currentVisual.MaxWidth;
                    overlay.MaxHeight = currentVisual.MaxHeight;

                    // Copy row/column positions for Grid parents
                    overlay.SetValue(Grid.RowProperty, currentVisual.GetValue(Grid.RowProperty));
                    // Grid attached values are copied for any Panel type; outside a Grid they have
                    // no effect.
                    overlay.SetValue(Grid.ColumnProperty, currentVisual.GetValue(Grid.ColumnProperty));
                    overlay.SetValue(Grid.RowSpanProperty, currentVisual.GetValue(Grid.RowSpanProperty));
                    overlay.SetValue(Grid.ColumnSpanProperty, currentVisual.GetValue(Grid.ColumnSpanProperty));

                    // Insert overlay right after the image
                    parentPanel.Children.Insert(imageIndex + 1, overlay);
                    _overlays[imageControl] = overlay;
                }
            }

            // Start the animation cancellation
            var cts = new CancellationTokenSource();
            // The new source replaces the cancelled one, so only the latest animation is tracked.
            _animationCancellations[imageControl] = cts;

            // Animate the overlay (or image itself as fallback) opacity
            Visual animationOperand = _overlays.TryGetValue(imageControl, out var overlayBorder)
                ? overlayBorder
                : imageControl;

            var animation = new Animation
            {
                Duration = PulseDuration,
                IterationCount = new IterationCount(2),
                PlaybackDirection = PlaybackDirection.Alternate,
                Easing = new CubicEaseInOut(),
            };

            animation.Children.Add(new KeyFrame
            {
                Cue = new Cue(0.0),
                Setters = { new Setter(Visual.OpacityProperty, MinOpacity) },
            });

            animation.Children.Add(new KeyFrame
            {
                Cue = new Cue(1.0),
                Setters = { new Setter(Visual.OpacityProperty, MaxOpacity) },
            });

            // Fire-and-forget; RunAnimationAsync catches and logs its own errors.
            _ = RunAnimationAsync(animation, animationOperand, cts, imageControl);

            Console.WriteLine("[IMAGE/SHIMMER] Started — overlay fade pulse");
        }

        private static async Task RunAnimationAsync(Animation animation, Visual target,
            CancellationTokenSource cts, Image imageControl)
        {
            try
            {
                // RunAsync refuses looping animations, so one pulse (out and back) is repeated until cancelled.
                while (!cts.IsCancellationRequested)
                    await animation.RunAsync(target, cts.Token);
            }
            catch (OperationCanceledException)
            {
                // Expected when our CancellationTokenSource is cancelled
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[IMAGE/SHIMMER] Animation error: {ex.Message}");
            }
            finally
            {
                cts.Dispose();
                // Removes the entry only if it is still this source, so a newer Show's entry is
                // kept when an old animation ends.
                if (_animationCancellations.TryGetValue(imageControl, out var current) && current == cts)
                    _animationCancellations.Remove(imageControl);
            }
        }

        private static void HideInternal(Image imageControl)
        {
            // Does nothing unless Show marked this Image, so a Hide without a Show leaves the Tag
            // alone.
            if (!(imageControl.Tag is string tagValue && tagValue == ShimmerKey))
                return;

            imageControl.Tag = null;

            // Cancel existing animation
            if (_animationCancellations.TryGetValue(imageControl, out var cts))
            {
                try { cts.Cancel(); } catch (ObjectDisposedException) { }
                _animationCancellations.Remove(imageControl);
            }

            // Fade out then remove the overlay
            if (_overlays.TryGetValue(imageControl, out var overlay))
            {
                // Removed from the dictionary before the fade finishes, so a new Show creates a
                // new overlay while the old one fades.
                _overlays.Remove(imageControl);
                _ = FadeOutAndRemoveAsync(overlay);
            }

            // Undoes the fallback case where the Image itself was animated; the animation-priority
            // value is released at once so styled or local opacity applies again.
            imageControl.SetValue(Visual.OpacityProperty, 1.0, BindingPriority.Animation)?.Dispose();
            Console.WriteLine("[IMAGE/SHIMMER] Stopped — fade-out started");
        }

        /// <summary>
        /// Fades out the overlay over 300ms then removes it from the parent panel.
        /// </summary>
        private static async Task FadeOutAndRemoveAsync(Border overlay)
        {
            try
            {
                var fadeOut = new Animation
                {
                    Duration = TimeSpan.FromMilliseconds(300),
                    FillMode = FillMode.Forward,
                    Easing = new CubicEaseOut(),
                };

                // Only an end keyframe is given, so the fade starts from the overlay's current
                // opacity; forward fill keeps it at 0 until it is removed.
                fadeOut.Children.Add(new KeyFrame
                {
                    Cue = new Cue(1.0), // 100% — final state
                    Setters = { new Setter(Visual.OpacityProperty, 0.0) },
                });

                await fadeOut.RunAsync(overlay);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[IMAGE/SHIMMER] Fade-out error: {ex.Message}");
            }
            finally
            {
                // Remove overlay from parent panel
                if (overlay.Parent is Panel parentPanel)
                {
                    parentPanel.Children.Remove(overlay);
                }
            }
        }
    }
}
