/*
 * Connects a play button view to a shared PlayButtonViewModel and keeps the drawn buttons in step
 * with it. When the control enters a visual tree it takes the main window's PlayButtonVM, or else
 * creates its own. It then attaches pointer handlers to the executable menu items in both the
 * standard and pill layouts and to the integrated and floating settings menu items. It listens to
 * the view model's PropertyChanged to refresh menu text, corner radii, settings button colour and
 * size. Picking an executable updates the view model, closes both popups and tells the main
 * window's GameEnvironmentService. Environment dropdown mode swaps the gear icon for a chevron and
 * opens the environment selector's combo box above this control.
 */
using System;
using System.ComponentModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Projektanker.Icons.Avalonia;
using GameLauncher.Controls;
using GameLauncher.Views.Dialogs;
using GameLauncher.Services;
using GameLauncher.ViewModels.UI;

namespace GameLauncher.Views.UI;

public partial class PlayButtonControl : UserControl
{
    /// <summary>
    /// Attach events can fire more than once. This flag makes SetupEventHandlers add handlers only
    /// once, so one press never runs a handler twice.
    /// </summary>
    private bool _menuEventsConnected;
    /// <summary>
    /// The instance that currently has OnViewModelPropertyChanged attached. It is compared by
    /// reference, so re-attaching with the same view model adds no second subscription, and a new
    /// one gets the old one detached first.
    /// </summary>
    private PlayButtonViewModel? _subscribedViewModel;
    /// <summary>
    /// Set only by SetEnvironmentDropdownMode, together with the selector below. The selector can
    /// be null while the mode is on, and OpenEnvironmentDropdown then does nothing.
    /// </summary>
    private bool _isEnvironmentDropdownMode;
    private EnvironmentSelectorControl? _environmentSelector;
    
    /// <summary>
    /// Null until the first attach. Every proxy property and handler here treats null as "do
    /// nothing".
    /// </summary>
    public PlayButtonViewModel? ViewModel { get; private set; }
    
    // Expose LiveStatusControl for MainWindow to move it to the container
    public LiveStatusControl? LiveStatusBadge => LiveStatusInsidePlayButton;

    public PlayButtonControl()
    {
        // The named parts from the markup exist only after InitializeComponent, so it runs before
        // anything touches them.
        InitializeComponent();
        LoadExternalLinkIcon();
        // The view model is looked up on attach, once the control sits in a visual tree, not in
        // the constructor.
        AttachedToVisualTree += OnAttachedToVisualTree;
    }

    /// <summary>
    /// Runs on every attach, so ViewModel can change between attaches, for example from a fallback
    /// instance to the main window's shared one.
    /// </summary>
    private void OnAttachedToVisualTree(object? sender, VisualTreeAttachmentEventArgs e)
    {
        // Get ViewModel from MainWindow
        if (Application.Current?.ApplicationLifetime is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime desktop &&
            desktop.MainWindow is MainWindow mainWindow &&
            mainWindow.ViewModel?.PlayButtonVM != null)
        {
            // Sharing the main window's instance lets the window and this control read and write
            // the same selection and styling state.
            ViewModel = mainWindow.ViewModel.PlayButtonVM;
            this.DataContext = ViewModel;
        }
        else
        {
            // Fallback: create new ViewModel
            ViewModel = new PlayButtonViewModel();
            // A fallback instance is not held anywhere else, so nothing outside this control sees
            // its changes.
            this.DataContext = ViewModel;
        }
        
        // Handler wiring is idempotent. The subscription step that follows also pushes the current
        // view model values into the controls.
        SetupEventHandlers();
        SubscribeToViewModelChanges();
    }
    
