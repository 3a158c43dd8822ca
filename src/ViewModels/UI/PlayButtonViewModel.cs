/*
 * View-model state for a game launcher's play button, exposed as ReactiveUI properties for
 * Avalonia bindings. Most setters store a value through RaiseAndSetIfChanged. Some also raise
 * notifications for computed properties that read them: the six Show* layout flags,
 * IsCompactPlacement and the executable menu and abbreviation texts. The glow shadow is derived
 * from the background brush, so setting PlayButtonBackground recomputes it and SetHoverGlow swaps
 * it on hover. The three commands route clicks to the main window's GameLaunchOrchestrator. The
 * primary and secondary commands first tell GameEnvironmentService which executable is selected.
 */
using System;
using System.Windows.Input;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using ReactiveUI;
using GameLauncher;
using System.Threading.Tasks;
using Avalonia.Controls.ApplicationLifetimes;
using GameLauncher.Helpers;

namespace GameLauncher.ViewModels.UI
{
    using App = global::GameLauncher.App;
	public class PlayButtonViewModel : ReactiveObject
	{
		private bool isSecondaryExecutableSelected;
		/// <summary>
		/// SelectedExecutableAbbreviationText reads this flag to choose between the primary and
		/// secondary names, so the setter raises it too. That extra notification fires on every
		/// assignment, even when RaiseAndSetIfChanged found no change.
		/// </summary>
		public bool IsSecondaryExecutableSelected
		{
			get { return this.isSecondaryExecutableSelected; }
			set
			{
				this.RaiseAndSetIfChanged<PlayButtonViewModel, bool>(ref this.isSecondaryExecutableSelected, value, "IsSecondaryExecutableSelected");
				this.RaisePropertyChanged("SelectedExecutableAbbreviationText");
			}
		}

		/// <summary>
		/// Both PrimaryExecutableMenuText and SelectedExecutableAbbreviationText are computed from
		/// this value, so both are re-announced after each set.
		/// </summary>
		public string PrimaryExecutableAbbreviation
		{
			get { return this.primaryExecutableAbbreviation; }
			set
			{
				this.RaiseAndSetIfChanged<PlayButtonViewModel, string>(ref this.primaryExecutableAbbreviation, value, "PrimaryExecutableAbbreviation");
				this.RaisePropertyChanged("PrimaryExecutableMenuText");
				this.RaisePropertyChanged("SelectedExecutableAbbreviationText");
			}
		}
		public string SecondaryExecutableAbbreviation
		{
			get { return this.secondaryExecutableAbbreviation; }
			set
			{
				this.RaiseAndSetIfChanged<PlayButtonViewModel, string>(ref this.secondaryExecutableAbbreviation, value, "SecondaryExecutableAbbreviation");
				this.RaisePropertyChanged("SecondaryExecutableMenuText");
				this.RaisePropertyChanged("SelectedExecutableAbbreviationText");
			}
		}
		/// <summary>
		/// Stored independently; SelectedExecutableAbbreviationText does not read it and setting it
		/// raises no other notification.
		/// </summary>
		public string SelectedExecutableAbbreviation
		{
			get { return this.selectedExecutableAbbreviation; }
			set { this.RaiseAndSetIfChanged<PlayButtonViewModel, string>(ref this.selectedExecutableAbbreviation, value, "SelectedExecutableAbbreviation"); }
		}

		/// <summary>
		/// Feeds the menu text and, when no abbreviation is set, the two-letter fallback in
		/// SelectedExecutableAbbreviationText, so both are re-announced.
		/// </summary>
		public string PrimaryExecutableDisplayName
		{
			get { return this.primaryExecutableDisplayName; }
			set
			{
				this.RaiseAndSetIfChanged<PlayButtonViewModel, string>(ref this.primaryExecutableDisplayName, value, "PrimaryExecutableDisplayName");
				this.RaisePropertyChanged("PrimaryExecutableMenuText");
				this.RaisePropertyChanged("SelectedExecutableAbbreviationText");
			}
		}
		public string SecondaryExecutableDisplayName
		{
			get { return this.secondaryExecutableDisplayName; }
			set
			{
				this.RaiseAndSetIfChanged<PlayButtonViewModel, string>(ref this.secondaryExecutableDisplayName, value, "SecondaryExecutableDisplayName");
				this.RaisePropertyChanged("SecondaryExecutableMenuText");
				this.RaisePropertyChanged("SelectedExecutableAbbreviationText");
			}
		}
		public PlayButtonDisplayMode DisplayMode
		{
			get { return this._displayMode; }
			set
			{
				// The explicit equality guard means assigning the current mode raises nothing, not
				// even the six visibility flags.
				if (this._displayMode != value)
				{
					this._displayMode = value;
					this.RaisePropertyChanged("DisplayMode");
					RaiseVariantVisibilityChanged();
				}
			}
		}

