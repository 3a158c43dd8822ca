using Avalonia.Controls;
using GameLauncher.ViewModels.UI;

namespace GameLauncher.Views.UI
{
    public partial class VersionInfoControl : UserControl
    {
        /// <summary>
        /// Defaults to "Launcher Version" when no view binds or sets it.
        /// </summary>
        public static readonly Avalonia.StyledProperty<string> VersionTextProperty =
            Avalonia.AvaloniaProperty.Register<VersionInfoControl, string>(nameof(VersionText), "Launcher Version");

        public string VersionText
        {
            get => GetValue(VersionTextProperty);
            set => SetValue(VersionTextProperty, value);
        }

        private readonly VersionInfoViewModel _viewModel;

        public VersionInfoControl()
        {
            InitializeComponent();
            _viewModel = new VersionInfoViewModel();
            DataContext = _viewModel;

            // Subscribe to loaded event to update Launcher build number
            Loaded += VersionInfoControl_Loaded;
        }

        /// <summary>
        /// Updates launcher build ID display when component is loaded
        /// </summary>
        private void VersionInfoControl_Loaded(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            // Runs on each Loaded, so re-attaching the control refreshes the label; before the
            // first Loaded, the XAML placeholder "Build #0" shows.
            UpdateLauncherBuildIdDisplay();
        }

        /// <summary>
        /// Updates the Launcher build ID display from LauncherConfig
        /// </summary>
        private void UpdateLauncherBuildIdDisplay()
        {
            if (lbl_LauncherBuildId != null)
            {
                var launcherBuildId = GameLauncher.Models.Patcher.LauncherConfig.LAUNCHER_BUILD_ID;
                // Zero or negative build IDs show "Build #Dev"; for example, 42 shows "Build #42".
                lbl_LauncherBuildId.Text = launcherBuildId > 0 ? $"Build #{launcherBuildId}" : "Build #Dev";
            }
        }
    }
}