    private void SetupEventHandlers()
    {
        // Skips re-wiring after the first successful call, so repeated attaches cannot stack
        // handlers.
        if (_menuEventsConnected)
            return;

        // The standard and pill items share one handler per executable. Each element is
        // null-checked because a layout may lack it.
        if (Option_PrimaryExecutable != null)
            Option_PrimaryExecutable.PointerPressed += PrimaryExecutable_PointerPressed;
        if (Option_SecondaryExecutable != null)
            Option_SecondaryExecutable.PointerPressed += SecondaryExecutable_PointerPressed;
        if (Option_PrimaryExecutablePill != null)
            Option_PrimaryExecutablePill.PointerPressed += PrimaryExecutable_PointerPressed;
        if (Option_SecondaryExecutablePill != null)
            Option_SecondaryExecutablePill.PointerPressed += SecondaryExecutable_PointerPressed;
        // Setup pointer events for integrated menu items
        if (Integrated_Option_Repair != null)
            Integrated_Option_Repair.PointerPressed += IntegratedRepair_PointerPressed;
        // Integrated and floating settings items get separate handlers, one per menu entry.
        if (Integrated_Option_ShowInExplorer != null)
            Integrated_Option_ShowInExplorer.PointerPressed += IntegratedShowInExplorer_PointerPressed;
        if (Integrated_Option_GameSettings != null)
            Integrated_Option_GameSettings.PointerPressed += IntegratedGameSettings_PointerPressed;
        if (Integrated_Option_ManageDlc != null)
            Integrated_Option_ManageDlc.PointerPressed += IntegratedManageDlc_PointerPressed;
        if (Integrated_Option_CloudSaves != null)
            Integrated_Option_CloudSaves.PointerPressed += IntegratedCloudSaves_PointerPressed;
        if (Integrated_Option_LauncherSettings != null)
            Integrated_Option_LauncherSettings.PointerPressed += IntegratedLauncherSettings_PointerPressed;
        if (Integrated_Option_Uninstall != null)
            Integrated_Option_Uninstall.PointerPressed += IntegratedUninstall_PointerPressed;
        if (Floating_Option_Repair != null)
            Floating_Option_Repair.PointerPressed += FloatingRepair_PointerPressed;
        if (Floating_Option_ShowInExplorer != null)
            Floating_Option_ShowInExplorer.PointerPressed += FloatingShowInExplorer_PointerPressed;
        if (Floating_Option_GameSettings != null)
            Floating_Option_GameSettings.PointerPressed += FloatingGameSettings_PointerPressed;
        if (Floating_Option_ManageDlc != null)
            Floating_Option_ManageDlc.PointerPressed += FloatingManageDlc_PointerPressed;
        if (Floating_Option_CloudSaves != null)
            Floating_Option_CloudSaves.PointerPressed += FloatingCloudSaves_PointerPressed;
        if (Floating_Option_LauncherSettings != null)
            Floating_Option_LauncherSettings.PointerPressed += FloatingLauncherSettings_PointerPressed;
        if (Floating_Option_Uninstall != null)
            Floating_Option_Uninstall.PointerPressed += FloatingUninstall_PointerPressed;
        
        // Set only after every available element is wired. Elements that were null at this point
        // are never wired later.
        _menuEventsConnected = true;
    }
    