		/// <summary>
		/// Each of the six Show* flags depends on both DisplayMode and PlayButtonVariant, so both
		/// setters call this after a change.
		/// </summary>
		private void RaiseVariantVisibilityChanged()
		{
			this.RaisePropertyChanged("ShowSinglePlayButton");
			this.RaisePropertyChanged("ShowSinglePlayButtonWithDropdown");
			this.RaisePropertyChanged("ShowDoublePlayButton");
			this.RaisePropertyChanged("ShowPillSinglePlayButton");
			this.RaisePropertyChanged("ShowPillSinglePlayButtonWithDropdown");
			this.RaisePropertyChanged("ShowPillDoublePlayButton");
		}

		/// <summary>
		/// Compared case-insensitively to "Pill" by IsPillVariant; any other value, including the
		/// "Default" initial value or null, selects the non-pill layouts.
		/// </summary>
		public string PlayButtonVariant
		{
			get { return this.playButtonVariant; }
			set
			{
				this.RaiseAndSetIfChanged<PlayButtonViewModel, string>(ref this.playButtonVariant, value, "PlayButtonVariant");
				RaiseVariantVisibilityChanged();
			}
		}

		public string PlayButtonPosition
		{
			get { return this.playButtonPosition; }
			set
			{
				// IsCompactPlacement reads only this property, so it is re-announced here.
				this.RaiseAndSetIfChanged<PlayButtonViewModel, string>(ref this.playButtonPosition, value, "PlayButtonPosition");
				this.RaisePropertyChanged("IsCompactPlacement");
			}
		}

		/// <summary>
		/// True only for "TopLeft" or "TopCenter" in any letter case; the initial "LeftPanel", null
		/// and any other string give false.
		/// </summary>
		public bool IsCompactPlacement =>
			string.Equals(PlayButtonPosition, "TopLeft", StringComparison.OrdinalIgnoreCase)
			|| string.Equals(PlayButtonPosition, "TopCenter", StringComparison.OrdinalIgnoreCase);

		public bool AppSettingsIntegrated
		{
			get { return this.appSettingsIntegrated; }
			set { this.RaiseAndSetIfChanged<PlayButtonViewModel, bool>(ref this.appSettingsIntegrated, value, "AppSettingsIntegrated"); }
		}

		public bool AppSettingsFloating
		{
			get { return this.appSettingsFloating; }
			set { this.RaiseAndSetIfChanged<PlayButtonViewModel, bool>(ref this.appSettingsFloating, value, "AppSettingsFloating"); }
		}

		public bool AppSettingsSeparated
		{
			get { return this.appSettingsSeparated; }
			set { this.RaiseAndSetIfChanged<PlayButtonViewModel, bool>(ref this.appSettingsSeparated, value, "AppSettingsSeparated"); }
		}

		public int ButtonCornerRadius
		{
			get { return this.buttonCornerRadius; }
			set { this.RaiseAndSetIfChanged<PlayButtonViewModel, int>(ref this.buttonCornerRadius, value, "ButtonCornerRadius"); }
		}

		public bool UsePlayButtonColorForSettings
		{
			get { return this.usePlayButtonColorForSettings; }
			set { this.RaiseAndSetIfChanged<PlayButtonViewModel, bool>(ref this.usePlayButtonColorForSettings, value, "UsePlayButtonColorForSettings"); }
		}

		public double PlayButtonHeight
		{
			get { return this.playButtonHeight; }
			set { this.RaiseAndSetIfChanged<PlayButtonViewModel, double>(ref this.playButtonHeight, value, "PlayButtonHeight"); }
		}

		public double PlayButtonWidth
		{
			get { return this.playButtonWidth; }
			set { this.RaiseAndSetIfChanged<PlayButtonViewModel, double>(ref this.playButtonWidth, value, "PlayButtonWidth"); }
		}

