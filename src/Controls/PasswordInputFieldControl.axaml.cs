/*
 * A password-entry control that shows one of two text boxes, PasswordBox or PlainTextBox,
 * depending on IsPasswordVisible. Password, Watermark and TabIndex are styled properties, and only
 * Password binds two-way by default. Each TabIndex value is copied onto both boxes. The toggle
 * command and the control's GotFocus handler both focus the box for the current visibility and put
 * the caret at the end of its text.
 */
using System;
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using ReactiveUI;

namespace GameLauncher.Controls;

public partial class PasswordInputFieldControl : UserControl
{
    /// <summary>
    /// Two-way by default, so edits made in the boxes flow back to a bound source; the default
    /// value is the empty string.
    /// </summary>
    public static readonly StyledProperty<string> PasswordProperty =
        AvaloniaProperty.Register<PasswordInputFieldControl, string>(nameof(Password), string.Empty,
            defaultBindingMode: Avalonia.Data.BindingMode.TwoWay);

    public static readonly StyledProperty<bool> IsPasswordVisibleProperty =
        AvaloniaProperty.Register<PasswordInputFieldControl, bool>(nameof(IsPasswordVisible),
            defaultBindingMode: Avalonia.Data.BindingMode.OneWay);

    public static readonly StyledProperty<string> WatermarkProperty =
        AvaloniaProperty.Register<PasswordInputFieldControl, string>(nameof(Watermark), string.Empty,
            defaultBindingMode: Avalonia.Data.BindingMode.OneWay);

    public static readonly StyledProperty<int> TabIndexProperty =
        AvaloniaProperty.Register<PasswordInputFieldControl, int>(nameof(TabIndex),
            defaultBindingMode: Avalonia.Data.BindingMode.OneWay);

    public string Password
    {
        get => GetValue(PasswordProperty);
        set => SetValue(PasswordProperty, value);
    }

    public bool IsPasswordVisible
    {
        get => GetValue(IsPasswordVisibleProperty);
        set => SetValue(IsPasswordVisibleProperty, value);
    }

    public string Watermark
    {
        get => GetValue(WatermarkProperty);
        set => SetValue(WatermarkProperty, value);
    }

    public int TabIndex
    {
        get => GetValue(TabIndexProperty);
        set => SetValue(TabIndexProperty, value);
    }

    public ICommand TogglePasswordVisibilityCommand { get; }

    public PasswordInputFieldControl()
    {
        // Set before InitializeComponent, so the command already exists when the XAML content is
        // loaded.
        TogglePasswordVisibilityCommand = ReactiveCommand.Create(TogglePasswordVisibility);
        InitializeComponent();

        // GetObservable emits the current value on subscription, so the starting tab index reaches
        // both boxes at once.
        this.GetObservable(TabIndexProperty).Subscribe(tabIndex =>
        {
            if (PasswordBox != null)
                PasswordBox.SetValue(KeyboardNavigation.TabIndexProperty, tabIndex);
            if (PlainTextBox != null)
                PlainTextBox.SetValue(KeyboardNavigation.TabIndexProperty, tabIndex);
        });

        this.GotFocus += (_, __) =>
        {
            var tb = IsPasswordVisible ? PlainTextBox : PasswordBox;
            tb?.Focus();
            // Caret goes after the last character: text "abc" gives 3, and null text gives 0.
            if (tb != null) tb.CaretIndex = tb.Text?.Length ?? 0;
        };
    }

    private void TogglePasswordVisibility()
    {
        // Flip first, then pick the box by the new value, so focus lands on the box that is now
        // shown.
        IsPasswordVisible = !IsPasswordVisible;

        var tb = IsPasswordVisible ? PlainTextBox : PasswordBox;
        tb?.Focus();

        if (tb != null) tb.CaretIndex = tb.Text?.Length ?? 0;
    }
}
