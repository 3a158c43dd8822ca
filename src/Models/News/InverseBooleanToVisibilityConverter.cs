/*
 * Inverts a boolean for Avalonia bindings in both directions.
 */
using Avalonia.Data.Converters;
using System;

namespace GameLauncher.Models.News
{
    public class InverseBooleanToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is bool boolValue)
            {
                return !boolValue;
            }
            // A non-bool or null input gives true when converting and false when converting back.
            return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is bool boolValue)
            {
                return !boolValue;
            }
            return false;
        }
    }
}