		/// <summary>
		/// DisplayMode picks the layout and IsPillVariant picks the pill or plain form, so at most
		/// one of these six flags is true at a time. For example, SinglePlayButtonWithDropdown with
		/// variant "pill" makes only ShowPillSinglePlayButtonWithDropdown true.
		/// </summary>
		public bool ShowSinglePlayButton => DisplayMode == PlayButtonDisplayMode.SinglePlayButton && !IsPillVariant;
		public bool ShowSinglePlayButtonWithDropdown => DisplayMode == PlayButtonDisplayMode.SinglePlayButtonWithDropdown && !IsPillVariant;
		public bool ShowDoublePlayButton => DisplayMode == PlayButtonDisplayMode.DoublePlayButton && !IsPillVariant;
		public bool ShowPillSinglePlayButton => DisplayMode == PlayButtonDisplayMode.SinglePlayButton && IsPillVariant;
		public bool ShowPillSinglePlayButtonWithDropdown => DisplayMode == PlayButtonDisplayMode.SinglePlayButtonWithDropdown && IsPillVariant;
		public bool ShowPillDoublePlayButton => DisplayMode == PlayButtonDisplayMode.DoublePlayButton && IsPillVariant;

		/// <summary>
		/// string.Equals with OrdinalIgnoreCase handles a null variant without throwing and returns
		/// false.
		/// </summary>
		private bool IsPillVariant => string.Equals(PlayButtonVariant, "Pill", StringComparison.OrdinalIgnoreCase);    
		public Bitmap PlayButtonTextureSource
		{
			get { return this.playButtonTextureSource; }
			set { this.RaiseAndSetIfChanged<PlayButtonViewModel, Bitmap?>(ref this.playButtonTextureSource, value, "PlayButtonTextureSource");
			}
		}

		public double PlayButtonTextureOpacity
		{
			get { return this.playButtonTextureOpacity; }
			set { this.RaiseAndSetIfChanged<PlayButtonViewModel, double>(ref this.playButtonTextureOpacity, value, "PlayButtonTextureOpacity"); }
		}

		public bool PlayButtonGlowEnabled
		{
			get { return this.playButtonGlowEnabled; }
			set { this.RaiseAndSetIfChanged<PlayButtonViewModel, bool>(ref this.playButtonGlowEnabled, value, "PlayButtonGlowEnabled"); }
		}

		/// <summary>
		/// Written by UpdateGlowBoxShadow and SetHoverGlow whenever the background or hover state
		/// changes, so a value set here directly lasts only until the next such call.
		/// </summary>
		public BoxShadows PlayButtonGlowBoxShadow
		{
			get { return this.playButtonGlowBoxShadow; }
			set { this.RaiseAndSetIfChanged<PlayButtonViewModel, BoxShadows>(ref this.playButtonGlowBoxShadow, value, "PlayButtonGlowBoxShadow"); }
		}

		public IBrush PlayButtonTextForeground
		{
			get { return this.playButtonTextForeground; }
			set { this.RaiseAndSetIfChanged<PlayButtonViewModel, IBrush>(ref this.playButtonTextForeground, value, "PlayButtonTextForeground"); }
		}

		public bool PlayButtonTextOutlineEnabled
		{
			get { return this.playButtonTextOutlineEnabled; }
			set { this.RaiseAndSetIfChanged<PlayButtonViewModel, bool>(ref this.playButtonTextOutlineEnabled, value, "PlayButtonTextOutlineEnabled"); }
		}

		public IBrush PlayButtonTextOutlineStroke
		{
			get { return this.playButtonTextOutlineStroke; }
			set { this.RaiseAndSetIfChanged<PlayButtonViewModel, IBrush>(ref this.playButtonTextOutlineStroke, value, "PlayButtonTextOutlineStroke"); }
		}

		public double PlayButtonTextOutlineThickness
		{
			get { return this.playButtonTextOutlineThickness; }
			set { this.RaiseAndSetIfChanged<PlayButtonViewModel, double>(ref this.playButtonTextOutlineThickness, value, "PlayButtonTextOutlineThickness"); }
		}
		public IBrush PlayButtonBackground
		{
			get { return this.playButtonBackground; }
			set
			{
				// After storing the brush, the resting glow is rebuilt from it; this replaces any
				// hover glow currently shown.
				this.RaiseAndSetIfChanged<PlayButtonViewModel, IBrush>(ref this.playButtonBackground, value, "PlayButtonBackground");
				this.UpdateGlowBoxShadow();
			}
		}

