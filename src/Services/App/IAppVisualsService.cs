/*
 * Contract for applying a game's logo, accent colors and gradient, raising VisualsUpdated.
 */
using GameLauncher.Models.App;

namespace GameLauncher.Services.App;

public interface IAppVisualsService
{
    event EventHandler<AppInfo> VisualsUpdated;

    Task ApplyGameVisualsAsync(AppInfo appInfo);
    Task LoadGameLogoAsync(AppInfo appInfo);
    Task ApplyAccentColorsAndGradientAsync(AppInfo appInfo);
}
