/*
 * Avalonia window code-behind that shows and manages the DLC list for one app. The AppInfo
 * constructor builds the view model with a DLC service taken from the app's service provider, then
 * answers the view model's confirm, folder-picker and redeem-key interactions with dialogs. When
 * the window opens it asks the view model to load the list, and each batch of added items
 * schedules a short-delayed pass that finds every item's cover Image in its generated container
 * and loads its URL. On close it detaches its handlers, cleans up the view model and leaves the
 * localization manager.
 */
using System;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using Avalonia.VisualTree;
using GameLauncher.Localization;
using GameLauncher.Models.App;
using GameLauncher.Models.Dlc;
using GameLauncher.Services.Dlc;
using GameLauncher.ViewModels.Windows;
using GameLauncher.Views.Dialogs;
using ReactiveUI;

namespace GameLauncher.Views.Windows;
using App = global::GameLauncher.App;

public partial class DlcManagerWindow : Window, ILocalizable
{
    public DlcManagerWindowViewModel ViewModel { get; }

    /// <summary>
    /// Sets up only the view model and data context; no interactions, loading, localization or
    /// close handling are wired here.
    /// </summary>
    public DlcManagerWindow()
    {
        InitializeComponent();
        ViewModel = new DlcManagerWindowViewModel();
        DataContext = ViewModel;
    }

    public DlcManagerWindow(AppInfo appInfo)
    {
        InitializeComponent();
        // Registering lets later language changes reach this window; the matching Unregister runs
        // in OnWindowClosed.
        LocalizationManager.Register(this);
        RefreshLocalization();
        // If the provider is null or lacks the service, the cast yields null and that null is
        // passed to the view model.
        var dlcService = GameLauncher.App.ServiceProvider?.GetService(typeof(IDlcService)) as IDlcService;
        ViewModel = new DlcManagerWindowViewModel(appInfo, dlcService);
        DataContext = ViewModel;

        ViewModel.CloseRequested += OnCloseRequested;
        Closed += OnWindowClosed;

        // Handle confirmation prompts (uninstall)
        ViewModel.ConfirmInteraction.RegisterHandler(async context =>
        {
            var result = await LauncherConfirmDialog.ShowConfirmAsync(this, "DLC Manager",
                context.Input, LauncherConfirmType.Question);
            context.SetOutput(result);
        });

        // Handle folder picker for installation
        ViewModel.ShowFolderPicker.RegisterHandler(async context =>
        {
            var topLevel = TopLevel.GetTopLevel(this);
            if (topLevel == null)
            {
                // Without a top-level there is no storage provider, so null is returned, the same
                // value as a cancelled pick.
                context.SetOutput(null);
                return;
            }

            var options = new FolderPickerOpenOptions
            {
                Title = $"Select installation location for '{context.Input}'",
                AllowMultiple = false
            };

            try
            {
                var result = await topLevel.StorageProvider.OpenFolderPickerAsync(options);
                if (result.Count > 0)
                {
                    var uri = result[0].Path;
                    var folderPath = uri.IsAbsoluteUri ? uri.LocalPath : uri.ToString();
                    context.SetOutput(folderPath);
                }
                else
                {
                    context.SetOutput(null);
                }
            }
            catch (Exception ex)
            {
                // Picker failures are logged and reported as no selection instead of propagating
                // into the interaction.
                App.LogErrorToFile($"[DlcManagerWindow] Folder picker error: {ex.Message}");
                context.SetOutput(null);
            }
        });

        // Handle redeem key dialog for the current app
        ViewModel.ShowRedeemDialog.RegisterHandler(async context =>
        {
            var result = await RedeemKeyDialog.ShowForAppAsync(this, appInfo);
            context.SetOutput(result);
        });

        // Load cover images after the list is populated
        ViewModel.DlcItems.CollectionChanged += OnDlcItemsChanged;

        // Load DLC list once the window is opened
        Opened += async (_, _) =>
        {
            // The handler is async void, so load errors are caught and logged here rather than
            // left to escape the event.
            try
            {
                await ViewModel.LoadDlcAsync();
            }
            catch (Exception ex)
            {
                App.LogErrorToFile($"[DlcManagerWindow] Error loading DLC: {ex.Message}");
            }
        };
    }

