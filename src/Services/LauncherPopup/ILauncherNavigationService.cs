/*
 * Routes popup navigation: Navigate takes a request, and NavigationRequested hands subscribers the
 * same request type.
 */
using System;
using Avalonia.Controls;
using GameLauncher.Models.LauncherPopup;

namespace GameLauncher.Services.LauncherPopup
{
    public interface ILauncherNavigationService
    {
        event EventHandler<LauncherPopupNavigationRequest>? NavigationRequested;

        void Navigate(LauncherPopupNavigationRequest request);
    }
}