		/// <summary>
		/// Set in the constructor to a command that forwards to the launch orchestrator;
		/// PlayButtonEnabled is a separate property and is not tied to this command here.
		/// </summary>
		public ICommand PlayButtonCommand
		{
			get { return this.playButtonCommand; }
			set { this.RaiseAndSetIfChanged<PlayButtonViewModel, ICommand>(ref this.playButtonCommand, value, "PlayButtonCommand"); }
		}

		public bool PlayButtonEnabled
		{
			get { return this.playButtonEnabled; }
			set { this.RaiseAndSetIfChanged<PlayButtonViewModel, bool>(ref this.playButtonEnabled, value, "PlayButtonEnabled"); }
		}

		public ICommand PlayPrimaryButtonCommand
		{
			get { return this.playPrimaryButtonCommand; }
			set { this.RaiseAndSetIfChanged<PlayButtonViewModel, ICommand>(ref this.playPrimaryButtonCommand, value, "PlayPrimaryButtonCommand"); }
		}

		public ICommand PlaySecondaryButtonCommand
		{
			get { return this.playSecondaryButtonCommand; }
			set { this.RaiseAndSetIfChanged<PlayButtonViewModel, ICommand>(ref this.playSecondaryButtonCommand, value, "PlaySecondaryButtonCommand"); }
		}

		public bool PlayPrimaryButtonEnabled
		{
			get { return this.playPrimaryButtonEnabled; }
			set { this.RaiseAndSetIfChanged<PlayButtonViewModel, bool>(ref this.playPrimaryButtonEnabled, value, "PlayPrimaryButtonEnabled"); }
		}

		public bool PlaySecondaryButtonEnabled
		{
			get { return this.playSecondaryButtonEnabled; }
			set { this.RaiseAndSetIfChanged<PlayButtonViewModel, bool>(ref this.playSecondaryButtonEnabled, value, "PlaySecondaryButtonEnabled"); }
		}

		public string PlayPrimaryButtonText
		{
			get { return this.playPrimaryButtonText; }
			set { this.RaiseAndSetIfChanged<PlayButtonViewModel, string>(ref this.playPrimaryButtonText, value, "PlayPrimaryButtonText"); }
		}

		public string PlaySecondaryButtonText
		{
			get { return this.playSecondaryButtonText; }
			set { this.RaiseAndSetIfChanged<PlayButtonViewModel, string>(ref this.playSecondaryButtonText, value, "PlaySecondaryButtonText"); }
		}

		public string PlayButtonText
		{
			get { return this.playButtonText; }
			set { this.RaiseAndSetIfChanged<PlayButtonViewModel, string>(ref this.playButtonText, value, "PlayButtonText"); }
		}

		public string PlayButtonTooltip
		{
			get { return this.playButtonTooltip; }
			set { this.RaiseAndSetIfChanged<PlayButtonViewModel, string>(ref this.playButtonTooltip, value, "PlayButtonTooltip"); }
		}

		public bool PlayButtonTextVisible
		{
			get { return this.playButtonTextVisible; }
			set { this.RaiseAndSetIfChanged<PlayButtonViewModel, bool>(ref this.playButtonTextVisible, value, "PlayButtonTextVisible"); }
		}

		/// <summary>
		/// Starts true; unlike the Show* flags, it does not depend on DisplayMode or the variant.
		/// </summary>
		public bool IsVisible
		{
			get { return this.isVisible; }
			set { this.RaiseAndSetIfChanged<PlayButtonViewModel, bool>(ref this.isVisible, value, "IsVisible"); }
		}

		public bool PlayButtonLoadingIconVisible
		{
			get { return this.playButtonLoadingIconVisible; }
			set { this.RaiseAndSetIfChanged<PlayButtonViewModel, bool>(ref this.playButtonLoadingIconVisible, value, "PlayButtonLoadingIconVisible"); }
		}

		public bool PlayPrimaryButtonLoadingIconVisible
		{
			get { return this.playPrimaryButtonLoadingIconVisible; }
			set { this.RaiseAndSetIfChanged<PlayButtonViewModel, bool>(ref this.playPrimaryButtonLoadingIconVisible, value, "PlayPrimaryButtonLoadingIconVisible"); }
		}

