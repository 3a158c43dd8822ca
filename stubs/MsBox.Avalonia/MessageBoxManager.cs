// Stand-in for MsBox.Avalonia's MessageBoxManager and IMsBox (NuGet package not served here): a plain
// Avalonia window with an icon, the text and the buttons of a ButtonEnum, answering the button pressed
// (ButtonResult.None when the window is closed otherwise).
using Avalonia;
using Avalonia.Controls;
using Shapes = Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using MsBox.Avalonia.Base;
using MsBox.Avalonia.Enums;

namespace MsBox.Avalonia.Base
{
    public interface IMsBox<T>
    {
        /// <summary>Shows the box as a window of its own and waits for it to close.</summary>
        Task<T> ShowAsync();

        /// <summary>Shows the box as a modal dialog of the owner and waits for it to close.</summary>
        Task<T> ShowWindowDialogAsync(Window owner);
    }
}

namespace MsBox.Avalonia
{
    public static class MessageBoxManager
    {
        /// <param name="context">Data context of the box window (none by default).</param>
        public static IMsBox<ButtonResult> GetMessageBoxStandard(string title, string text,
            ButtonEnum @enum = ButtonEnum.Ok, Icon icon = Icon.None, object? context = null,
            WindowStartupLocation windowStartupLocation = WindowStartupLocation.CenterScreen) =>
            new StandardBox(title, text, @enum, icon, context, windowStartupLocation);
    }

    internal sealed class StandardBox : IMsBox<ButtonResult>
    {
        private readonly string _title, _text;
        private readonly ButtonEnum _buttons;
        private readonly Icon _icon;
        private readonly object? _context;
        private readonly WindowStartupLocation _location;

        public StandardBox(string title, string text, ButtonEnum buttons, Icon icon, object? context, WindowStartupLocation location) =>
            (_title, _text, _buttons, _icon, _context, _location) = (title, text, buttons, icon, context, location);

        public Task<ButtonResult> ShowAsync() => Show(null);

        public Task<ButtonResult> ShowWindowDialogAsync(Window owner) => Show(owner);

        private async Task<ButtonResult> Show(Window? owner)
        {
            var result = ButtonResult.None;
            var window = new Window
            {
                Title = _title,
                SizeToContent = SizeToContent.WidthAndHeight,
                MaxWidth = 560,
                CanResize = false,
                ShowInTaskbar = owner == null,
                WindowStartupLocation = owner == null && _location == WindowStartupLocation.CenterOwner
                    ? WindowStartupLocation.CenterScreen : _location,
            };
            if (_context != null) window.DataContext = _context;

            var buttons = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, HorizontalAlignment = HorizontalAlignment.Right };
            // Any ButtonEnum other than YesNo gets a single Ok button here, unlike MsBox.Avalonia,
            // which shows the buttons each value names (Ok and Cancel for OkCancel, and so on).
            var choices = _buttons == ButtonEnum.YesNo
                ? new[] { ("Yes", ButtonResult.Yes), ("No", ButtonResult.No) }
                : new[] { ("Ok", ButtonResult.Ok) };
            foreach (var (label, value) in choices)
            {
                var button = new Button { Content = label, MinWidth = 80, HorizontalContentAlignment = HorizontalAlignment.Center, IsDefault = value != ButtonResult.No };
                button.Click += (_, _) => { result = value; window.Close(); };
                buttons.Children.Add(button);
            }

            var body = new DockPanel { Margin = new Thickness(20), MinWidth = 280, LastChildFill = true };
            DockPanel.SetDock(buttons, Dock.Bottom);
            buttons.Margin = new Thickness(0, 16, 0, 0);
            body.Children.Add(buttons);
            if (IconView(_icon) is { } iconView)
            {
                DockPanel.SetDock(iconView, Dock.Left);
                body.Children.Add(iconView);
            }
            body.Children.Add(new SelectableTextBlock { Text = _text, TextWrapping = TextWrapping.Wrap, VerticalAlignment = VerticalAlignment.Center });
            window.Content = body;
            window.KeyDown += (_, e) => { if (e.Key == Key.Escape) window.Close(); };

            if (owner != null)
                await window.ShowDialog(owner);
            else
            {
                var closed = new TaskCompletionSource();
                window.Closed += (_, _) => closed.TrySetResult();
                window.Show();
                await closed.Task;
            }
            return result;
        }

        // A coloured disc with a white mark: ! warning, x error, i info, check success.
        private static Control? IconView(Icon icon)
        {
            var (color, mark) = icon switch
            {
                Icon.Warning => ("#F59E0B", "M16,8 L16,19 M16,23 L16,24"),
                Icon.Error => ("#EF4444", "M11,11 L21,21 M21,11 L11,21"),
                Icon.Info => ("#3B82F6", "M16,8 L16,9 M16,13 L16,24"),
                Icon.Success => ("#22C55E", "M9,16 L14,21 L23,11"),
                _ => (null, null),
            };
            if (color == null) return null;
            return new Panel
            {
                Width = 32, Height = 32, Margin = new Thickness(0, 0, 16, 0), VerticalAlignment = VerticalAlignment.Top,
                Children =
                {
                    new Shapes.Ellipse { Fill = Brush.Parse(color) },
                    new Shapes.Path { Data = Geometry.Parse(mark!), Stroke = Brushes.White, StrokeThickness = 3, StrokeLineCap = PenLineCap.Round },
                },
            };
        }
    }
}
