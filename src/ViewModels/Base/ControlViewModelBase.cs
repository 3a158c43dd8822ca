/*
 * A base for embedded controls that adds visibility, enabled state, opacity, tooltip and style
 * classes to ViewModelBase. Subclasses opt into two behaviours: CanRefresh makes the constructor
 * create RefreshCommand, and ShouldAutoLoad makes activation start LoadDataAsync. Show, hide and
 * toggle either switch IsVisible and Opacity at once or step Opacity over time, and enable or
 * disable helpers flip IsEnabled.
 */
using System.Reactive;
using ReactiveUI;

namespace GameLauncher.ViewModels.Base
{
    public abstract class ControlViewModelBase : ViewModelBase
    {
        private bool _isVisible = true;
        public bool IsVisible
        {
            get => _isVisible;
            set => this.RaiseAndSetIfChanged(ref _isVisible, value);
        }

        private bool _isEnabled = true;
        public bool IsEnabled
        {
            get => _isEnabled;
            set => this.RaiseAndSetIfChanged(ref _isEnabled, value);
        }

        private double _opacity = 1.0;
        public double Opacity
        {
            get => _opacity;
            set => this.RaiseAndSetIfChanged(ref _opacity, value);
        }

        private string? _tooltip;
        public string? Tooltip
        {
            get => _tooltip;
            set => this.RaiseAndSetIfChanged(ref _tooltip, value);
        }

        private string? _styleClasses;
        public string? StyleClasses
        {
            get => _styleClasses;
            set => this.RaiseAndSetIfChanged(ref _styleClasses, value);
        }

        public ReactiveCommand<Unit, Unit> RefreshCommand { get; protected set; } = null!;

        protected ControlViewModelBase()
        {
            // CanRefresh is virtual and is called from this base constructor, so an override runs
            // before the derived constructor body and must not rely on fields that body sets. When
            // it returns false, RefreshCommand stays null.
            if (CanRefresh())
            {
                RefreshCommand = CreateAsyncCommand(OnRefreshAsync);
            }
        }

        protected override void OnActivated(System.Reactive.Disposables.CompositeDisposable disposables)
        {
            base.OnActivated(disposables);

            if (ShouldAutoLoad())
            {
                // The task is discarded, so activation goes on without waiting for the load to
                // finish.
                _ = LoadDataAsync();
            }
        }

        protected virtual async Task LoadDataAsync()
        {
            await Task.CompletedTask;
        }

        protected virtual bool ShouldAutoLoad()
        {
            return false;
        }

        protected virtual bool CanRefresh()
        {
            return false;
        }

        /// <summary>
        /// By default a refresh reloads the data.
        /// </summary>
        protected virtual async Task OnRefreshAsync()
        {
            await LoadDataAsync();
        }

        public async Task ShowAsync(bool animate = false, int durationMs = 300)
        {
            if (animate)
            {
                await FadeInAsync(durationMs);
            }
            else
            {
                IsVisible = true;
                Opacity = 1.0;
            }
        }

        /// <summary>
        /// Without animation the control is hidden and fully transparent at once; with animation
        /// IsVisible turns false only after the fade ends.
        /// </summary>
        public async Task HideAsync(bool animate = false, int durationMs = 300)
        {
            if (animate)
            {
                await FadeOutAsync(durationMs);
            }
            else
            {
                IsVisible = false;
                Opacity = 0.0;
            }
        }

        /// <summary>
        /// Always uses the 300 ms default duration, because no duration is passed on.
        /// </summary>
        public async Task ToggleVisibilityAsync(bool animate = false)
        {
            if (IsVisible)
            {
                await HideAsync(animate);
            }
            else
            {
                await ShowAsync(animate);
            }
        }

        /// <summary>
        /// Opacity runs through 21 values, 0.0, 0.05 and so on up to 1.0, with a wait after each
        /// one. The wait uses integer division: 300 ms gives 15 ms per step and about 315 ms in
        /// all, and any duration under 20 gives a 0 ms wait.
        /// </summary>
        public async Task FadeInAsync(int durationMs = 300)
        {
            IsVisible = true;
            var steps = 20;
            var delay = durationMs / steps;

            for (int i = 0; i <= steps; i++)
            {
                Opacity = i / (double)steps;
                await Task.Delay(delay);
            }
        }

        /// <summary>
        /// Steps Opacity from 1.0 down to 0.0 in 21 values, then clears IsVisible so the control
        /// stays laid out while it fades.
        /// </summary>
        public async Task FadeOutAsync(int durationMs = 300)
        {
            var steps = 20;
            var delay = durationMs / steps;

            for (int i = steps; i >= 0; i--)
            {
                Opacity = i / (double)steps;
                await Task.Delay(delay);
            }

            IsVisible = false;
        }

        public void Enable()
        {
            IsEnabled = true;
        }

        public void Disable()
        {
            IsEnabled = false;
        }

        public void ToggleEnabled()
        {
            IsEnabled = !IsEnabled;
        }
    }

}