		public bool PlaySecondaryButtonLoadingIconVisible
		{
			get { return this.playSecondaryButtonLoadingIconVisible; }
			set { this.RaiseAndSetIfChanged<PlayButtonViewModel, bool>(ref this.playSecondaryButtonLoadingIconVisible, value, "PlaySecondaryButtonLoadingIconVisible"); }
		}

		public bool PlayButtonImageVisible
		{
			get { return this.playButtonImageVisible; }
			set { this.RaiseAndSetIfChanged<PlayButtonViewModel, bool>(ref this.playButtonImageVisible, value, "PlayButtonImageVisible"); }
		}

		public bool PlayButtonPauseIconVisible
		{
			get { return this.playButtonPauseIconVisible; }
			set { this.RaiseAndSetIfChanged<PlayButtonViewModel, bool>(ref this.playButtonPauseIconVisible, value, "PlayButtonPauseIconVisible"); }
		}

		public bool PlayButtonPlayIconVisible
		{
			get { return this.playButtonPlayIconVisible; }
			set { this.RaiseAndSetIfChanged<PlayButtonViewModel, bool>(ref this.playButtonPlayIconVisible, value, "PlayButtonPlayIconVisible"); }
		}

		public bool PlayPrimaryButtonPlayIconVisible
		{
			get { return this.playPrimaryButtonPlayIconVisible; }
			set { this.RaiseAndSetIfChanged<PlayButtonViewModel, bool>(ref this.playPrimaryButtonPlayIconVisible, value, "PlayPrimaryButtonPlayIconVisible"); }
		}

		public bool PlayPrimaryButtonPauseIconVisible
		{
			get { return this.playPrimaryButtonPauseIconVisible; }
			set { this.RaiseAndSetIfChanged<PlayButtonViewModel, bool>(ref this.playPrimaryButtonPauseIconVisible, value, "PlayPrimaryButtonPauseIconVisible"); }
		}

		public bool PlaySecondaryButtonPlayIconVisible
		{
			get { return this.playSecondaryButtonPlayIconVisible; }
			set { this.RaiseAndSetIfChanged<PlayButtonViewModel, bool>(ref this.playSecondaryButtonPlayIconVisible, value, "PlaySecondaryButtonPlayIconVisible"); }
		}

		public bool PlaySecondaryButtonPauseIconVisible
		{
			get { return this.playSecondaryButtonPauseIconVisible; }
			set { this.RaiseAndSetIfChanged<PlayButtonViewModel, bool>(ref this.playSecondaryButtonPauseIconVisible, value, "PlaySecondaryButtonPauseIconVisible"); }
		}

		public double PlayButtonTextFontSize
		{
			get { return this.playButtonTextFontSize; }
			set { this.RaiseAndSetIfChanged<PlayButtonViewModel, double>(ref this.playButtonTextFontSize, value, "PlayButtonTextFontSize"); }
		}

		/// <summary>
		/// Whitespace-only names count as missing. The checks run in this order: both parts present
		/// gives "Name (ABBR)", e.g. "Primary Game" and "EXE1" give "Primary Game (EXE1)". Only a
		/// display name returns that name, only an abbreviation returns that abbreviation, and
		/// neither returns "EXE1".
		/// </summary>
		public string PrimaryExecutableMenuText
		{
			get
			{
				if (!string.IsNullOrWhiteSpace(PrimaryExecutableDisplayName) &&
				    !string.IsNullOrWhiteSpace(PrimaryExecutableAbbreviation))
					return PrimaryExecutableDisplayName + " (" + PrimaryExecutableAbbreviation + ")";
				if (!string.IsNullOrWhiteSpace(PrimaryExecutableDisplayName)) return PrimaryExecutableDisplayName;
				if (!string.IsNullOrWhiteSpace(PrimaryExecutableAbbreviation)) return PrimaryExecutableAbbreviation;
				if (!string.IsNullOrWhiteSpace(PrimaryExecutableDisplayName) && PrimaryExecutableDisplayName.Length >= 2)
					return PrimaryExecutableDisplayName.Substring(0, 2).ToUpper();
				if (!string.IsNullOrWhiteSpace(PrimaryExecutableDisplayName))
					return PrimaryExecutableDisplayName.ToUpper();
				return "EXE1";
			}
		}

