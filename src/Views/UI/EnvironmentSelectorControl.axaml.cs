/*
 * Shows a dropdown of an app's environments and keeps it in step with the main window's
 * environment service. PopulateEnvironments filters the given list, fills the combo with items
 * whose Tag holds each environment object, picks an index and writes the service's current
 * selection. It detaches the change handler while it does so, so that repopulating does not
 * trigger a switch. Later user picks go through Dropdown_Environment_SelectionChanged. That
 * handler maps the tagged environment back into the service's list by Id, awaits the switch,
 * refreshes live status and then raises EnvironmentSelectionChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Interactivity;
using GameLauncher.Localization;
using GameLauncher.ViewModels.UI;

namespace GameLauncher.Views.UI;
using App = global::GameLauncher.App;

public partial class EnvironmentSelectorControl : UserControl, ILocalizable
{
    /// <summary>
    /// Created in the constructor and used only as the DataContext in the code here.
    /// </summary>
    private readonly EnvironmentSelectorViewModel _viewModel;

    /// <summary>
    /// Raised only after ChangeEnvironmentAsync completes without throwing, passing on the combo's
    /// own sender and selection args.
    /// </summary>
    public event EventHandler<SelectionChangedEventArgs>? EnvironmentSelectionChanged;
    public event EventHandler<RoutedEventArgs>? GameSettingsClicked;

    /// <summary>
    /// InitializeComponent must run first so the named controls exist before RefreshLocalization
    /// reads lbl_EnvironmentTitle.
    /// </summary>
    public EnvironmentSelectorControl()
    {
        InitializeComponent();

        // Register with localization manager for live updates
        LocalizationManager.Register(this);

        // Create and set the ViewModel
        _viewModel = new EnvironmentSelectorViewModel();
        DataContext = _viewModel;

        // Registration only covers later language changes, so the current language is applied once
        // here.
        RefreshLocalization();
    }

    public void RefreshLocalization()
    {
        // Setting FlowDirection on the control lets right-to-left languages mirror its whole
        // layout.
        FlowDirection = DesktopLocalization.CurrentFlowDirection;
        
        // The null check skips the title when the template has not produced the label.
        if (lbl_EnvironmentTitle != null)
        {
            lbl_EnvironmentTitle.Text = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_Environment).ToUpper();
        }
    }

    /// <summary>
    /// An async void handler cannot report errors to its caller, so the switch work sits inside
    /// try/catch and failures are only logged. It also fires when SetSelectedEnvironment or
    /// SetSelectedEnvironmentById changes the index, because the handler is attached outside
    /// PopulateEnvironments.
    /// </summary>
    public async void Dropdown_Environment_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        App.LogErrorToFile($"[EnvironmentSelector/EVENT] SelectionChanged triggered - sender: {sender?.GetType().Name}, SelectedIndex: {(sender as ComboBox)?.SelectedIndex}");

        var combo = sender as ComboBox;
        // An index of -1, for example after items are cleared, a non-combo sender, or a
        // non-desktop app lifetime all end the handler with only a log line.
        if (combo == null || combo.SelectedIndex < 0 ||
            Avalonia.Application.Current?.ApplicationLifetime is not Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime desktop)
        {
            App.LogErrorToFile($"[EnvironmentSelector/EVENT] Early return - ComboBox valid: {sender is ComboBox}, SelectedIndex: {(sender as ComboBox)?.SelectedIndex}, Desktop lifetime valid: {Avalonia.Application.Current?.ApplicationLifetime is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime}");
            return;
        }

        // Close the dropdown popup after selection
        combo.IsDropDownOpen = false;

        // Defensively grab the current main window
        if (desktop.MainWindow is not MainWindow mainWindow)
        {
            App.LogErrorToFile($"[EnvironmentSelector/EVENT] MainWindow is null");
            return;
        }

        App.LogErrorToFile($"[EnvironmentSelector/EVENT] SelectedItem type: {combo.SelectedItem?.GetType().Name}");

        try
        {
            // Get selected environment from Tag instead of Content (Content gets localized)
            var selectedItem = combo.SelectedItem as ComboBoxItem;
            // The environment is read from Tag because Content holds the display name, which can
            // change with localization.
            if (selectedItem?.Tag is GameLauncher.Models.App.AppEnvironmentDto selectedEnvironment)
            {
                App.LogErrorToFile($"[EnvironmentSelector/EVENT] Found environment in Tag: '{selectedEnvironment.DisplayName}' (ID: {selectedEnvironment.Id})");
                // The combo shows a filtered list, so its index cannot be used directly. With a
                // service list of Production, Staging (disabled) and Dev, the combo shows
                // Production and Dev. Picking Dev is combo index 1 but envIndex 2.
                int envIndex = mainWindow.GameEnvironmentService.Environments.FindIndex(e => e.Id == selectedEnvironment.Id);

                if (envIndex >= 0)
                {
                    App.LogErrorToFile($"EnvironmentSelector: User selected '{selectedEnvironment.DisplayName}' (ID: {selectedEnvironment.Id}), found at index {envIndex} in ENVIRONMENTS list");

                    // Analytics: user-initiated environment switch via dropdown
                    GameLauncher.Services.Analytics.AnalyticsService.TrackUiClick(
                        "action-app",
                        "change-environment",
                        selectedEnvironment.DisplayName,
                        appId: mainWindow.CurrentApp?.App?.Id);

                    // Awaiting here means RefreshLiveStatus and the subscribers run only after the
                    // service has switched.
                    await mainWindow.GameEnvironmentService.ChangeEnvironmentAsync(envIndex);
                    mainWindow.RefreshLiveStatus();

                    // Broadcast to subscribers.
                    EnvironmentSelectionChanged?.Invoke(sender, e);
                }
                else
                {
                    // An Id missing from the service list makes no switch and raises no event.
                    App.LogErrorToFile($"EnvironmentSelector: ERROR - Could not find environment ID {selectedEnvironment.Id} in ENVIRONMENTS list");
                }
            }
            else
            {
                App.LogErrorToFile($"[EnvironmentSelector/EVENT] SelectedItem is not ComboBoxItem or Tag is not AppEnvironmentDto - SelectedItem: {combo.SelectedItem}, Tag: {(combo.SelectedItem as ComboBoxItem)?.Tag}");
            }
        }
        catch (Exception ex)
        {
            // On failure the event is not raised and the combo keeps showing the new pick even
            // though the service may not have switched.
            App.LogErrorToFile($"EnvironmentSelector: Exception changing environment - {ex.Message}\nStack trace: {ex.StackTrace}");
        }
    }

    public void ShowGameSettingsClicked(object? sender, RoutedEventArgs e)
    {
        // Analytics: user opened the App Settings dialog from the toolbar.
        var parentAppId = (Avalonia.Application.Current?.ApplicationLifetime
                as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime)
            ?.MainWindow is GameLauncher.MainWindow mw
            ? mw.CurrentApp?.App?.Id
            : null;

        GameLauncher.Services.Analytics.AnalyticsService.TrackUiClick(
            "action-app",
            "app-settings",
            "App Settings (Environment Selector)",
            appId: parentAppId);

        // Subscribers receive the button's sender and routed args unchanged.
        GameSettingsClicked?.Invoke(sender, e);
    }

    /// <summary>
    /// Populates the environment dropdown with enabled environments.
    /// </summary>
    public void PopulateEnvironments(
        List<GameLauncher.Models.App.AppEnvironmentDto> environments,
        MainWindow mainWindow,
        bool preserveCurrentSelection = true,
        GameLauncher.Models.App.AppInfo? currentApp = null)
    {
        // Null, empty or missing inputs return before the dropdown is touched, so the previous
        // items and selection stay as they were.
        App.LogErrorToFile($"[EnvironmentSelector/POPULATE] PopulateEnvironments called - Environments: {environments?.Count ?? 0}, PreserveSelection: {preserveCurrentSelection}");

        if (environments == null || environments.Count == 0)
        {
            App.LogErrorToFile($"[EnvironmentSelector/POPULATE] Environments null or empty, returning");
            return;
        }

        if (mainWindow == null)
        {
            App.LogErrorToFile($"[EnvironmentSelector/POPULATE] MainWindow is null");
            return;
        }

        // Fallback to mainWindow's CurrentApp if not explicitly provided
        if (currentApp == null)
        {
            // With no app passed in or found on the window, currentApp stays null and
            // IsEnvironmentUnlocked hides every hidden environment.
            currentApp = mainWindow.GameLibraryService?.CurrentApp;
        }

        App.LogErrorToFile($"EnvironmentSelector: PopulateEnvironments called. Total environments: {environments.Count}, preserveCurrentSelection: {preserveCurrentSelection}, CurrentSelectedEnvironment: {mainWindow.GameEnvironmentService.CurrentSelectedEnvironment?.DisplayName} (ID: {mainWindow.GameEnvironmentService.CurrentSelectedEnvironment?.Id})");

        // Filter to show only enabled environments.
        // Hidden environments are shown only if they're unlocked (IsSystem, or ID is in UnlockedEnvironmentIds).
        var enabledEnvironments = environments
            .Where(e => e.IsEnabled && (!e.IsHidden || IsEnvironmentUnlocked(e, currentApp)))
            .ToList();

        App.LogErrorToFile($"EnvironmentSelector: Filtered to {enabledEnvironments.Count} enabled environments: {string.Join(", ", enabledEnvironments.Select(e => $"{e.DisplayName}(ID:{e.Id})"))}");

        // If no enabled environments, show Production as fallback
        if (enabledEnvironments.Count == 0)
        {
            // The name match ignores case. If no environment is named Production, the whole
            // unfiltered list is shown, including disabled and hidden entries.
            var defaultEnv = environments.FirstOrDefault(e => e.Name.Equals("Production", StringComparison.OrdinalIgnoreCase));
            if (defaultEnv != null)
            {
                enabledEnvironments = new List<GameLauncher.Models.App.AppEnvironmentDto> { defaultEnv };
            }
            else
            {
                enabledEnvironments = environments;
            }
        }

        // Store current selection ID before repopulating (if we're preserving it)
        long? currentEnvironmentId = null;
        // The flag is set only when the stored environment is in the full list and is disabled.
        // One that was filtered out as hidden and locked is not flagged and falls through to index
        // 0 below.
        bool currentEnvironmentIsDisabled = false;
        if (preserveCurrentSelection && mainWindow.GameEnvironmentService.CurrentSelectedEnvironment != null)
        {
            currentEnvironmentId = mainWindow.GameEnvironmentService.CurrentSelectedEnvironment.Id;

            // Check if the current selection is disabled - if so, we should default to Production
            var selectedEnvironment = environments.FirstOrDefault(e => e.Id == currentEnvironmentId);
            currentEnvironmentIsDisabled = selectedEnvironment != null && !selectedEnvironment.IsEnabled;

            App.LogErrorToFile($"EnvironmentSelector: Preserving environment ID {currentEnvironmentId}, disabled: {currentEnvironmentIsDisabled}");
        }

        // Remove the event handler before clearing and repopulating to prevent duplicate firings
        Dropdown_Environment.SelectionChanged -= Dropdown_Environment_SelectionChanged;

        // Clearing would drop the selection to -1, which is why the handler was detached first.
        Dropdown_Environment.Items.Clear();

        foreach (var environment in enabledEnvironments)
        {
            var comboBoxItem = new ComboBoxItem
            {
                Content = environment.DisplayName,
                FontWeight = Avalonia.Media.FontWeight.Bold,
                FontFamily = new Avalonia.Media.FontFamily("Montserrat"),
                Tag = environment
            };
            Dropdown_Environment.Items.Add(comboBoxItem);
        }

        // Set selected index
        if (Dropdown_Environment.Items.Count > 0)
        {
            // Index 0 is the result whenever neither branch below finds a better match.
            int selectedIndex = 0;

            // If the previous selection is disabled, default to Production instead
            if (currentEnvironmentIsDisabled)
            {
                var productionEnv = enabledEnvironments.FirstOrDefault(e => e.Name.Equals("Production", StringComparison.OrdinalIgnoreCase));
                if (productionEnv != null)
                {
                    // If Production is itself not in the filtered list, the index stays 0.
                    selectedIndex = enabledEnvironments.IndexOf(productionEnv);
                }
            }
            else if (preserveCurrentSelection && currentEnvironmentId.HasValue)
            {
                // Find the index of the previously selected environment in the FILTERED list
                bool foundMatch = false;
                // The search runs over the filtered list because that is the order of the combo's
                // items.
                for (int i = 0; i < enabledEnvironments.Count; i++)
                {
                    if (enabledEnvironments[i].Id == currentEnvironmentId.Value)
                    {
                        selectedIndex = i;
                        foundMatch = true;
                        App.LogErrorToFile($"EnvironmentSelector: Found matching environment at index {selectedIndex}: {enabledEnvironments[i].DisplayName}");
                        break;
                    }
                }
                if (!foundMatch)
                {
                    App.LogErrorToFile($"EnvironmentSelector: Could not find environment with ID {currentEnvironmentId} in enabled environments list. Defaulting to index 0.");
                }
            }

            App.LogErrorToFile($"EnvironmentSelector: Setting dropdown to index {selectedIndex}");
            // With the handler detached, this does not call ChangeEnvironmentAsync; the service is
            // updated directly below instead.
            Dropdown_Environment.SelectedIndex = selectedIndex;

            // Update the environment service's current selection to match
            // This ensures the service and UI are in sync
            if (selectedIndex < enabledEnvironments.Count)
            {
                // A plain assignment here, so unlike a user pick there is no
                // ChangeEnvironmentAsync call, no live status refresh and no
                // EnvironmentSelectionChanged event.
                mainWindow.GameEnvironmentService.CurrentSelectedEnvironment = enabledEnvironments[selectedIndex];
                App.LogErrorToFile($"EnvironmentSelector: Updated CurrentSelectedEnvironment to '{enabledEnvironments[selectedIndex].DisplayName}' (ID: {enabledEnvironments[selectedIndex].Id})");
            }
        }

        // Re-attach the event handler after repopulating and setting selected index
        Dropdown_Environment.SelectionChanged += Dropdown_Environment_SelectionChanged;
        // Forces a layout pass so the new items and selection are measured right away.
        Dropdown_Environment.UpdateLayout();
    }

    /// <summary>
    /// Sets the selected environment by name
    /// </summary>
    public void SetSelectedEnvironment(string environmentName)
    {
        // A null or empty name leaves the selection unchanged.
        if (string.IsNullOrEmpty(environmentName))
            return;

        for (int i = 0; i < Dropdown_Environment.Items.Count; i++)
        {
            // The comparison is exact and case-sensitive against the display name in Content. A
            // localized name that differs finds no match and changes nothing.
            if (Dropdown_Environment.Items[i] is ComboBoxItem item &&
                item.Content?.ToString() == environmentName)
            {
                // Changing the index here runs the attached handler, which switches the service's
                // environment.
                Dropdown_Environment.SelectedIndex = i;
                break;
            }
        }
    }

    /// <summary>
    /// Sets the selected environment by environment ID (works with localized display names)
    /// </summary>
    public void SetSelectedEnvironmentById(long environmentId)
    {
        // Matching on the tagged Id does not depend on display text. An Id with no matching item
        // leaves the selection unchanged.
        for (int i = 0; i < Dropdown_Environment.Items.Count; i++)
        {
            if (Dropdown_Environment.Items[i] is ComboBoxItem item &&
                item.Tag is GameLauncher.Models.App.AppEnvironmentDto env &&
                env.Id == environmentId)
            {
                Dropdown_Environment.SelectedIndex = i;
                break;
            }
        }
    }

    /// <summary>
    /// Determines if an environment is unlocked and should be displayed
    /// </summary>
    private bool IsEnvironmentUnlocked(GameLauncher.Models.App.AppEnvironmentDto environment, GameLauncher.Models.App.AppInfo? appInfo)
    {
        // With no app info, hidden environments stay locked.
        if (appInfo == null || environment == null)
            return false;

        // Non-hidden environments are always unlocked
        if (!environment.IsHidden)
            return true;

        // System environments are always unlocked
        if (environment.IsSystem)
            return true;

        // Check if this environment is in the user's unlocked environments list
        if (appInfo.UnlockedEnvironmentIds != null && appInfo.UnlockedEnvironmentIds.Contains(environment.Id))
            return true;

        // A hidden, non-system environment with a null unlocked list, or one whose Id is not in
        // it, is locked.
        return false;
    }

    /// <summary>
    /// These properties expose the named template controls so other code can reach them without
    /// going through this class's methods.
    /// </summary>
    public ComboBox DropdownEnvironment => Dropdown_Environment;

    public TextBlock EnvironmentTitleLabel => lbl_EnvironmentTitle;

    public LiveStatusControl LiveStatusIndicator => LiveStatusEnvironmentRow;
}