    private void OnDlcItemsChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        // When new items are added, trigger cover image loading
        if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add && e.NewItems != null)
        {
            // Each Add event schedules its own full pass after 100 ms, so several adds in a row
            // reload every cover several times.
            DispatcherTimer.RunOnce(() =>
            {
                LoadAllCoverImages();
            }, TimeSpan.FromMilliseconds(100));
        }
    }

    #region Asset Loading

    private void LoadAllCoverImages()
    {
        var itemsControl = this.FindControl<ItemsControl>("DlcItemsControl");
        if (itemsControl == null)
            return;

        // Index i is used both for the item and ContainerFromIndex, so it relies on containers
        // following DlcItems order; items without a URL, container or matching Image are skipped.
        for (var i = 0; i < ViewModel.DlcItems.Count; i++)
        {
            var item = ViewModel.DlcItems[i];
            var imageUrl = item.Dlc.ImageUrl;
            if (string.IsNullOrEmpty(imageUrl))
                continue;

            var container = itemsControl.ContainerFromIndex(i);
            if (container == null)
                continue;

            // Determine which image control is visible (clickable vs static)
            var imageControlName = item.HasInteractionUrl ? "DlcCoverImage" : "DlcCoverImageStatic";
            // A wrong name or unrealized template gives null, and that item is silently left
            // without a cover.
            var image = FindDescendant<Image>(container, imageControlName);
            if (image == null)
                continue;

            Models.Utility.LoadImageWithMirrorFallback(imageUrl, image);
        }
    }

    #endregion

    #region Helpers

    /// <summary>
    /// Walks the whole visual subtree and returns the first control of type T with that exact name,
    /// or null if none matches.
    /// </summary>
    private static T? FindDescendant<T>(Control parent, string name) where T : Control
        => parent.GetVisualDescendants().OfType<T>().FirstOrDefault(c => c.Name == name);

    #endregion

    #region Event Handlers

    private void OnCloseRequested(object? sender, EventArgs e) => Close();

    private void OnWindowClosed(object? sender, EventArgs e)
    {
        // Detaching these handlers stops the view model from holding references back to this
        // closed window.
        ViewModel.CloseRequested -= OnCloseRequested;
        ViewModel.DlcItems.CollectionChanged -= OnDlcItemsChanged;
        ViewModel.Cleanup();
        LocalizationManager.Unregister(this);
        Closed -= OnWindowClosed;
    }

    #endregion

    #region Localization

    public void RefreshLocalization()
    {
        FlowDirection = DesktopLocalization.CurrentFlowDirection;

        Title = DesktopLocalization.Get(DesktopLocalizationID.Desktop_DlcManager_Title);

        // Each named control is checked for null before its text is set.
        if (HeaderTitle != null)
            HeaderTitle.Text = DesktopLocalization.Get(DesktopLocalizationID.Desktop_DlcManager_Title);

        if (EmptyStateText != null)
            EmptyStateText.Text = DesktopLocalization.Get(DesktopLocalizationID.Desktop_DlcManager_NoContentAvailable);

        if (LoadingText != null)
            LoadingText.Text = DesktopLocalization.Get(DesktopLocalizationID.Desktop_DlcManager_Loading);

        if (FooterHintText != null)
            FooterHintText.Text = DesktopLocalization.Get(DesktopLocalizationID.Desktop_DlcManager_FooterHint);

        if (CloseButton != null)
            CloseButton.Content = DesktopLocalization.Get(DesktopLocalizationID.Desktop_DlcManager_Close);
    }

    #endregion
}