		/// <summary>
		/// Uses the same order as the primary menu text, with "EXE2" when both the secondary
		/// display name and abbreviation are empty or whitespace.
		/// </summary>
		public string SecondaryExecutableMenuText
		{
			get
			{
				if (!string.IsNullOrWhiteSpace(SecondaryExecutableDisplayName) &&
				    !string.IsNullOrWhiteSpace(SecondaryExecutableAbbreviation))
					return SecondaryExecutableDisplayName + " (" + SecondaryExecutableAbbreviation + ")";
				if (!string.IsNullOrWhiteSpace(SecondaryExecutableDisplayName))
					return SecondaryExecutableDisplayName;
				if (!string.IsNullOrWhiteSpace(SecondaryExecutableAbbreviation))
					return SecondaryExecutableAbbreviation;
				if (!string.IsNullOrWhiteSpace(SecondaryExecutableDisplayName) &&
				    SecondaryExecutableDisplayName.Length >= 2)
					return SecondaryExecutableDisplayName.Substring(0, 2).ToUpper();
				if (!string.IsNullOrWhiteSpace(SecondaryExecutableDisplayName))
					return SecondaryExecutableDisplayName.ToUpper();
				return "EXE2";
			}
		}

		/// <summary>
		/// Uses the selected executable's abbreviation if it has one. Otherwise it takes the first
		/// two characters of its display name in upper case, e.g. "Secondary Game" gives "SE". A
		/// one-character name is upper-cased whole, and with no name it returns "EX2" or "EX1".
		/// </summary>
		public string SelectedExecutableAbbreviationText
		{
			get
			{
				if (IsSecondaryExecutableSelected)
				{
					if (!string.IsNullOrWhiteSpace(SecondaryExecutableAbbreviation))
						return SecondaryExecutableAbbreviation;
					if (!string.IsNullOrWhiteSpace(SecondaryExecutableDisplayName) &&
					    SecondaryExecutableDisplayName.Length >= 2)
						return SecondaryExecutableDisplayName.Substring(0, 2).ToUpper();
					if (!string.IsNullOrWhiteSpace(SecondaryExecutableDisplayName))
						return SecondaryExecutableDisplayName.ToUpper();
					return "EX2";
				}

				if (!string.IsNullOrWhiteSpace(PrimaryExecutableAbbreviation))
					return PrimaryExecutableAbbreviation;
				if (!string.IsNullOrWhiteSpace(PrimaryExecutableDisplayName) &&
				    PrimaryExecutableDisplayName.Length >= 2)
					return PrimaryExecutableDisplayName.Substring(0, 2).ToUpper();
				if (!string.IsNullOrWhiteSpace(PrimaryExecutableDisplayName))
					return PrimaryExecutableDisplayName.ToUpper();
				return "EX1";
			}
		}

		public PlayButtonViewModel()
		{
			// Assigned through the property so UpdateGlowBoxShadow runs at once. The gray solid
			// brush yields a resting glow of alpha 165 with R, G and B at 128, rather than the
			// default empty shadow.
			this.PlayButtonBackground = Brush.Parse("#FF808080");
			// Each command wraps an async handler; the handlers catch and log their own
			// exceptions, so none escape into the command.
			this.PlayButtonCommand = new SimpleCommand(async () => await HandlePlayButtonClickAsync());
			this.PlayPrimaryButtonCommand = new SimpleCommand(async () => await HandlePrimaryButtonClickAsync());
			this.PlaySecondaryButtonCommand = new SimpleCommand(async () => await HandleSecondaryButtonClickAsync());
			// Sample values used only in the visual designer; at run time the text keeps its
			// "Checking" initial value and the names stay empty.
			if (Avalonia.Controls.Design.IsDesignMode)
			{
				this.PlayButtonText = "Play";
				this.PrimaryExecutableAbbreviation = "EXE1";
				this.SecondaryExecutableAbbreviation = "EXE2";
				this.PrimaryExecutableDisplayName = "Primary Game";
				this.SecondaryExecutableDisplayName = "Secondary Game";
				this.IsSecondaryExecutableSelected = false;
				this.SelectedExecutableAbbreviation = PrimaryExecutableAbbreviation;
				// Assigned last so its setter raises the Show* flags after the other sample values
				// exist.
				this.DisplayMode = PlayButtonDisplayMode.SinglePlayButtonWithDropdown;
			}
		}

