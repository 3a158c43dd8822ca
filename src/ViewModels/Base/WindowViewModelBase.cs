/*
 * A base for top-level window view models. It tracks size, opacity, full-screen state and a
 * CanClose flag that gates CloseCommand, and it offers load, closing and closed hooks for the
 * window to call. The minimize, maximize and close handlers do nothing unless overridden. Fades
 * step Opacity in 21 values without changing visibility.
 */
using System.Reactive;
using ReactiveUI;

namespace GameLauncher.ViewModels.Base
{
    public abstract class WindowViewModelBase : ViewModelBase
    {
        private bool _canClose = true;
        public bool CanClose
        {
            get => _canClose;
            set => this.RaiseAndSetIfChanged(ref _canClose, value);
        }

        private double _width;
        public double Width
        {
            get => _width;
            set => this.RaiseAndSetIfChanged(ref _width, value);
        }

        private double _height;
        public double Height
        {
            get => _height;
            set => this.RaiseAndSetIfChanged(ref _height, value);
        }

        private double _opacity = 1.0;
        public double Opacity
        {
            get => _opacity;
            set => this.RaiseAndSetIfChanged(ref _opacity, value);
        }

        private bool _isFullScreen;
        public bool IsFullScreen
        {
            get => _isFullScreen;
            set => this.RaiseAndSetIfChanged(ref _isFullScreen, value);
        }

        public ReactiveCommand<Unit, Unit> CloseCommand { get; protected set; } = null!;
        public ReactiveCommand<Unit, Unit> MinimizeCommand { get; protected set; } = null!;
        public ReactiveCommand<Unit, Unit> MaximizeCommand { get; protected set; } = null!;

        protected WindowViewModelBase()
        {
            // WhenAnyValue feeds the command's can-execute, so setting CanClose to false disables
            // CloseCommand for any bound button right away.
            CloseCommand = CreateCommand(OnClose, this.WhenAnyValue(x => x.CanClose));
            MinimizeCommand = CreateCommand(OnMinimize);
            MaximizeCommand = CreateCommand(OnMaximize);
        }

        public virtual async Task OnWindowLoadedAsync()
        {
            await Task.CompletedTask;
        }

        /// <summary>
        /// Returns true unless a subclass overrides it.
        /// </summary>
        public virtual async Task<bool> OnWindowClosingAsync()
        {
            return await Task.FromResult(true);
        }

        public virtual void OnWindowClosed()
        {
        }

        protected virtual void OnClose()
        {
        }

        protected virtual void OnMinimize()
        {
        }

        protected virtual void OnMaximize()
        {
        }

        /// <summary>
        /// Opacity jumps to 0 on the first step whatever its value was before; 300 ms gives 15 ms
        /// per step, and durations under 20 ms give no wait.
        /// </summary>
        public async Task FadeInAsync(int durationMs = 300)
        {
            var steps = 20;
            var delay = durationMs / steps;

            for (int i = 0; i <= steps; i++)
            {
                Opacity = i / (double)steps;
                await Task.Delay(delay);
            }
        }

        /// <summary>
        /// Ends at 0 opacity but leaves the window state as it is.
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
        }
    }

}
