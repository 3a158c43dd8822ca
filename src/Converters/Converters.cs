using Avalonia.Data.Converters;
using Avalonia.Media;
using System;
using System.Globalization;

namespace GameLauncher.Converters
{
    /// <summary>
    /// One-way value converters the views name with the conv:/converters: prefixes.
    /// </summary>
    public abstract class OneWayConverter : IValueConverter
    {
        public abstract object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture);

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }

    /// <summary>Color (or brush) to a SolidColorBrush; anything else gives null.</summary>
    public class ColorToBrushConverter : OneWayConverter
    {
        public static readonly ColorToBrushConverter Instance = new();

        public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value switch
        {
            Color c => new SolidColorBrush(c),
            IBrush b => b,
            string s when Color.TryParse(s, out var parsed) => new SolidColorBrush(parsed),
            _ => null
        };
    }

    /// <summary>Check result to a FontAwesome icon: passed = check, failed = cross.</summary>
    public class BoolToIconConverter : OneWayConverter
    {
        public static readonly BoolToIconConverter Instance = new();

        public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
            => value is true ? "fa-solid fa-circle-check" : "fa-solid fa-circle-xmark";
    }

    /// <summary>Check result to a brush: passed = green, failed = red.</summary>
    public class BoolToColorConverter : OneWayConverter
    {
        public static readonly BoolToColorConverter Instance = new();
        private static readonly IBrush Ok = new SolidColorBrush(Color.Parse("#4CAF50"));
        private static readonly IBrush Failed = new SolidColorBrush(Color.Parse("#F44336"));

        public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
            => value is true ? Ok : Failed;
    }

    /// <summary>Copied flag to the copy button icon: copied = check, else the copy glyph.</summary>
    public class BoolToIconCopyConverter : OneWayConverter
    {
        public static readonly BoolToIconCopyConverter Instance = new();

        public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
            => value is true ? "fa-solid fa-check" : "fa-regular fa-copy";
    }
}
