/*
 * View model for a slideshow indicator button whose fill follows its active flag. The constructor
 * starts it on the grey brush, then subscribes to IsActive so each change swaps between the white
 * and grey brushes. The subscription is added to the base class's Disposables and ends when they
 * are disposed. Width is stored separately and starts at 100.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using Avalonia.Media;
using GameLauncher.ViewModels.Base;
using ReactiveUI;

namespace GameLauncher.ViewModels.News
{
    public class SlideShow_MiniButtonViewModel : ControlViewModelBase
    {
        private double _currentWidth = 100.0;

        // White for Active, grey for Inactive
        private static readonly IBrush ActiveColor = new SolidColorBrush(Color.Parse("#FFFFFFFF"));
        private static readonly IBrush InactiveColor = new SolidColorBrush(Color.Parse("#FFA4A4A4"));

        public double ButtonWidth
        {
            get => _currentWidth;
            set => this.RaiseAndSetIfChanged(ref _currentWidth, value);
        }

        private IBrush _buttonFill;
        public IBrush ButtonFill
        {
            get => _buttonFill;
            set => this.RaiseAndSetIfChanged(ref _buttonFill, value);
        }

        private bool _isActive;
        public bool IsActive
        {
            get => _isActive;
            set => this.RaiseAndSetIfChanged(ref _isActive, value);
        }

        public SlideShow_MiniButtonViewModel()
        {
            // Ensure default state
            ButtonFill = InactiveColor;
            IsActive = false;

            // Automatically update colors when IsActive changes
            this.WhenAnyValue(x => x.IsActive)
                .Subscribe(isActive =>
                {
                    // WhenAnyValue also emits the current value on subscription, so this runs once
                    // at construction and then on each later change.
                    ButtonFill = isActive ? ActiveColor : InactiveColor;
                })
                .DisposeWith(Disposables);
        }
    }
}