		/// <summary>
		/// Does nothing while PlayButtonGlowEnabled is false. On hover with a solid background it
		/// shows a tighter glow, blur 8 and spread 1. With any other brush type the current shadow
		/// is left as is. On leave it restores the wider resting glow.
		/// </summary>
		public void SetHoverGlow(bool isHovered)
		{
			if (!PlayButtonGlowEnabled) return;
			if (isHovered)
			{
				if (PlayButtonBackground is SolidColorBrush bgBrush)
				{
					var bgColor = bgBrush.Color;
					// Keeps the background's RGB and forces alpha to 165 of 255, so the glow is
					// partly transparent. For example, #FF808080 gives (165, 128, 128, 128).
					Color glowColor = new Color(165, bgColor.R, bgColor.G, bgColor.B);
					PlayButtonGlowBoxShadow = new BoxShadows(new BoxShadow { Blur = 8, Spread = 1, Color = glowColor });
				}
			}
			else
			{
				UpdateGlowBoxShadow();
			}
		}

		/// <summary>
		/// Builds the resting glow, blur 24 and spread 4, from a solid background. Any other brush,
		/// or null, clears it to default(BoxShadows). It runs regardless of PlayButtonGlowEnabled,
		/// which only SetHoverGlow checks.
		/// </summary>
		private void UpdateGlowBoxShadow()
		{
			if (PlayButtonBackground is SolidColorBrush bgBrush)
			{
				var bgColor = bgBrush.Color;
				Color glowColor = new Color(165, bgColor.R, bgColor.G, bgColor.B);
				PlayButtonGlowBoxShadow = new BoxShadows(new BoxShadow { Blur = 24, Spread = 4, Color = glowColor });
			}
			else
			{
				PlayButtonGlowBoxShadow = default(BoxShadows);
			}
		}
		/// <summary>
		/// Reaches the orchestrator through the desktop lifetime's main window. Under any other
		/// lifetime the method returns without logging. Exceptions, including those from the
		/// awaited launch, are logged by message only and are not rethrown.
		/// </summary>
		private async Task HandlePlayButtonClickAsync()
		{
			try
			{
				if (Avalonia.Application.Current?.ApplicationLifetime is
				    IClassicDesktopStyleApplicationLifetime desktop)
				{
					var mainWindow = desktop.MainWindow as MainWindow;
					if (mainWindow?.GameLaunchOrchestrator != null)
					{
						await mainWindow.GameLaunchOrchestrator.HandlePlayButtonClickAsync();
					}
					else
					{
						App.LogErrorToFile(
							"[PlayButtonViewModel] MainWindow or GameLaunchOrchestrator is null");
					}
				}
			}
			catch (Exception ex)
			{
				App.LogErrorToFile("[PlayButtonViewModel] Error in HandlePlayButtonClickAsync: " + ex.Message);
			}
		}

		/// <summary>
		/// Marks the primary executable as selected (false) before starting the shared launch path,
		/// so the orchestrator acts on that choice. Both services must be present, or nothing is
		/// changed and the failure is logged.
		/// </summary>
		private async Task HandlePrimaryButtonClickAsync()
		{
			try
			{
				// LogErrorToFile is also used for these informational click traces, not only for
				// errors.
				App.LogErrorToFile("[PlayButtonViewModel] Primary button clicked");
				if (Avalonia.Application.Current?.ApplicationLifetime is
				    IClassicDesktopStyleApplicationLifetime desktop)
				{
					var mainWindow = desktop.MainWindow as MainWindow;
					if (mainWindow?.GameEnvironmentService != null && mainWindow.GameLaunchOrchestrator != null)
					{
						mainWindow.GameEnvironmentService.UpdateSelectedExecutable(false);
						App.LogErrorToFile("[PlayButtonViewModel] Primary executable selected");
						await mainWindow.GameLaunchOrchestrator.HandlePlayButtonClickAsync();
					}
					else
					{
						App.LogErrorToFile(
							"[PlayButtonViewModel] MainWindow, GameEnvironmentService or GameLaunchOrchestrator is null");
					}
				}
			}
			catch (Exception ex)
			{
				App.LogErrorToFile(
					"[PlayButtonViewModel] Error in HandlePrimaryButtonClickAsync: " + ex.Message);
			}
		}

