/*
 * A popup window laid over its owner window that fades in when opened and blocks closing until its
 * view model's close interaction fires. The view-model constructor gives it the owner's size and
 * position and registers a close handler that fades out, sets the close flag and closes. That
 * registration is disposed once the window has closed. Owner activation also activates the popup.
 */
using System;
using System.Threading.Tasks;
using Avalonia.Controls;
using ReactiveUI;
using System.Reactive.Disposables;

namespace GameLauncher.Views.Dialogs
{
    public partial class LauncherPopupDialog : Window
    {
        private readonly CompositeDisposable _disposables = new();

        /// <summary>
        /// While this is false, the Closing handler cancels every close attempt, including ones
        /// from the user.
        /// </summary>
        private bool _allowClose;
        private Window? _ownerWindow;
        
        public LauncherPopupDialog()
        {
            InitializeComponent(true);
            Opacity = 0;
            
            Closing += (_, e) =>
            {
                if (!_allowClose)
                {
                    e.Cancel = true;
                }
            };
            
            Opened += async (_, _) =>
            {
                await FadeInAsync();
            };
        }
        
        public LauncherPopupDialog(
            global::GameLauncher.ViewModels.Dialogs.LauncherPopupDialog.LauncherPopupDialogViewModel viewModel,
            Window ownerWindow) : this()
        {
            DataContext = viewModel 
                ?? throw new ArgumentNullException(nameof(viewModel));

            _ownerWindow = ownerWindow;
            
            Width = ownerWindow.Width;
            Height = ownerWindow.Height;
            
            Position = ownerWindow.Position;
                
            Viewbox? viewbox = this.FindControl<Viewbox>("ViewBox");
            
            if (viewbox is not null)
            {
                viewbox.Width = ownerWindow.Width;
                viewbox.Height = ownerWindow.Height;
            }
            
            var closeDisposable =
                viewModel.CloseInteraction.RegisterHandler(async ctx =>
                {
                    // The view model hands this over after ConfigureAwait(false), so off the UI thread.
                    await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(async () =>
                    {
                        await FadeOutAsync();
                        // This must be set before Close(), or the Closing handler would cancel the
                        // close.
                        _allowClose = true;
                        Close();
                    });
                    // The output is set only after the fade and close finish, so the view model
                    // awaiting this interaction resumes after the window is gone.
                    ctx.SetOutput(System.Reactive.Unit.Default);
                });
            
            _disposables.Add(closeDisposable);
            
            ownerWindow.Activated += (_, _) => Activate();
            
            // Disposing here removes the close handler, so a closed dialog no longer answers the
            // interaction.
            Closed += (_, _) => _disposables.Dispose();
        }
        
        private async Task FadeInAsync()
        {
            const int delay = 13;

            // There are 16 steps from 0 to 1 at about 13 ms each, roughly 208 ms in total.
            for (int i = 0; i <= 15; i++)
            {
                Opacity = i / 15.0;
                await Task.Delay(delay);
            }
        }

        private async Task FadeOutAsync()
        {
            const int delay = 12;

            // There are 13 steps from 1 down to 0 at 12 ms each, roughly 156 ms in total.
            for (int i = 12; i >= 0; i--)
            {
                Opacity = i / 12.0;
                await Task.Delay(delay);
            }
        }
    }
}
