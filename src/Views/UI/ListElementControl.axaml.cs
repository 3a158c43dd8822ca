using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using GameLauncher.Models.Patcher;
using System;

namespace GameLauncher.Views.UI
{
    /// <summary>
    /// One category row of the game library (label, game count, selected look).
    /// </summary>
    public partial class ListElementControl : UserControl
    {
        public static readonly StyledProperty<Category> CategoryProperty =
            AvaloniaProperty.Register<ListElementControl, Category>(nameof(Category));
        public static readonly StyledProperty<string> LabelContentProperty =
            AvaloniaProperty.Register<ListElementControl, string>(nameof(LabelContent), string.Empty);
        public static readonly StyledProperty<string> CountProperty =
            AvaloniaProperty.Register<ListElementControl, string>(nameof(Count), "0");
        public static readonly StyledProperty<bool> IsSelectedProperty =
            AvaloniaProperty.Register<ListElementControl, bool>(nameof(IsSelected));

        /// <summary>
        /// A translucent white wash (alpha 0x26 of 0xFF, about 15%) laid over the row.
        /// </summary>
        private static readonly IBrush SelectedBrush = new SolidColorBrush(Color.Parse("#26FFFFFF"));

        public Category Category { get => GetValue(CategoryProperty); set => SetValue(CategoryProperty, value); }
        public string LabelContent { get => GetValue(LabelContentProperty); set => SetValue(LabelContentProperty, value); }
        public string Count { get => GetValue(CountProperty); set => SetValue(CountProperty, value); }
        public bool IsSelected { get => GetValue(IsSelectedProperty); set => SetValue(IsSelectedProperty, value); }

        /// <summary>Raised with this row's category when the row is clicked.</summary>
        public event EventHandler<Category>? CategorySelected;

        public ListElementControl()
        {
            InitializeComponent();
            // Applies the look for the default IsSelected (false), since OnPropertyChanged only
            // fires on later changes.
            UpdateSelectedLook();
        }

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);
            if (change.Property == IsSelectedProperty)
                UpdateSelectedLook();
        }

        private void UpdateSelectedLook()
        {
            // ElementBorder is null until InitializeComponent has run; changes arriving earlier
            // are skipped, and the constructor's call catches up.
            if (ElementBorder != null)
                ElementBorder.Background = IsSelected ? SelectedBrush : Brushes.Transparent;
        }

        private void Element_PointerPressed(object? sender, PointerPressedEventArgs e)
        {
            // Only raises the event; the row never sets its own IsSelected, so the owner decides
            // which row shows as selected.
            CategorySelected?.Invoke(this, Category);
        }
    }
}