		/// <summary>
		/// Mirrors the primary handler, passing true to select the secondary executable before the
		/// same orchestrator call.
		/// </summary>
		private async Task HandleSecondaryButtonClickAsync()
		{
			try
			{
				App.LogErrorToFile("[PlayButtonViewModel] Secondary button clicked");
				if (Avalonia.Application.Current?.ApplicationLifetime is
				    IClassicDesktopStyleApplicationLifetime desktop)
				{
					var mainWindow = desktop.MainWindow as MainWindow;
					if (mainWindow?.GameEnvironmentService != null && mainWindow.GameLaunchOrchestrator != null)
					{
						mainWindow.GameEnvironmentService.UpdateSelectedExecutable(true);
						App.LogErrorToFile("[PlayButtonViewModel] Secondary executable selected");
						await mainWindow.GameLaunchOrchestrator.HandlePlayButtonClickAsync();
					}
					else
					{
						App.LogErrorToFile(
							"[PlayButtonViewModel] MainWindow, GameEnvironmentService or GameLaunchOrchestrator is null");
					}
				}
			}
			catch (Exception ex)
			{
				App.LogErrorToFile(
					"[PlayButtonViewModel] Error in HandleSecondaryButtonClickAsync: " + ex.Message);
			}
		}
		/// <summary>
		/// Empty-string defaults make the menu and abbreviation getters fall through to their
		/// "EXE1"/"EXE2" and "EX1"/"EX2" fallbacks until names are supplied.
		/// </summary>
		private string primaryExecutableAbbreviation = "";
		private string secondaryExecutableAbbreviation = "";
		private string selectedExecutableAbbreviation = "";
		private string primaryExecutableDisplayName = "";
		private string secondaryExecutableDisplayName = "";
		private PlayButtonDisplayMode _displayMode;
		private string playButtonVariant = "Default";
		private string playButtonPosition = "LeftPanel";
		private bool appSettingsIntegrated;
		private bool appSettingsFloating;
		private bool appSettingsSeparated;
		private int buttonCornerRadius = 8;
		private bool usePlayButtonColorForSettings;
		private double playButtonHeight = 64.0;
		private double playButtonWidth = 205.0;
		/// <summary>
		/// Nullable, so no texture is shown until a bitmap is assigned.
		/// </summary>
		private Bitmap? playButtonTextureSource;
		private double playButtonTextureOpacity = 1.0;
		private bool playButtonGlowEnabled;
		/// <summary>
		/// Holds the default empty shadow until the constructor sets a background and
		/// UpdateGlowBoxShadow fills it.
		/// </summary>
		private BoxShadows playButtonGlowBoxShadow;
		private IBrush playButtonTextForeground = Brushes.White;
		private bool playButtonTextOutlineEnabled;
		private IBrush playButtonTextOutlineStroke = Brushes.Black;
		private double playButtonTextOutlineThickness = 1.0;
		/// <summary>
		/// Null only until the constructor assigns the gray brush.
		/// </summary>
		private IBrush playButtonBackground;
		private ICommand playButtonCommand;
		/// <summary>
		/// Starts false while the primary and secondary buttons start enabled, so the main play
		/// button stays disabled until other code enables it.
		/// </summary>
		private bool playButtonEnabled;
		private ICommand playPrimaryButtonCommand;
		private ICommand playSecondaryButtonCommand;
		private bool playPrimaryButtonEnabled = true;
		private bool playSecondaryButtonEnabled = true;
		private string playPrimaryButtonText = "Play";
		private string playSecondaryButtonText = "Play";
		/// <summary>
		/// Initial label shown before other code sets a real state; design mode replaces it with
		/// "Play".
		/// </summary>
		private string playButtonText = "Checking";
		private string playButtonTooltip;
		private bool playButtonTextVisible = true;
		private bool isVisible = true;
		private bool playButtonLoadingIconVisible;
		private bool playPrimaryButtonLoadingIconVisible;
		private bool playSecondaryButtonLoadingIconVisible;
		private bool playButtonImageVisible;
		private bool playButtonPauseIconVisible;
		private bool playButtonPlayIconVisible = true;
		private bool playPrimaryButtonPlayIconVisible;
		private bool playPrimaryButtonPauseIconVisible;
		private bool playSecondaryButtonPlayIconVisible;
		private bool playSecondaryButtonPauseIconVisible;
		private double playButtonTextFontSize = 22.0;
	}
}