    private void SubscribeToViewModelChanges()
    {
        // Before any view model exists there is nothing to subscribe to or copy.
        if (ViewModel == null)
            return;
        
        if (!ReferenceEquals(_subscribedViewModel, ViewModel))
        {
            // Detaching the previous instance stops a replaced view model from still driving this
            // control.
            if (_subscribedViewModel != null)
                _subscribedViewModel.PropertyChanged -= OnViewModelPropertyChanged;
            ViewModel.PropertyChanged += OnViewModelPropertyChanged;
            _subscribedViewModel = ViewModel;
        }
        // PropertyChanged reports only later changes, so the current values are applied once here.
        UpdatePrimaryExecutableText();
        UpdateSecondaryExecutableText();
        UpdateIntegratedCornerRadius();
        UpdateIntegratedSettingsButtonSize();
    }
    
    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Routes by property name so that each change refreshes only the visuals that depend on
        // it. A change to any styling property reruns the whole corner and colour update.
        if (e.PropertyName == nameof(PlayButtonViewModel.PrimaryExecutableMenuText))
        {
            UpdatePrimaryExecutableText();
        }
        else if (e.PropertyName == nameof(PlayButtonViewModel.SecondaryExecutableMenuText))
        {
            UpdateSecondaryExecutableText();
        }
        else if (e.PropertyName == nameof(PlayButtonViewModel.AppSettingsIntegrated)
                 || e.PropertyName == nameof(PlayButtonViewModel.PlayButtonVariant)
                 || e.PropertyName == nameof(PlayButtonViewModel.ButtonCornerRadius)
                 || e.PropertyName == nameof(PlayButtonViewModel.UsePlayButtonColorForSettings)
                 || e.PropertyName == nameof(PlayButtonViewModel.PlayButtonBackground))
        {
            UpdateIntegratedCornerRadius();
        }
        else if (e.PropertyName == nameof(PlayButtonViewModel.IsCompactPlacement)
                 || e.PropertyName == nameof(PlayButtonViewModel.PlayButtonHeight))
        {
            UpdateIntegratedSettingsButtonSize();
        }
    }
    
    private void UpdatePrimaryExecutableText()
    {
        if (ViewModel != null)
        {
            // Update Standard layout
            if (Option_PrimaryExecutable != null)
                Option_PrimaryExecutable.Text = ViewModel.PrimaryExecutableMenuText;
            // Update Pill-Shaped layout
            if (Option_PrimaryExecutablePill != null)
                Option_PrimaryExecutablePill.Text = ViewModel.PrimaryExecutableMenuText;
        }
    }
    
    private void UpdateSecondaryExecutableText()
    {
        if (ViewModel != null)
        {
            // Update Standard layout
            if (Option_SecondaryExecutable != null)
                Option_SecondaryExecutable.Text = ViewModel.SecondaryExecutableMenuText;
            // Update Pill-Shaped layout
            if (Option_SecondaryExecutablePill != null)
                Option_SecondaryExecutablePill.Text = ViewModel.SecondaryExecutableMenuText;
        }
    }
    
    private void UpdateIntegratedCornerRadius()
    {
        if (ViewModel == null)
            return;

        bool hasIntegratedSettings = ViewModel.AppSettingsIntegrated;
        // Limits the radius to 0..32. A setting of 40 draws as 32, and -5 draws as 0.
        double radius = Math.Clamp(ViewModel.ButtonCornerRadius, 0, 32);

        // CornerRadius runs top-left, top-right, bottom-right, bottom-left. With integrated
        // settings, radius 12 gives (12,0,0,12), squaring the right edge where the settings button
        // attaches. Without them, all four corners are 12.
        CornerRadius outerRadius = hasIntegratedSettings
            ? new CornerRadius(radius, 0, 0, radius)
            : new CornerRadius(radius);

        // The glow border follows the outer shape so it matches the visible button outline.
        if (playButtonGlow != null)
            playButtonGlow.CornerRadius = outerRadius;

        SetCornerRadiusIfNotNull(playButtonSingle, outerRadius);
        // The play half of a split button always has a square right edge, because the dropdown
        // button sits beside it.
        SetCornerRadiusIfNotNull(playButtonWithDropdown, new CornerRadius(radius, 0, 0, radius));
        SetCornerRadiusIfNotNull(dropdownButton, outerRadius);
        // Primary and secondary differ here: the primary button always keeps full rounding, while
        // the secondary uses the outer shape.
        SetCornerRadiusIfNotNull(primaryButton, new CornerRadius(radius));
        SetCornerRadiusIfNotNull(secondaryButton, outerRadius);

        SetCornerRadiusIfNotNull(playButtonSinglePill, outerRadius);
        SetCornerRadiusIfNotNull(playButtonWithDropdownPill, new CornerRadius(radius, 0, 0, radius));
        SetCornerRadiusIfNotNull(dropdownButtonPill, outerRadius);
        SetCornerRadiusIfNotNull(primaryButtonPill, new CornerRadius(radius));
        SetCornerRadiusIfNotNull(secondaryButtonPill, outerRadius);

        // Settings button corners: always round the attached edge.
        // Keep this independent from `hasIntegratedSettings` to avoid styling races
        // during settings toggles (which can cause temporary full-radius rendering).
        if (IntegratedSettingsButton != null)
        {
            // Mirrors the play button's shape, (0,r,r,0), so the two join into one rounded pill.
            IntegratedSettingsButton.CornerRadius = new CornerRadius(0, radius, radius, 0);

            // All three style classes are removed before one is added, so toggling the colour
            // option never leaves two conflicting classes.
            IntegratedSettingsButton.Classes.Remove("FeaturedButton");
            IntegratedSettingsButton.Classes.Remove("FeaturedButtonPill");
            IntegratedSettingsButton.Classes.Remove("AppSettingsButton");

            if (ViewModel.UsePlayButtonColorForSettings)
            {
                IntegratedSettingsButton.Classes.Add("FeaturedButton");
                // Copies the play button's current brush. A later PlayButtonBackground change
                // reruns this method to recopy it.
                IntegratedSettingsButton.Background = ViewModel.PlayButtonBackground;
                IntegratedSettingsButton.BorderBrush = null;
            }
            else
            {
                IntegratedSettingsButton.Classes.Add("AppSettingsButton");
                // ClearValue removes the local values so the class style supplies the background
                // and border again. Assigning null would instead keep a local null value.
                IntegratedSettingsButton.ClearValue(TemplatedControl.BackgroundProperty);
                IntegratedSettingsButton.ClearValue(TemplatedControl.BorderBrushProperty);
            }
        }

        if (FloatingSettingsButton != null)
        {
            if (ViewModel.UsePlayButtonColorForSettings)
                FloatingSettingsButton.Background = ViewModel.PlayButtonBackground;
            else
                FloatingSettingsButton.Background = Brush.Parse("#80000000");
        }
    }

    private void UpdateIntegratedSettingsButtonSize()
    {
        if (ViewModel == null)
            return;

        bool compact = ViewModel.IsCompactPlacement;

        // Compact placement shrinks the button from 50 to 40 wide and the icon from 20 to 16.
        if (IntegratedSettingsButton != null)
            IntegratedSettingsButton.Width = compact ? 40 : 50;

        if (IntegratedSettingsIcon != null)
            IntegratedSettingsIcon.FontSize = compact ? 16 : 20;
    }

    /// <summary>
    /// Several named buttons exist only in one layout variant, so each assignment is null-checked.
    /// </summary>
    private static void SetCornerRadiusIfNotNull(Button? button, CornerRadius cornerRadius)
    {
        if (button != null)
            button.CornerRadius = cornerRadius;
    }

    /// <summary>
    /// Proxy property for MainWindow code-behind compatibility.
    /// Actual data is stored in PlayButtonViewModel.
    /// </summary>
    public bool IsSecondaryExecutableSelected
    {
        // Before the first attach, the getter returns false and the setter drops the value without
        // error.
        get => ViewModel?.IsSecondaryExecutableSelected ?? false;
        set
        {
            if (ViewModel != null) ViewModel.IsSecondaryExecutableSelected = value;
        }
    }

    /// <summary>
    /// Proxy property for MainWindow code-behind compatibility.
    /// Actual data is stored in PlayButtonViewModel.
    /// </summary>
    public string PrimaryExecutableAbbreviation
    {
        // An empty string stands in for the abbreviation while no view model exists.
        get => ViewModel?.PrimaryExecutableAbbreviation ?? "";
        set
        {
            if (ViewModel != null) ViewModel.PrimaryExecutableAbbreviation = value;
        }
    }

    /// <summary>
    /// Proxy property for MainWindow code-behind compatibility.
    /// Actual data is stored in PlayButtonViewModel.
    /// </summary>
    public string SecondaryExecutableAbbreviation
    {
        get => ViewModel?.SecondaryExecutableAbbreviation ?? "";
        set
        {
            if (ViewModel != null) ViewModel.SecondaryExecutableAbbreviation = value;
        }
    }

    /// <summary>
    /// Proxy property for MainWindow code-behind compatibility.
    /// Actual data is stored in PlayButtonViewModel.
    /// </summary>
    public string SelectedExecutableAbbreviation
    {
        get => ViewModel?.SelectedExecutableAbbreviation ?? "";
        set
        {
            if (ViewModel != null) ViewModel.SelectedExecutableAbbreviation = value;
        }
    }

    /// <summary>
    /// With glow enabled, hovering turns on the view model's glow and keeps full opacity. Otherwise
    /// the button dims to 0.75 as the hover cue.
    /// </summary>
    private void PlayButton_PointerEntered(object? sender, PointerEventArgs e)
    {
        if (ViewModel == null || sender is not Button button)
            return;

        if (ViewModel.PlayButtonGlowEnabled)
        {
            ViewModel.SetHoverGlow(true);
            button.Opacity = 1.0;
        }
        else
        {
            button.Opacity = 0.75;
        }
    }
    
    private void PlayButton_PointerExited(object? sender, PointerEventArgs e)
    {
        // Only Button senders are handled, because the opacity change needs the concrete button.
        if (ViewModel == null || sender is not Button button)
            return;

        if (ViewModel.PlayButtonGlowEnabled)
        {
            ViewModel.SetHoverGlow(false);
        }
        // Opacity is reset regardless of the glow setting, which also undoes a dim if that setting
        // changed while the pointer was over the button.
        button.Opacity = 1.0;
    }

    private void DropdownButton_Click(object? sender, RoutedEventArgs e)
    {
        // Only the pill dropdown toggles the pill popup. Any other sender, including the pill when
        // its popup is null, toggles the standard popup.
        if (sender == dropdownButtonPill && ExecutablePopupPill != null)
        {
            ExecutablePopupPill.IsOpen = !ExecutablePopupPill.IsOpen;
        }
        else
        {
            if (ExecutablePopup != null)
                ExecutablePopup.IsOpen = !ExecutablePopup.IsOpen;
        }
    }

    private void PrimaryExecutable_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (ViewModel != null)
        {
            // The selection and abbreviation are set before closing and notifying, so the view
            // model already holds the new choice when the service is told.
            ViewModel.IsSecondaryExecutableSelected = false;
            ViewModel.SelectedExecutableAbbreviation = ViewModel.PrimaryExecutableAbbreviation;
            // Closes both the standard and pill popups, whichever one was open.
            ClosePopup();

            // Notify GameEnvironmentService about the change (for game launching)
            if (Avalonia.Application.Current?.ApplicationLifetime is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime desktop &&
                desktop.MainWindow is MainWindow mainWindow)
            {
                // false marks the primary executable. The service is told only when the main
                // window is a MainWindow.
                mainWindow.GameEnvironmentService?.UpdateSelectedExecutable(false);
            }
        }
    }

    private void SecondaryExecutable_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (ViewModel != null)
        {
            // Mirrors the primary handler, with true marking the secondary executable.
            ViewModel.IsSecondaryExecutableSelected = true;
            ViewModel.SelectedExecutableAbbreviation = ViewModel.SecondaryExecutableAbbreviation;
            ClosePopup();

            // Notify GameEnvironmentService about the change (for game launching)
            if (Avalonia.Application.Current?.ApplicationLifetime is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime desktop &&
                desktop.MainWindow is MainWindow mainWindow)
            {
                mainWindow.GameEnvironmentService?.UpdateSelectedExecutable(true);
            }
        }
    }

    /// <summary>
    /// Null-checked because each popup belongs to one layout variant.
    /// </summary>
    private void ClosePopup()
    {
        if (ExecutablePopup != null)
            ExecutablePopup.IsOpen = false;
        if (ExecutablePopupPill != null)
            ExecutablePopupPill.IsOpen = false;
    }
    
    /// <summary>
    /// Enables or disables environment dropdown mode for the settings gear button.
    /// When enabled, clicking the gear button opens the environment selector dropdown.
    /// </summary>
    public void SetEnvironmentDropdownMode(bool enabled, EnvironmentSelectorControl? envSelector = null)
    {
        // The selector is replaced on every call, so disabling with no argument also clears it.
        _isEnvironmentDropdownMode = enabled;
        _environmentSelector = envSelector;
        
        // Change gear icon to chevron to indicate dropdown behavior
        string iconValue = enabled ? "fa-solid fa-chevron-down" : "fa-solid fa-gear";
        if (IntegratedSettingsIcon != null)
            IntegratedSettingsIcon.Value = iconValue;
        if (FloatingSettingsIcon != null)
            FloatingSettingsIcon.Value = iconValue;
    }

    private void OpenEnvironmentDropdown()
    {
        if (_environmentSelector == null) return;
        
        // Access the inner ComboBox and open its dropdown
        var comboBox = _environmentSelector.DropdownEnvironment;
        if (comboBox != null)
        {
            // Applying the template makes its parts, including the popup, exist even if the combo
            // box has never been shown.
            comboBox.ApplyTemplate();
            
            // Find the Popup and position it relative to the PlayButtonControl
            var popup = comboBox.FindDescendantOfType<Popup>();
            if (popup != null)
            {
                // Opens the list above this control instead of below the combo box, which may sit
                // elsewhere.
                popup.Placement = Avalonia.Controls.PlacementMode.Top;
                popup.PlacementTarget = this;
            }
            
            // Toggles rather than opens, so a second press closes the list.
            comboBox.IsDropDownOpen = !comboBox.IsDropDownOpen;
        }
    }
}
