/*
 * Supplies three one-way Avalonia value converters for news views. One turns a string into its
 * first letter, one turns an int count into a bool, and one turns a path or URI string into a
 * Bitmap. Each ConvertBack throws NotSupportedException, so these converters work only in bindings
 * that flow from source to view.
 */
using Avalonia.Data.Converters;
using Avalonia.Media.Imaging;
using AvaloniaBrireTro.Helpers;
using System;
using System.Globalization;
using System.IO;

namespace GameLauncher.Models.News
{
    public class FirstLetterConverter : IValueConverter
    {
        public object Convert(
            object? value,
            Type targetType,
            object? parameter,
            CultureInfo culture)
        {
            // Null, empty and non-string values all yield "?", so the view always gets a
            // one-character string; for "alice" the result is "A".
            if (value is string s &&
                !string.IsNullOrEmpty(s))
            {
                return s[0].ToString().ToUpperInvariant();
            }

            return "?";
        }

        public object ConvertBack(
            object? value,
            Type targetType,
            object? parameter,
            CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class CountToVisibilityConverter : IValueConverter
    {
        public object Convert(
            object? value,
            Type targetType,
            object? parameter,
            CultureInfo culture)
        {
            // Returns a bool, not a visibility enum value: 3 gives true, while 0, negatives and
            // any non-int value, including null, give false.
            if (value is int count)
            {
                return count > 0;
            }

            return false;
        }

        public object ConvertBack(
            object? value,
            Type targetType,
            object? parameter,
            CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    // Centralize logic for Avalonia URIs and Files
    public class ImagePathConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value is string path && !string.IsNullOrEmpty(path))
            {
                try
                {
                    // The checks run in order. Avares URIs go straight to the resource loader, and
                    // pack URIs are rewritten first. Any other path starting with "/" is also
                    // treated as a resource path, so only what remains, such as a drive-letter or
                    // relative path, is tried as a file on disk.
                    if (path.StartsWith("avares://", StringComparison.OrdinalIgnoreCase))
                    {
                        return ImageHelper.LoadFromResource(path);
                    }

                    if (path.StartsWith("pack://application:,,,", StringComparison.OrdinalIgnoreCase))
                    {
                        var avaresPath = path.Replace("pack://application:,,,/", "/");
                        return ImageHelper.LoadFromResource(avaresPath);
                    }

                    if (path.StartsWith("/", StringComparison.Ordinal))
                    {
                        return ImageHelper.LoadFromResource(path);
                    }

                    // A missing file, like a null or empty path, falls through to the null result
                    // rather than throwing.
                    if (File.Exists(path))
                    {
                        return new Bitmap(path);
                    }
                }
                catch (Exception ex)
                {
                    // Load failures are logged and swallowed, so a bad image leaves the binding
                    // target empty instead of breaking the view.
                    GameLauncher.App.LogErrorToFile($"ImagePathConverter: Failed to load image from path '{path}': {ex.Message}");
                    return null;
                }
            }

            return null;
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
