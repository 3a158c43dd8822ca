/*
 * Filters the game library's cover tiles by category or by search text, and does so only by
 * setting each tile's IsVisible. SelectCategory and SearchFieldTextChanged both start by refilling
 * the shared list with the covers currently in the main window's cover panel. The list passed to
 * the constructor is therefore overwritten on every call rather than kept as given. SelectCategory
 * also stores the chosen category and passes it to the library content view, and
 * UpdateLabelCategory later reuses that stored value.
 */
using System;
using System.Collections.Generic;
using Avalonia.Controls;
using GameLauncher.Views.App;

namespace GameLauncher.Services.App;

public class AppCategoryService : IAppCategoryService
{
    private readonly MainWindow _mainWindow;
    /// <summary>
    /// Cleared and refilled in place by TakeCovers, so the caller's list instance changes along
    /// with this service.
    /// </summary>
    private readonly List<AppCoverControl> _appCovers;

    /// <summary>
    /// Holds the enum's default value until the first SelectCategory call, and UpdateLabelCategory
    /// reads it as it stands.
    /// </summary>
    public Models.Patcher.Category SelectedCategory { get; private set; }

    public AppCategoryService(MainWindow mainWindow, List<AppCoverControl> appCovers)
    {
        _mainWindow = mainWindow ?? throw new ArgumentNullException(nameof(mainWindow));
        _appCovers = appCovers ?? throw new ArgumentNullException(nameof(appCovers));
    }

    public void SelectCategory(Models.Patcher.Category category)
    {
        TakeCovers();
        // All shows every tile. Any other category shows a tile only when that tile's matching
        // flag is true.
        if (category == Models.Patcher.Category.All)
        {
            foreach (var control in _appCovers)
                control.IsVisible = true;
        }
        else
        {
            foreach (var control in _appCovers)
            {
                switch (category)
                {
                    case Models.Patcher.Category.FreeToPlay:
                        control.IsVisible = control.GameInfo.App.CategoriesSettings.FreeToPlay;
                        break;
                    case Models.Patcher.Category.Multiplayer:
                        control.IsVisible = control.GameInfo.App.CategoriesSettings.Multiplayer;
                        break;
                    case Models.Patcher.Category.MacOS:
                        control.IsVisible = control.GameInfo.App.CategoriesSettings.MacOS;
                        break;
                    case Models.Patcher.Category.Mobile:
                        control.IsVisible = control.GameInfo.App.CategoriesSettings.Mobile;
                        break;
                    case Models.Patcher.Category.Installed:
                        control.IsVisible = control.GameInfo.IsInstalledGlobally;
                        break;
                    case Models.Patcher.Category.Favorites:
                        control.IsVisible = control.GameInfo.IsFavorite;
                        break;
                    // Any category value without a case here hides every tile.
                    default:
                        control.IsVisible = false;
                        break;
                }
            }
        }

        // Stored only after visibility has been applied. The library view is notified only when
        // GameLibraryContent is not null.
        SelectedCategory = category;
        _mainWindow.GameLibraryContent?.SetSelectedCategory(category);
    }

    /// <summary>Category filter and search act on the cover tiles the library shows at that moment.</summary>
    private void TakeCovers()
    {
        _appCovers.Clear();
        // If there is no cover panel, the list ends up empty and the callers' loops do nothing.
        _appCovers.AddRange(_mainWindow.GamesCovers_List?.Children.OfType<AppCoverControl>() ?? Enumerable.Empty<AppCoverControl>());
    }

    public void UpdateLabelCategory()
    {
        _mainWindow.GameLibraryContent?.UpdateCurrentCategoryLabel(SelectedCategory);
    }

    public void SearchFieldTextChanged(string searchText = "")
    {
        TakeCovers();
        foreach (var control in _appCovers)
        {
            var appName = control.GameDisplayTitle.Text.ToLower();
            var appDesc = control.GameSubtitle.Text.ToLower();

            // Case-insensitive substring match on title or subtitle, and empty or whitespace text
            // shows every tile. For example, "ZEL" matches a title "Zelda". Visibility comes from
            // the search alone, so a tile hidden by category filtering becomes visible again if it
            // matches.
            if (string.IsNullOrWhiteSpace(searchText) || appName.Contains(searchText.ToLower()) || appDesc.Contains(searchText.ToLower()))
                control.IsVisible = true;
            else
                control.IsVisible = false;
        }
    }
}
