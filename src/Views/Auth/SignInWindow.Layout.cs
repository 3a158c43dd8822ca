/*
 * Keeps the sign-in window's texts, size and focus in step with the current language and display
 * settings. RefreshLocalization pulls every label, watermark and tooltip for the login, register,
 * password-reset and recovery sections from DesktopLocalization, then recomputes the window size.
 * ApplySavedResolution turns the saved resolution index into dimensions, and
 * ApplyResolutionAndCenter derives a uniform scale stored in _lastScaleX/_lastScaleY.
 * UpdateViewBoxSizeFromContent applies that scale to RootContainer's size, and centering is
 * deferred to the dispatcher. Most methods catch exceptions and only log them, so a failure leaves
 * the window as it was rather than crashing.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.Platform;
using Avalonia.Input;
using GameLauncher.Models;
using GameLauncher.Localization;

namespace GameLauncher.Views.Auth
{
    public partial class SignInWindow : Window, ILocalizable
    {
        /// <summary>
        /// Sets FlowDirection before the texts, so a right-to-left language flips the layout in the
        /// same pass; ends by resizing because the content size the window is derived from can
        /// change with the language.
        /// </summary>
        public void RefreshLocalization()
        {
            try
            {
                FlowDirection = DesktopLocalization.CurrentFlowDirection;
                Title = DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_Title);
                ToolTip.SetTip(SettingsButton, DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_Settings));
                ToolTip.SetTip(CloseButton, DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_Cancel));

                // In custom auth mode the login identifier label and watermark come from the view
                // model instead of the email strings; the register and reset email fields ignore
                // the mode.
                LoginEmailLabel.Text = _viewModel.IsCustomAuthMode
                    ? _viewModel.LoginIdentifierLabel
                    : DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_Email);
                LoginEmailTextBox.Watermark = _viewModel.IsCustomAuthMode
                    ? _viewModel.LoginIdentifierWatermark
                    : DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_EnterYourEmail);
                LoginPasswordLabel.Text = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_Password);
                LoginPasswordControl.Watermark = DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_EnterYourPassword);
                KeepLoggedInCheckBox.Content = DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_KeepMeLoggedIn);
                LoginButton.Content = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_Login);
                GuestButton.Content = DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_ContinueAsGuest);
                LoginDividerOrText.Text = DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_OrLoginWith);
                LoginDividerText.Text = DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_LoginWith);

                RegisterEmailLabel.Text = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_Email);
                RegisterEmailTextBox.Watermark = DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_EnterYourEmail);
                RegisterPasswordLabel.Text = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_Password);
                RegisterPasswordControl.Watermark = DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_EnterYourPassword);
                RegisterConfirmPasswordLabel.Text = DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_ConfirmPassword);
                RegisterConfirmPasswordControl.Watermark = DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_ConfirmYourPassword);
                AcceptTermsCheckBox.Content = DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_AcceptTermsAndConditions);
                RegisterButton.Content = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_Register);
                RegisterDividerOrTextRegisterTab.Text = DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_OrRegisterWith);
                RegisterDividerTextRegisterTab.Text = DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_RegisterWith);

                ForgotEmailLabel.Text = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_Email);
                ForgotEmailTextBox.Watermark = DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_EnterYourEmail);
                ToolTip.SetTip(SendCodeButton, DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_SendResetLink));
                ForgotInfoTitle.Text = DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_ResetInfoTitle);
                ForgotInfoSteps.Text = DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_ResetInfoSteps);

                RecoveryCodeLabel.Text = DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_RecoveryCode);
                RecoveryCodeTextBox.Watermark = DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_EnterCodeFromEmail);
                RecoveryCodeHint.Text = DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_RecoveryCodeHint);
                VerifyRecoveryCodeButton.Content = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_VerifyCode);

                NewPasswordLabel.Text = DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_NewPassword);
                NewPasswordControl.Watermark = DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_EnterNewPassword);
                ConfirmNewPasswordLabel.Text = DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_ConfirmPassword);
                ConfirmNewPasswordControl.Watermark = DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_ConfirmNewPassword);
                ChangePasswordButton.Content = DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_ChangePassword);
                // The change-password divider reuses the login section's "or login with" string.
                ChangePasswordDividerText.Text = DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_OrLoginWith);

                CreateAccountLink.Text = DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_CreateAccount);
                AlreadyHaveAccountLink.Text = DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_AlreadyHaveAccount);
                ForgotPasswordLink.Text = DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_ForgotPassword);

                // Social login tooltips
                ToolTip.SetTip(AppleLoginButton, DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_SignInWithApple));
                ToolTip.SetTip(GoogleLoginButton, DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_SignInWithGoogle));
                ToolTip.SetTip(DiscordLoginButton, DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_SignInWithDiscord));
                ToolTip.SetTip(FacebookLoginButton, DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_SignInWithFacebook));
                ToolTip.SetTip(PatreonLoginButton, DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_SignInWithPatreon));

                PrivacyPolicyLink.Text = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_PrivacyPolicy);
                TermsOfServiceLink.Text = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_TermsOfService);
                RegisterDividerOrText.Text = DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_OrRegisterWith);

                ToolTip.SetTip(ResendRecoveryCodeButton, DesktopLocalization.Get(DesktopLocalizationID.Desktop_SignIn_SendResetLink));

                // The compact update button is a separate control with its own texts, so it is
                // asked to refresh itself rather than being set here.
                CompactUpdateButton.RefreshLocalization();

                // Recomputes ViewBox and window size using the last stored scale, so a language
                // change keeps the current resolution scaling.
                UpdateViewBoxSizeFromContent();

                GameLauncher.App.LogErrorToFile($"[SignInWindow] RefreshLocalization completed - FlowDirection: {FlowDirection}");
            }
            catch (Exception ex)
            {
                // Only the message is logged; any controls after the failing one keep their
                // previous text.
                GameLauncher.App.LogErrorToFile($"[SignInWindow] Error in RefreshLocalization: {ex.Message}");
            }
        }

        /// <summary>
        /// Centers on the primary screen's working area, falling back to 1280x720 when no screen
        /// information is available.
        /// </summary>
        private void CenterWindowOnScreen()
        {
            try
            {
                var screen = Screens?.Primary;
                var screenWidth = screen?.WorkingArea.Width ?? 1280;
                var screenHeight = screen?.WorkingArea.Height ?? 720;

                // The ternary binds looser than ??, so this reads Bounds.Width if laid out, else
                // ViewBox.Width, else 420 when ViewBox is null; the height line follows the same
                // order with 600.
                var windowWidth = Bounds.Width > 0 ? Bounds.Width : ViewBox?.Width ?? 420;
                var windowHeight = Bounds.Height > 0 ? Bounds.Height : ViewBox?.Height ?? 600;

                // For example, a 1920x1040 working area and a 420x600 window give X=750, Y=220;
                // the int cast truncates, and a window larger than the screen yields a negative
                // coordinate.
                var newX = (int)((screenWidth - windowWidth) / 2);
                var newY = (int)((screenHeight - windowHeight) / 2);

                Position = new PixelPoint(newX, newY);
                GameLauncher.App.LogErrorToFile($"[SignInWindow] Centered: screen={screenWidth}x{screenHeight}, window={windowWidth}x{windowHeight}");
            }
            catch (Exception ex)
            {
                GameLauncher.App.LogErrorToFile($"[SignInWindow] Error centering window: {ex.Message}");
            }
        }

        /// <summary>
        /// Reads the stored resolution index from settings and maps it to pixel dimensions; if
        /// either step throws, the error is logged and the window keeps its current size and
        /// position.
        /// </summary>
        private void ApplySavedResolution()
        {
            try
            {
                var savedResolution = GameLauncher.Models.SettingsManager.Settings.CurrentResolution;
                var (width, height) = GameLauncher.Models.Window.WindowResolution.GetResolutionDimensionsByIndex(savedResolution);
                ApplyResolutionAndCenter(width, height, "Applied saved resolution");
            }
            catch (Exception ex)
            {
                GameLauncher.App.LogErrorToFile($"[SignInWindow] Error applying saved resolution: {ex.Message}");
            }
        }

        /// <summary>
        /// Scales relative to a 1600x900 reference and takes the smaller axis factor for both, so
        /// the content keeps its aspect ratio. Example: 1280x720 gives 0.8 on both axes; 1920x1200
        /// gives 1.2 and 1.333, so 1.2 is used.
        /// </summary>
        private void ApplyResolutionAndCenter(int width, int height, string logPrefix)
        {
            var scaleX = width / 1600.0;
            var scaleY = height / 900.0;

            _lastScaleX = Math.Min(scaleX, scaleY);
            _lastScaleY = _lastScaleX;

            // Must run after the scale fields are set, since it reads them to size the ViewBox and
            // window.
            UpdateViewBoxSizeFromContent();

            // Posted at Loaded priority so centering runs after pending layout, letting Bounds
            // reflect the width and height just assigned.
            Dispatcher.UIThread.Post(() =>
            {
                CenterWindowOnScreen();
            }, DispatcherPriority.Loaded);

            GameLauncher.App.LogErrorToFile($"[SignInWindow] {logPrefix}: base={width}x{height}, uniformScale={_lastScaleX:F2}");
        }

        /// <summary>
        /// Returns without changes when RootContainer or ViewBox is not yet available.
        /// </summary>
        private void UpdateViewBoxSizeFromContent()
        {
            try
            {
                if (RootContainer == null || ViewBox == null)
                    return;

                // Uses RootContainer's laid-out size, or 420x600 before the first layout when its
                // bounds are still zero.
                var originalWidth = RootContainer.Bounds.Width > 0 ? RootContainer.Bounds.Width : 420;
                var originalHeight = RootContainer.Bounds.Height > 0 ? RootContainer.Bounds.Height : 600;

                // Example: a 420x600 container at scale 0.8 becomes 336x480, applied to both
                // ViewBox and the window so they stay the same size.
                var newWidth = originalWidth * _lastScaleX;
                var newHeight = originalHeight * _lastScaleY;

                ViewBox.Width = newWidth;
                ViewBox.Height = newHeight;
                Width = newWidth;
                Height = newHeight;
            }
            catch (Exception ex)
            {
                GameLauncher.App.LogErrorToFile($"[SignInWindow] Error updating ViewBox size: {ex.Message}");
            }
        }

        /// <summary>
        /// Maps a tab index to that tab's first text box: 0 login, 1 register, 2 forgot password, 3
        /// recovery code; any other index focuses nothing.
        /// </summary>
        private void SetFocusToFirstInputInCurrentTab(int tabIndex)
        {
            try
            {
                // Posted at Loaded priority so focus is set after the tab switch has been laid
                // out. The surrounding try only covers posting; exceptions thrown inside this
                // callback are not caught by it.
                Dispatcher.UIThread.Post(() =>
                {
                    Control? focusControl = tabIndex switch
                    {
                        0 => LoginEmailTextBox,
                        1 => RegisterEmailTextBox,
                        2 => ForgotEmailTextBox,
                        3 => RecoveryCodeTextBox,
                        _ => null
                    };

                    // Skips hidden controls, since the target tab may not be showing when the
                    // callback runs.
                    if (focusControl != null && focusControl.IsVisible)
                    {
                        focusControl.Focus();

                        if (focusControl is TextBox tb && !string.IsNullOrEmpty(tb.Text))
                        {
                            // Puts the caret after any prefilled text, so typing continues the
                            // existing value instead of inserting at the start.
                            tb.CaretIndex = tb.Text.Length;
                        }

                        GameLauncher.App.LogErrorToFile($"[SignInWindow] Focus set to first input in tab {tabIndex}");
                    }
                }, DispatcherPriority.Loaded);
            }
            catch (Exception ex)
            {
                GameLauncher.App.LogErrorToFile($"[SignInWindow] Error setting focus: {ex.Message}");
            }
        }
    }
}
