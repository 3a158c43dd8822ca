/*
 * Hides the left-panel loading indicator if it runs too long. StartAnimation arms a one-shot
 * 15-second timer and StopAnimation cancels it. If the timer fires first, it disposes itself on
 * the UI thread and clears the view model's IsVisible.
 */
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;
using GameLauncher.ViewModels.Navigation;
using System;
using System.Threading;

namespace GameLauncher.Views.Navigation
{
    public partial class LeftPanelLoadingControl : UserControl
    {
        private readonly LeftPanelLoadingViewModel _viewModel;
        private Timer? _timeoutTimer;
        private const int LOADING_TIMEOUT_SECONDS = 15;

        public LeftPanelLoadingControl()
        {
            InitializeComponent();

            _viewModel = new LeftPanelLoadingViewModel();
            DataContext = _viewModel;
        }

        public void StartAnimation()
        {
            // Restarting disposes the pending timer, so only one countdown is ever live.
            _timeoutTimer?.Dispose();

            _timeoutTimer = new Timer(_ =>
            {
                // The timer fires on a pool thread, so the bound view-model change is posted to
                // the UI thread.
                Dispatcher.UIThread.Post(TimeoutTimerCallback);
            }, null, TimeSpan.FromSeconds(LOADING_TIMEOUT_SECONDS), Timeout.InfiniteTimeSpan);
        }

        public void StopAnimation()
        {
            _timeoutTimer?.Dispose();
            _timeoutTimer = null;
        }

        private void TimeoutTimerCallback()
        {
            StopAnimation();
            _viewModel.IsVisible = false;
        }
    }
}
