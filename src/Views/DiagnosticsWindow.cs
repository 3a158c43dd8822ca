/*
 * Hosts the diagnostics view: the constructor creates its own view model, binds it as DataContext
 * and wires its clipboard interaction and close command to window actions. The window also starts
 * a drag on a left-button press and stays registered for language refreshes until it closes.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using GameLauncher.Localization;
using GameLauncher.ViewModels.Windows;
using ReactiveUI;
using System;
using System.Reactive.Disposables;

namespace GameLauncher.Views
{
    public partial class DiagnosticsWindow : Window, ILocalizable
    {
        /// <summary>
        /// Created and owned by this window in the constructor, never supplied from outside.
        /// </summary>
        private readonly DiagnosticsWindowViewModel _viewModel;

        public DiagnosticsWindow()
        {
            InitializeComponent();
            _viewModel = new DiagnosticsWindowViewModel();
            DataContext = _viewModel;

            // Copy to clipboard interaction
            _viewModel.CopyToClipboardInteraction.RegisterHandler(async interaction =>
            {
                var topLevel = GetTopLevel(this);
                // Without a top level or clipboard the copy is skipped, but the output is still
                // set below, so the view-model side awaiting the interaction continues either way.
                if (topLevel?.Clipboard != null)
                {
                    await topLevel.Clipboard.SetTextAsync(interaction.Input);
                }
                interaction.SetOutput(System.Reactive.Unit.Default);
            });

            // Close window on close command
            _viewModel.CloseCommand.Subscribe(_ => Close());

            // Close button handler
            if (CloseButton != null)
            {
                CloseButton.Click += (_, _) => Close();
            }

            // Handle pointer for window drag
            PointerPressed += OnWindowPointerPressed;

            // Register for language changes
            LocalizationManager.Register(this);
        }

        private void OnWindowPointerPressed(object? sender, PointerPressedEventArgs e)
        {
            // Only a left-button press starts a move drag; other buttons do nothing here.
            if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
            {
                BeginMoveDrag(e);
            }
        }

        /// <summary>
        /// Invoked through the registration made in the constructor and passed straight to the view
        /// model.
        /// </summary>
        public void RefreshLocalization()
        {
            _viewModel.RefreshLocalization();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Unregistering here stops the manager from refreshing a window that has already
            // closed.
            LocalizationManager.Unregister(this);
        }
    }
}
