using System;
using Avalonia.Threading;
using GameLauncher.Services.App;

namespace GameLauncher.Services.UI
{
    /// <summary>
    /// Shows "{region} {installed version}" on the left panel for the selected environment.
    /// </summary>
    public class VersionDisplayService : IVersionDisplayService
    {
        private readonly MainWindow _mainWindow;

        public VersionDisplayService(MainWindow mainWindow)
        {
            _mainWindow = mainWindow;
        }

        public string CurrentAppVersion { get; private set; } = string.Empty;
        public string CurrentRegion { get; private set; } = string.Empty;

        /// <summary>Empty when the folder holds no version stamp.</summary>
        public string GetGameVersionFromFile(string gameDirectory)
            => InstalledVersionReader.GetInstalledVersion(gameDirectory) ?? string.Empty;

        public void UpdateRegionVersionDisplay(string gameDirectory)
        {
            CurrentAppVersion = GetGameVersionFromFile(gameDirectory);
            var text = string.Join(" ", new[] { CurrentRegion, CurrentAppVersion }).Trim();
            Dispatcher.UIThread.Post(() =>
            {
                var vm = _mainWindow.LeftPanelVM;
                if (vm == null) return;
                vm.RegionVersionText = text;
                vm.RegionVersionTextVisible = !string.IsNullOrEmpty(CurrentAppVersion);
            });
        }

        public void SetCurrentRegion(string region)
        {
            CurrentRegion = region ?? string.Empty;
        }
    }
}
