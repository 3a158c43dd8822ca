/*
 * Holds bindable settings for a circular progress indicator: a percent value, size, stroke width
 * and two brushes. The constructor turns Value into SweepAngle in degrees through a reactive
 * subscription. As a result, setting Value also updates the arc angle that bindings read.
 */
using Avalonia.Media;
using ReactiveUI;
using System;
using System.Reactive.Linq;

namespace GameLauncher.ViewModels.UI
{
    public class CircleProgressBarViewModel : ReactiveObject
    {
        /// <summary>
        /// Treated as a percentage: the 3.6 factor maps 100 to a full 360-degree sweep. Nothing
        /// clamps values outside 0 to 100.
        /// </summary>
        private int _value = 75;
        public int Value
        {
            get => _value;
            set => this.RaiseAndSetIfChanged(ref _value, value);
        }

        private int _height = 116;
        public int Height
        {
            get => _height;
            set => this.RaiseAndSetIfChanged(ref _height, value);
        }

        private int _width = 116;
        public int Width
        {
            get => _width;
            set => this.RaiseAndSetIfChanged(ref _width, value);
        }

        private int _strokeWidth = 8;
        public int StrokeWidth
        {
            get => _strokeWidth;
            set => this.RaiseAndSetIfChanged(ref _strokeWidth, value);
        }

        private IBrush _background;
        public IBrush Background
        {
            get => _background;
            set => this.RaiseAndSetIfChanged(ref _background, value);
        }

        private IBrush _foreground;
        public IBrush Foreground
        {
            get => _foreground;
            set => this.RaiseAndSetIfChanged(ref _foreground, value);
        }

        /// <summary>
        /// The private setter keeps this derived from Value; only the constructor's logic assigns
        /// it.
        /// </summary>
        private int _sweepAngle;
        public int SweepAngle
        {
            get => _sweepAngle;
            private set => this.RaiseAndSetIfChanged(ref _sweepAngle, value);
        }

        public CircleProgressBarViewModel()
        {
            Background = new SolidColorBrush(Colors.Gray, 1);
            Foreground = new SolidColorBrush(Colors.Blue, 1);

            // Each Value change becomes degrees with the fraction truncated. For example, 75 gives
            // 270, and 33 gives 118.8, cast to 118.
            this.WhenAnyValue(x => x.Value)
                .Select(v => (int)(v * 3.6)) // 100 % = 360 sweeper
                .Subscribe(angle => SweepAngle = angle);

            // Assigns the angle for the initial Value directly, using the same formula as the
            // subscription.
            SweepAngle = (int)(Value * 3.6);
        }
    }

}
