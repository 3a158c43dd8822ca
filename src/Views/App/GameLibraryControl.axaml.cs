/*
 * Drives a game library view: a fixed set of category list elements shows per-category game counts
 * and highlights one selection, a heading names the current category, and a wrap panel holds cover
 * controls that callers add and remove. Picking a category element updates the highlight and
 * heading, then re-raises the choice as CategorySelected, while search bar text is re-raised
 * unchanged as SearchTextChanged. Localized labels are applied during construction and again on
 * each RefreshLocalization, which also applies the current flow direction. The control builds its
 * own view model and uses it as its data context.
 */
using Avalonia.Controls;
using Avalonia.Threading;
using GameLauncher.Localization;
using GameLauncher.Models.Patcher;
using GameLauncher.Models.App;
using GameLauncher.ViewModels.App;
using GameLauncher.Views.Navigation;
using GameLauncher.Views.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace GameLauncher.Views.App
{
    public partial class GameLibraryControl : UserControl, ILocalizable
    {
        private readonly AppLibraryViewModel _viewModel;
        /// <summary>
        /// Stays null until InitializeCategoryElements runs, and SetSelectedCategory dereferences
        /// it with no null check.
        /// </summary>
        private List<ListElementControl>? categoryElements;

        public GameLibraryControl()
        {
            InitializeComponent();
            LocalizationManager.Register(this);
            _viewModel = new AppLibraryViewModel();
            DataContext = _viewModel;
            // Must run before SetupLocalization, or the heading lookup sees a null list and always
            // falls back to the All text.
            InitializeCategoryElements();
            SetupLocalization();
            // RefreshLocalization repeats SetupLocalization, so labels are set twice here, but it
            // is the step that applies FlowDirection.
            RefreshLocalization();
        }  
        
        public event Action<Category>? CategorySelected;
        public event Action<string>? SearchTextChanged;
        
        public WrapPanel GamesCoversPanel => GamesCovers_List;
        public Label CurrentCategoryLabel => lbl_CurrentCategory;
        public SearchBarControl SearchBarControl => SearchBar;

        /// <summary>
        /// A null list leaves every count as it was. Counts are stored as strings, e.g. 5 games
        /// with 2 marked FreeToPlay give "2" for free-to-play and "5" for all games, which uses the
        /// list length rather than a filter.
        /// </summary>
        public void UpdateCategoryCounts(List<AppInfo> availableGames)
        {
            if (availableGames == null) return;
            ListElement_FreeToPlay.Count = availableGames.Where(x => x.App.CategoriesSettings.FreeToPlay).Count().ToString();
            ListElement_Multiplayer.Count = availableGames.Where(x => x.App.CategoriesSettings.Multiplayer).Count().ToString();
            ListElement_MacOS.Count = availableGames.Where(x => x.App.CategoriesSettings.MacOS).Count().ToString();
            ListElement_Mobile.Count = availableGames.Where(x => x.App.CategoriesSettings.Mobile).Count().ToString();
            ListElement_Installed.Count = availableGames.Where(x => x.IsInstalledGlobally).Count().ToString();
            ListElement_AllGames.Count = availableGames.Count.ToString();
            ListElement_Favorites.Count = availableGames.Where(x => x.IsFavorite == true).Count().ToString();
        }
        
        /// <summary>
        /// Category.All and any value without its own case fall to the default and show the library
        /// text; Installed reuses the common Installed string.
        /// </summary>
        public void UpdateCurrentCategoryLabel(Category category)
        {
            switch (category)
            {
                case Category.FreeToPlay:
                    lbl_CurrentCategory.Content = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Library_FreeToPlay);
                    break;
                case Category.Multiplayer:
                    lbl_CurrentCategory.Content = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Library_Multiplayer);
                    break;
                case Category.MacOS:
                    lbl_CurrentCategory.Content = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Library_MacOS);
                    break;
                case Category.Mobile:
                    lbl_CurrentCategory.Content = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Library_Mobile);
                    break;
                case Category.Installed:
                    lbl_CurrentCategory.Content = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_Installed);
                    break;
                case Category.Favorites:
                    lbl_CurrentCategory.Content = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Library_Favorites);
                    break;
                default:
                    lbl_CurrentCategory.Content = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Library_Library);
                    break;
            }
        }
        
        public void SetSelectedCategory(Category category)
        {
            // Every element is cleared first so at most one stays highlighted.
            foreach (var element in categoryElements!)
            {
                element.IsSelected = false;
            }

            var selectedElement = categoryElements!.FirstOrDefault(x => x.Category == category);
            // With no element for the category, nothing is highlighted, yet the heading still
            // changes.
            if (selectedElement != null)
            {
                selectedElement.IsSelected = true;
            }

            UpdateCurrentCategoryLabel(category);
        }
        
        public void RefreshLocalization()
        {
            // Set before the labels are refreshed so new text is laid out in the current reading
            // direction.
            FlowDirection = DesktopLocalization.CurrentFlowDirection;
            SetupLocalization();
        }

        public void ClearGameCovers()
        {
            GamesCovers_List.Children.Clear();
        }

        public void AddGameCover(AppCoverControl gameCover)
        {
            GamesCovers_List.Children.Add(gameCover);
        }

        /// <summary>
        /// Removing a cover that is not in the panel leaves the panel unchanged.
        /// </summary>
        public void RemoveAppCover(AppCoverControl appCover)
        {
            GamesCovers_List.Children.Remove(appCover);
        }

        private void InitializeCategoryElements()
        {
            // Used for single selection and for finding which category the heading should show.
            categoryElements = new List<ListElementControl>
            {
                ListElement_AllGames,
                ListElement_FreeToPlay,
                ListElement_Multiplayer,
                ListElement_MacOS,
                ListElement_Mobile,
                ListElement_Installed,
                ListElement_Favorites,
            };
        }
        
        private void SetupLocalization()
        {
            // Any exception while setting labels is swallowed, which can leave some labels in the
            // old language.
            try
            {
                ListElement_AllGames.LabelContent = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Library_Library);
                ListElement_FreeToPlay.LabelContent = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Library_FreeToPlay);
                ListElement_Multiplayer.LabelContent = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Library_Multiplayer);
                ListElement_MacOS.LabelContent = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Library_MacOS);
                ListElement_Mobile.LabelContent = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Library_Mobile);
                ListElement_Installed.LabelContent = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_Installed);
                ListElement_Favorites.LabelContent = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Library_Favorites);

                // The heading follows the selected category, or the All text when none is selected.
                var selectedElement = categoryElements?.FirstOrDefault(x => x.IsSelected);
                UpdateCurrentCategoryLabel(selectedElement?.Category ?? Category.All);
                // The search bar is refreshed along with the sidebar so both switch language
                // together.
                SearchBar?.RefreshLocalization();
            }
            catch (Exception)
            {
            }
        }

        private void ListElement_CategorySelected(object? sender, Category category)
        {
            // Selection and heading are updated before subscribers are notified, so handlers
            // already see the new state.
            SetSelectedCategory(category);
            CategorySelected?.Invoke(category);
        }
        
        private void SearchBar_SearchTextChanged(object? sender, string searchText)
        {
            SearchTextChanged?.Invoke(searchText);
        }
    }
}
