/*
 * Contract for the component that tracks the selected app environment and what follows from it:
 * the main executable, whether the secondary executable is chosen, the install directory and the
 * version-info URLs. It receives the main window and view model through SetMainWindow. It loads or
 * restores an environment for an AppInfo, raising EnvironmentLoaded, and switches by index into
 * Environments through ChangeEnvironmentAsync. RestoreLastEnvironmentAsync returns a nullable
 * long.
 */
using GameLauncher.Models.Patcher.Manifest;
using GameLauncher.ViewModels;

namespace GameLauncher.Models.App.Interfaces;

public interface IAppEnvironmentManager
{
    void SetMainWindow(MainWindow mainWindow, MainWindowViewModel viewModel);

    List<AppEnvironmentDto> Environments { get; set; }
    AppEnvironmentDto CurrentSelectedEnvironment { get; set; }
    bool ShowHiddenEnvironments { get; set; }

    string CurrentMainAppExecutable { get; set; }
    bool IsSecondaryExecutableSelected { get; set; }
    string MainAppDirectory { get; set; }

    string MainAppVersionInfoUrl { get; set; }
    IReadOnlyList<string> MainAppVersionInfoUrls { get; set; }

    /// <summary>
    /// Indica se é a primeira vez que o ambiente está sendo carregado nesta execução.
    /// </summary>
    bool IsFirstTimeLoadEnvironment { get; set; }

    event EventHandler<AppEnvironmentDto> EnvironmentLoaded;

    Task LoadEnvironmentAsync(AppInfo appInfo);
    Task<long?> RestoreLastEnvironmentAsync(AppInfo appInfo);
    void UpdateMainAppDirectory(AppInfo appInfo);
    void UpdateVersionInfoUrl(AppInfo appInfo, AppEnvironmentDto selectedEnvironment);
    void InitializeExecutableSelection(AppInfo appInfo, bool isInitialSetup = true);
    Task ChangeEnvironmentAsync(int index);
    void UpdateSelectedExecutable(bool useSecondary);
}
