/*
 * Hosts a loading view as an overlay that ignores input, with its own view model; StartAnimation
 * arms a one-shot ten-second timeout that hides the control unless StopAnimation disposes the
 * timer first.
 */
using Avalonia.Controls;
using GameLauncher.ViewModels.Navigation;
using System;
using System.Threading.Tasks;

namespace GameLauncher.Views.Navigation
{
    public partial class RightPanelLoadingControl : UserControl
    {
        private readonly RightPanelLoadingViewModel _viewModel;
        private System.Threading.Timer _timeoutTimer;
        private const int LOADING_TIMEOUT_SECONDS = 10;

        public RightPanelLoadingControl()
        {
            InitializeComponent();

            _viewModel = new RightPanelLoadingViewModel();
            DataContext = _viewModel;
            // Turning off hit testing and enabling lets pointer input pass through to whatever
            // lies beneath.
            IsHitTestVisible = false;
            IsEnabled = false;
        }

        public void StartAnimation()
        {
            _timeoutTimer?.Dispose();
            // Disposing the earlier timer makes repeated calls restart the countdown. The callback
            // runs on a pool thread, so it posts to the UI thread before it changes IsVisible.
            _timeoutTimer = new System.Threading.Timer(
                _ => Avalonia.Threading.Dispatcher.UIThread.Post(async () => await TimeoutTimerCallback()),
                null,
                TimeSpan.FromSeconds(LOADING_TIMEOUT_SECONDS),
                System.Threading.Timeout.InfiniteTimeSpan
            );
        }

        public void StopAnimation()
        {
            _timeoutTimer?.Dispose();
            _timeoutTimer = null;
        }

        private async Task TimeoutTimerCallback()
        {
            StopAnimation();
            // The control is hidden 300 ms after the timeout fires.
            await Task.Delay(300);
            IsVisible = false;
        }

        public ScrollViewer LoadingScrollViewer => LoadingContent_ScrollViewer;
    }
}
